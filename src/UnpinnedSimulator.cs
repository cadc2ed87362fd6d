/*
 * Sends a hit on this player through a command and an RPC, so every client pushes the puppet's
 * head muscle in the hit direction via its MuscleCollisionBroadcaster. The force is dir scaled by
 * maxForce, and the head muscle is cached in Start.
 */
using UnityEngine;
using Mirror;
using RootMotion.Dynamics;

public class UnpinnedSimulator : NetworkBehaviour
{
    Player player;
    Muscle head;
    public float maxForce;
    public float maxUnpin;

    void Start()
    {
        player = GetComponent<Player>();
        foreach (Muscle m in player.PM.muscles)
        {
            if (m.props.group == Muscle.Group.Head)
            {
                // If several muscles are in the Head group, the last one listed is kept.
                head = m;
            }
        }
    }

    public void OnHit(float damage, Vector3 dir, Vector3 pos)
    {
        CmdOnHit(damage, dir, pos, player.name);
    }

    [Command(requiresAuthority =false)]
    void CmdOnHit(float damage, Vector3 dir, Vector3 pos, string playerID)
    {
        RpcOnHit(damage, dir, pos, playerID);
    }

    [ClientRpc]
    void RpcOnHit(float damage, Vector3 dir, Vector3 pos, string playerID)
    {
        Player p = GameManager.GetPlayer(playerID);
        if(p == null)
        {
            return;
        }

        MuscleCollisionBroadcaster mc = p.unpinnedSimulator.head.transform.GetComponent<MuscleCollisionBroadcaster>();
        if(mc != null)
        {
            mc.Hit(500, dir * maxForce, pos);
        }
    }
}
