using UnityEngine;

namespace Torleno.ProjectileToolkit.Demo
{
    /// <summary>
    /// Makes its rigidbody jump to target (in JumpTime seconds) whenever TargetHasChanged is raised
    /// </summary>
    public class JumpTester : MonoBehaviour
    {
        const float JumpTime = 1f;

        // point the body's centre should land on
        public Vector3 target;
        // distance from the body's centre to its base, added to a clicked point
        public float halfHeight = 0.5f;

        Rigidbody rb;

        public bool TargetHasChanged { get; set; }

        void Awake()
        {
            rb = GetComponent<Rigidbody>();
        }

        void FixedUpdate()
        {
            if (!TargetHasChanged)
                return;

            TargetHasChanged = false;
            rb.velocity = Projectile.VelocityByTime(rb.position, target, JumpTime);
        }
    }
}
