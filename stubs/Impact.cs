// Plain stand-in for Impact (namespace Impact.Triggers), written for this project so that the game's
// scripts build and run outside Unity. It is not that library: while enabled, the trigger plays one
// clip through the AudioSource on its object each time its body collides.
using UnityEngine;

namespace Impact.Triggers
{
    /// <summary>A collision sound trigger: while Enabled, a collision plays impactClip.</summary>
    public class ImpactCollisionTriggerWithCooldown3D : MonoBehaviour
    {
        /// <summary>Not a member of the library: the host's impact sound.</summary>
        public AudioClip impactClip;

        public bool Enabled { get; set; } = true;

        void OnCollisionEnter(Collision collision)
        {
            AudioSource source = GetComponent<AudioSource>();
            if (Enabled && source != null)
            {
                source.PlayOneShot(impactClip);
            }
        }
    }
}
