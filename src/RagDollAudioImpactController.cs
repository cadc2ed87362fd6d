/*
 * Plays ragdoll impact sounds only while the character is off balance. On Start it collects every
 * rigidbody under the puppet master that has an ImpactCollisionTriggerWithCooldown3D and disables
 * those triggers. It then enables them when the puppet loses balance and disables them when it
 * regains balance.
 */
using System.Collections.Generic;
using UnityEngine;
using Impact.Triggers;

public class RagDollAudioImpactController : MonoBehaviour
{
    private Player player;
    private void Start()
    {
        player = GetComponent<Player>();
        FindImpactTriggers();
        // Triggers start disabled before the balance listeners are attached, so a standing
        // character makes no impact sounds.
        SetAudioState(false);
        player.puppet.onLoseBalance.unityEvent.AddListener(OnLoseBalance);
        player.puppet.onRegainBalance.unityEvent.AddListener(OnRegainBalance);
    }
    private void FindImpactTriggers()
    {
        foreach (Rigidbody rb in player.PM.GetComponentsInChildren<Rigidbody>())
        {
            if (rb.GetComponent<ImpactCollisionTriggerWithCooldown3D>() != null)
            {
                impactTriggers.Add(rb.transform);
            }
        }
    }
    public void OnLoseBalance()
    {
        SetAudioState(true);
    }
    public void OnRegainBalance()
    {
        SetAudioState(false);
    }
    private void SetAudioState(bool value)
    {
        foreach(var trigger in impactTriggers)
        {
            trigger.GetComponent<ImpactCollisionTriggerWithCooldown3D>().Enabled = value;
        }
    }

    /// <summary>
    /// Holds transforms; SetAudioState fetches the trigger component from each one again on every
    /// toggle.
    /// </summary>
    private List<Transform> impactTriggers = new List<Transform>();
}
