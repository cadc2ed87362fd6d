/*
 * A heavy throwable that starts kinematic, sheds the items attached to it half a second after
 * pickup, and on a fast thrown impact damages Granny players on the server and then shatters
 * through RayFire. Pickup and drop switch its layer, parenting and physics state. Collisions pass
 * the same early-exit guards as BreakableThrowable before any effect. Shattering is decided on the
 * server and relayed by CmdDestroyObject to RpcDestroyObject, where every client snaps the object
 * to the server's position, plays the break sound, emits dust and demolishes it locally.
 */
using UnityEngine;
using Mirror;

public class BigThrowable : BreakableThrowable
{
    /// <summary>
    /// Every direct child of this transform is unparented, given a Rigidbody and destroyed ten
    /// seconds later by DelayShit.
    /// </summary>
    public Transform itemsToDrop;
    public GameObject p;
    /// <summary>
    /// Distance in world units from the object to a player's CharacterMeleeDemo transform within
    /// which that player is stunned, both in OnCollisionEnter and CmdCheckForPlayers.
    /// </summary>
    public float explosionRange;
    /// <summary>
    /// Unparented before it plays so it outlives the demolished object, then destroyed after ten
    /// seconds.
    /// </summary>
    public AudioSource audioS;
    protected override void Start()
    {
        base.Start();
        p.gameObject.SetActive(false); 
        // The object stays kinematic until DropHoldableItem turns physics on.
        RB.isKinematic = true;
    }
    public override void PickUpHoldableItem(string playerID)
    {
        base.PickUpHoldableItem(playerID);
        gameObject.layer = 14;
        p.gameObject.SetActive(false);
        // Cancelling first makes a repeat pickup within half a second restart the timer instead of
        // queuing a second call.
        CancelInvoke("DelayShit");
        Invoke("DelayShit", 0.5f);
    }
    public override void DropHoldableItem(string playerID)
    {
        base.DropHoldableItem(playerID);
        gameObject.layer = 4;
        // Needed for collisions to count, since OnCollisionEnter returns early while Tr has a
        // parent.
        Tr.SetParent(null);
        RB.isKinematic = false;
    }
    /// <summary>
    /// Called by name through Invoke, so the string in PickUpHoldableItem has to match this
    /// method's name.
    /// </summary>
    void DelayShit()
    {
        if(itemsToDrop != null)
        {
            if(itemsToDrop.childCount > 0)
            {
                foreach(Transform t in itemsToDrop)
                {
                    t.SetParent(null);
                    t.gameObject.AddComponent<Rigidbody>();
                    Destroy(t.gameObject, 10);
                }
            }
        }
    }
    public void EnableObject()
    {
        p.gameObject.SetActive(true);
    }
    public override void OnCollisionEnter(Collision coll)
    {
        // Returns early if there is no body, the object is still held, it hit something under a
        // root with its own root's name, it already dealt damage within the last second, or no
        // thrower was recorded.
        if (RB == null)
        {
            return;
        }

        if (Tr.parent != null)
        {
            return;
        }
        if (transform.root.name == coll.transform.root.name)
        {
            return;
        }
        if (hasDealtDamage)
        {
            return;
        }
        if (throwerID == "" || string.IsNullOrEmpty(throwerID))
        {
            return;
        }
        // Speed above 2 only plays impact audio and above 10 counts as a damaging hit, so a hit at
        // 6 units per second makes a sound and nothing else.
        if(RB.velocity.magnitude > 2)
        {
            m_Controller.ForcePlayAudio(coll.gameObject);
        }
        // Looked up once because both the damage branch and the stun branch use it; null when the
        // hit root is not a registered player.
        Player player = GameManager.GetPlayer(coll.transform.root.name);
        if (RB.velocity.magnitude > 10)
        {
            hasDealtDamage = true;
            CancelInvoke("ResetHasDealtDamage");
            Invoke("ResetHasDealtDamage", 1);

            if (player != null)
            {
                if(player.PlayerType == TaskType.Granny)
                {
                    // Only Granny players take damage, and only the server applies it, so health
                    // changes once.
                    if(isServer)
                    {
                        player.health.TakeDamage(throwerID, Damage, coll.transform.tag, "");
                    }
                }
            }
        }

        // Breaking depends on the throw's lastThrowDir, not on impact speed, so a throw of
        // magnitude 50 or more shatters even when the impact itself is slow.
        if (lastThrowDir != Vector3.zero && lastThrowDir.magnitude >= 50)
        {
            RayFire.RayfireRigid rf = GetComponent<RayFire.RayfireRigid>();
            if (rf != null)
            {
                //Audio
                if (audioS != null && audioS.isPlaying == false)
                {
                    audioS.transform.SetParent(null);
                    audioS.Play();
                    audioS.gameObject.SetActive(true);
                    Destroy(audioS.gameObject, 10);
                }
                // Set at once so the object cannot be grabbed again while the break is relayed.
                CanBePickedUp = false;

                //Apply stun to player
                if (player != null)
                {
                    // Only the player actually hit, and only when within explosionRange, is
                    // knocked over, given a limb cooldown of 10 and stunned.
                    if (isServer && Vector3.Distance(player.CharacterMeleeDemo.transform.position, Tr.position) <= explosionRange)
                    {
                        player.unpinnedSimulator.OnHit(Damage, RB.velocity, Tr.position);

                        player.ragDollEnforcer.LimbCD = 10;
                        player.ragDollEnforcer.InvokeEnableColliders();

                        player.stunController.StunPlayer(player.name, Damage, "Head");
                    }
                }
                if (isServer)
                {
                    // Sends the name and current position so every client demolishes the same item
                    // at the same spot.
                    CmdDestroyObject(Tr.name, Tr.position);
                }
            }
        }
    }
    [Command(requiresAuthority = false)]
    void CmdDestroyObject(string itemID, Vector3 pos)
    {
        RpcDestroyObject(itemID, pos);
    }
    [ClientRpc]
    void RpcDestroyObject(string itemID, Vector3 pos)
    {
        // Finds the item by name through GameManager, so the RPC acts on whichever registered
        // holdable has that name.
        IHoldable holdable = GameManager.GetHoldableItem(itemID);
        if (holdable == null)
        {
            return;
        }

        BigThrowable tObj = holdable.Tr.GetComponent<BigThrowable>();
        if (tObj == null)
        {
            return;
        }

        // Position is overwritten and velocity zeroed so clients break the object where the server
        // saw it.
        holdable.Tr.position = pos;

        holdable.RB.velocity = Vector3.zero;

        RayFire.RayfireRigid rf = tObj.GetComponent<RayFire.RayfireRigid>();
        RayFire.RayfireDust rd = tObj.GetComponent<RayFire.RayfireDust>();

        //Audio
        if (tObj.audioS != null && tObj.audioS.isPlaying == false)
        {
            tObj.audioS.transform.SetParent(null);
            tObj.audioS.Play();
            tObj.audioS.gameObject.SetActive(true);
            Destroy(tObj.audioS.gameObject, 10);
        }

        if (rd != null)
        {
            rd.Emit();
        }
        if (rf != null)
        {
            rf.Demolish();
        }
    }

    [Command(requiresAuthority = false)]
    void CmdCheckForPlayers(Vector3 pos)
    {
        foreach (var player in GameManager.playersList)
        {
            if (player.Value != null && Vector3.Distance(player.Value.CharacterMeleeDemo.transform.position, pos) <= explosionRange)
            {
                player.Value.ragDollEnforcer.LimbCD = 10;
                player.Value.ragDollEnforcer.InvokeEnableColliders();

                player.Value.stunController.StunPlayer(player.Key, Damage, "Head");
            }
        }
    }
}
