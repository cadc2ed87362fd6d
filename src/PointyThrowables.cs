/*
 * Throwable that lodges in whatever it hits at speed. A fast hit on a player's ragdoll muscle
 * parents it to that muscle's target and broadcasts the stick, so every client plays audio, turns
 * off the collider and pins the item. A hit on an object tagged "Wood" only parents it locally.
 * stuckPlayer remembers who the item is lodged in: collision between them is switched on while
 * stuck and off again on throw or pickup. RpcStick clears CanBePickedUp on every client, after
 * which throw, pickup and collision handling all return early.
 */
using Mirror;
using UnityEngine;
using RootMotion.Dynamics;

public class PointyThrowables : ThrowableObject
{
    /// <summary>
    /// Name of the player this item is lodged in; cleared on throw or pickup.
    /// </summary>
    private string stuckPlayer;
    // Used to make object sticking out in the player (for playability purposes
    public float stickOutAmount;

    public override void ThrowHoldableItem(string playerID, Vector3 dir)
    {
        if(CanBePickedUp == false)
        {
            return;
        }
        base.ThrowHoldableItem(playerID, dir);
        // Points the item along the throw direction so its tip leads.
        transform.forward = dir;

        if(stuckPlayer != "")
        {
            ColliderManager.SetColliderStateBetweenEntities(stuckPlayer, ItemID, false);
        }
        stuckPlayer = "";
    }

    public override void PickUpHoldableItem(string playerID)
    {
        if (CanBePickedUp == false)
        {
            return;
        }
        base.PickUpHoldableItem(playerID);

        // When the picker is the player it is stuck in, the collider state is left as it is.
        if (stuckPlayer != "" && stuckPlayer != playerID)
        {
            ColliderManager.SetColliderStateBetweenEntities(stuckPlayer, ItemID, false);
        }
        stuckPlayer = "";
    }
    public override void OnCollisionEnter(Collision coll)
    {
        base.OnCollisionEnter(coll);
        if (CanBePickedUp == false)
        {
            return;
        }
        if (RB == null)
        {
            return;
        }
        // A parent means the item is already held or stuck, so the hit is ignored.
        if (Tr.parent != null)
        {
            return;
        }
        // Hits on the same root, such as the holder's own body, are ignored.
        if (transform.root.name == coll.transform.root.name)
        {
            return;
        }
        // Only impacts faster than 10 units per second stick.
        if (RB.velocity.magnitude > 10f)
        {          
            Player player = GameManager.GetPlayer(coll.transform.root.name);            
            if (player != null && coll.transform.root.tag == "Player")
            {
                Transform muscle = MuscleTarget(player,coll.transform.name);

                if (player != null)
                {
                    if (muscle == null)
                    {
                        return;
                    }
                    Muscle m = GetMuscle(player, coll.transform.name);

                    // The item is pinned locally at once; CmdStick then repeats the placement on
                    // every client.
                    RB.isKinematic = true;
                    Tr.SetParent(muscle);

                    // The muscle's array index is sent instead of the muscle so each client can
                    // look it up in its own PM.muscles.
                    CmdStick(Tr.name, m.index, player.name);
                    stuckPlayer = player.name;
                    ColliderManager.SetColliderStateBetweenEntities(stuckPlayer, ItemID, true);

                }            
                
            }

            // Checked separately from the player hit, on the collider's own tag rather than the
            // root's.
            if(coll.transform.tag == "Wood")
            {
                Transform platform = coll.transform;
                RB.isKinematic = true;
                Tr.SetParent(platform);
            }
            
        }

        
    }

    /// <summary>
    /// Linear search by collider name; the first matching muscle wins, and null is returned when
    /// none match.
    /// </summary>
    private Muscle GetMuscle(Player p, string muscleName)
    {
        foreach (var muscle in p.PM.muscles)
        {
            if (muscle.name == muscleName)
            {
                return (muscle);
            }
        }
        return null;
    }

    private Transform MuscleTarget(Player p, string muscleName)
    {
        foreach (var muscle in p.PM.muscles)
        {
            if (muscle.name == muscleName)
            {
                return muscle.target;
            }
        }
        return null;
    }

    [Command(requiresAuthority = false)]
    private void CmdStick(string itemID, int index, string playerID)
    {
        RpcStick(itemID, index, playerID);
    }
    [ClientRpc]
    private void RpcStick(string itemID, int index, string playerID)
    {
        IHoldable item = GameManager.GetHoldableItem(itemID);
        if(item != null)
        {
            item.CanBePickedUp = false;
        }

        Player p = GameManager.GetPlayer(playerID);
        if(p == null)
        {
            return;
        }
        // The index bounds check keeps a mismatched muscle array from throwing.
        if (item == null || p.PM == null || p.PM.muscles == null || index < 0 || index >= p.PM.muscles.Length)
        {
            return;
        }
        Muscle m = p.PM.muscles[index];
        if(m == null)
        {
            return;
        }
        if (m != null)
        {
            item.Tr.GetComponent<ItemAudioController>().ForcePlayAudio(m.transform.gameObject);


            item.Tr.GetComponent<Collider>().enabled = false;
            item.RB.isKinematic = true;
            item.Tr.SetParent(m.target);
            // The item faces the target, is moved onto it and then backed off by stickOutAmount
            // along its facing; for example, 0.2 leaves it 0.2 units short of the target along its
            // approach.
            item.Tr.forward = m.target.position - (item.Tr.position);
            item.Tr.position = m.target.position;
            item.Tr.position -= item.Tr.forward.normalized * stickOutAmount;

            // Disabling the sync component stops network smoothing from moving the item off the
            // bone.
            Smooth.SmoothSyncMirror smoothSync = item.Tr.GetComponent<Smooth.SmoothSyncMirror>();
            if (smoothSync != null)
            {
                smoothSync.enabled = false;

            }
        }
    }

    
}
