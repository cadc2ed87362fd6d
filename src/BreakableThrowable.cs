/*
 * A fragile throwable that, after a throw, plays impact audio above speed 2, damages any player it
 * hits above speed 10, adds an unpinned hit on head impacts, and shatters locally through RayFire
 * when lastThrowDir has magnitude 50 or more. There is no server check or player-type check here,
 * and demolition is not relayed over the network.
 */
using UnityEngine;

public class BreakableThrowable : ThrowableObject
{
    public override void OnCollisionEnter(Collision coll)
    {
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
        // No recorded thrower means the item was not thrown, so nothing happens.
        if (throwerID == "" || string.IsNullOrEmpty(throwerID))
        {
            return;
        }
        if (RB.velocity.magnitude > 2)
        {
            m_Controller.ForcePlayAudio(coll.gameObject);
        }
        if (RB.velocity.magnitude > 10)
        {
            hasDealtDamage = true;
            CancelInvoke("ResetHasDealtDamage");
            // Damage is blocked for one second after a hit, until ResetHasDealtDamage runs.
            Invoke("ResetHasDealtDamage", 1);

            Player player = GameManager.GetPlayer(coll.transform.root.name);
            if (player != null)
            {
                player.health.TakeDamage(throwerID, Damage, coll.transform.tag, "");
                // Only head hits knock the player off balance, using the object's current
                // velocity.
                if(coll.transform.tag == "Head")
                {
                    player.unpinnedSimulator.OnHit(Damage, RB.velocity, Tr.position);
                }
            }
        }

        if (lastThrowDir != Vector3.zero && lastThrowDir.magnitude >= 50)
        {
            RayFire.RayfireRigid rf = GetComponent<RayFire.RayfireRigid>();
            if (rf != null)
            {
                GenericAudioPlayer.instance.PlayAudioAtPosition(Tr.position, "SmallGlassObject");
                rf.Demolish();
                CanBePickedUp = false;
            }
        }
    }
}
