// Plain stand-in for Impact (namespace Impact.Triggers), written for this project so that the game's
// scripts build and run outside Unity. It is not that library: while enabled, the trigger plays the
// clip of the AudioSource on its object each time its body collides.
using UnityEngine;

namespace Impact.Triggers
{
    /// <summary>A collision sound trigger: while Enabled, a collision plays its AudioSource's clip.</summary>
    public class ImpactCollisionTriggerWithCooldown3D : MonoBehaviour
    {
        public bool Enabled { get; set; } = true;

        void OnCollisionEnter(Collision collision)
        {
            AudioSource source = GetComponent<AudioSource>();
            if (Enabled && source != null)
            {
                source.PlayOneShot(source.clip);
            }
        }
    }
}
