/*
 * A throwable that detonates on its first server-side collision after being thrown. The server
 * gathers the distinct root names of objects tagged Player within radius and broadcasts them, with
 * the position, item name and thrower, through RpcExplode. Each client unpins those players'
 * puppets, pushes every muscle away from the blast, and damages Hunters. After 0.05 seconds each
 * client pushes them again, hides the item, releases and plays the particle effect, and destroys
 * the item one second later. The RPC arguments are kept in fields so the delayed step can read
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Explosive : ThrowableObject
{
    public float explosionDamage;
    public float radius;
    public float explosionForce;
    public LayerMask explosionLayerMask;
    public GameObject particleEffectHolder;
    string playerThatThrewUs;
    bool canExplode;

    public override void ThrowHoldableItem(string playerID, Vector3 dir)
    {
        base.ThrowHoldableItem(playerID, dir);

        // Kept so damage can be credited to the thrower on every client.
        playerThatThrewUs = playerID;
        canExplode = true; // Stop homemade bombs bouncing off walls and exploding
    }

    public override void OnCollisionEnter(Collision coll)
    {
        if (isServer == false) { return; } // Probably dont need this since it has no ouput

        if (canExplode)
        {
            Explode();
        }
    }

    void Explode()
    {
        // Cleared before the overlap test so further collisions cannot detonate the same item
        // again.
        canExplode = false;
        // Trigger colliders are ignored; only layers in explosionLayerMask count.
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, radius, explosionLayerMask, QueryTriggerInteraction.Ignore);

        // Getting the players hit by the bomb
        List<string> hitPlayers = new List<string>();
        for (int i = 0; i < hitColliders.Length; i++)
        {
            if (hitColliders[i].transform.root.tag == "Player")
            {
                // A player touched through several body colliders is listed once, keyed by the
                // root object's name, which is what GameManager.GetPlayer looks up.
                if (hitPlayers.Contains(hitColliders[i].transform.root.name) == false)
                {
                    hitPlayers.Add(hitColliders[i].transform.root.name);
                }
            }
        }
        CmdExplode(hitPlayers, Tr.position, Tr.name, playerThatThrewUs);
    }

    [Server] // We call this to cause the effect on everyone elses screen
    void CmdExplode(List<string> playersHit, Vector3 explosionPos, string holdableID, string _playerThatThrewUs) // so yeah this will run on the server, be given the players hit, and then
    {
        RpcExplode(playersHit, explosionPos, holdableID, _playerThatThrewUs); // the server will run that rpc, on all versions of this script, and cause the effects to be shown
        // In order to watch what an object did, you need to cause an effect that the objects did across all clients, thats how it works for commands and rpcs i think.
        // If i just ran the logic for the players hit, in this function, then i wont be able to show the visual effects to all clients
    }

    [ClientRpc]
    void RpcExplode(List<string> playersHit, Vector3 explosionPos, string holdableID, string _playerThatThrewUs)
    {
        playersHitA = playersHit;
        explosionPosA = explosionPos;
        holdableIDA = holdableID;
        _playerThatThrewUsA = _playerThatThrewUs;

        Vector3 direction = Vector3.zero;

        foreach (string player in playersHit)
        {
            Player p = GameManager.GetPlayer(player);
            if (p != null)
            {
                p.puppet.SetState(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned);

                // Only the direction from the blast to the character is used, since it is
                // normalised below; a player standing exactly on the blast point is pushed
                // straight up.
                direction = (p.CharacterMeleeDemo.transform.position - explosionPosA) * 1000;

                if (direction == Vector3.zero) { direction = Vector3.up; }

                foreach (var muscle in p.PM.muscles)
                {
                    // Every muscle gets the same velocity: with explosionForce 10, each moves at
                    // 10 units per second away from the blast.
                    muscle.rigidbody.velocity = direction.normalized * explosionForce;
                }
            
                // Damage Human Hunters
                if (p.PlayerType == TaskType.Hunter)
                {
                    // Only Hunter players take damage; everyone else is only knocked back.
                    if (p.PlayerType == TaskType.Hunter) // Human Hunter
                    {
                        p.health.TakeDamage(_playerThatThrewUsA, explosionDamage, "Explosive", "Explosive");
                    }
                }
            }
        }

        CancelInvoke("DelayExpolsion");
        Invoke("DelayExpolsion", 0.05f); // Stops bug when people get knocked into items that then explode and look silly
    }

    List<string> playersHitA; // A because I used these values in a CancelInvoke, so really shouldnt overwrite them
    Vector3 explosionPosA;
    string holdableIDA;
    string _playerThatThrewUsA;
    void DelayExpolsion()
    {
        Vector3 direction = Vector3.zero;

        // Repeats the same push after the delay, using the values stored from the RPC.
        foreach (string player in playersHitA)
        {
            Player p = GameManager.GetPlayer(player);
            if (p != null)
            {
                Debug.Log(p.name);

                direction = (p.CharacterMeleeDemo.transform.position - explosionPosA) * 1000;

                if (direction == Vector3.zero) { direction = Vector3.up; }

                foreach (var muscle in p.PM.muscles)
                {
                    muscle.rigidbody.velocity = direction.normalized * explosionForce;
                }
            }
        }

        // We do this to delete the rigidbody, which needs to be deleted for our particle to look cool
        IHoldable hi = GameManager.GetHoldableItem(holdableIDA);
        // The item is found through GameManager by the name sent in the RPC, so each client acts
        // on its own copy.
        if (hi != null)
        {
            Explosive expl = hi.Tr.GetComponent<Explosive>();

            if (expl != null)
            {
                expl.gameObject.SetActive(false);

                expl.RemoveExplosionParticle();
                expl.DestroyItem();
            }
        }
    }

    void RemoveExplosionParticle()
    {
        particleEffectHolder.gameObject.SetActive(true);
        // Detaching moves the effect out of the now-inactive item, so it can show and play its
        // sound and it outlives the item's destruction.
        particleEffectHolder.transform.SetParent(null);
        particleEffectHolder.GetComponent<AudioSource>().Play();

    }

    void DestroyItem()
    {      
        // The one-second delay leaves the item hidden but present before it is removed.
        Destroy(gameObject, 1);
    }
}
