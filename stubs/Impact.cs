// Plain stand-in for Impact (namespace Impact.Triggers), written for this project so that the game's
// scripts build and run outside Unity. It is not that library: the trigger only stores its state.
using UnityEngine;

namespace Impact.Triggers
{
    /// <summary>A collision sound trigger; Enabled is stored, nothing is played.</summary>
    public class ImpactCollisionTriggerWithCooldown3D : MonoBehaviour
    {
        public bool Enabled { get; set; } = true;
    }
}
