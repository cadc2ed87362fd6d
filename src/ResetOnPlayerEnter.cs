/*
 * A trigger volume that asks the network to hard-reset the local player at the nearest reset point
 * when that player's body enters it. After a reset it ignores entries for 1 s, so a ragdoll's
 * several colliders cannot trigger repeated resets.
 */
using UnityEngine;

public class ResetOnPlayerEnter : MonoBehaviour
{
    bool canReset = true;
    public void Enable()
    {
        GetComponent<Collider>().enabled = true;
    }

    public void Disable()
    {
        GetComponent<Collider>().enabled = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!canReset) { return; }
        if (other == null) { return; }
        // Only roots tagged Player count, and the root's name is the key used to find the Player.
        if (other.transform.root.tag != "Player") { return; }
        Player player = GameManager.GetPlayer(other.transform.root.name);
        if (player != null)
        {
            if (player.isLocalPlayer)
            {
                canReset = false;
                player.ragDollEnforcer.CmdHardReset(player.name, player.Hips.position);
                CancelInvoke("ResetBool");
                Invoke("ResetBool", 1);
            }
        }            
    }

    void ResetBool()
    {
        canReset = true;
    }
}
