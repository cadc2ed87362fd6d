using UnityEngine;

namespace Torleno.ProjectileToolkit
{
    /// <summary>
    /// Projectile maths under constant gravity (no drag)
    /// </summary>
    public static class Projectile
    {
        /// <summary>
        /// Launch velocity that takes a body from start to end in the given time under Physics.gravity
        /// </summary>
        public static Vector3 VelocityByTime(Vector3 start, Vector3 end, float time)
        {
            // end = start + v * t + g * t^2 / 2, solved for v
            return (end - start) * (1f / time) - Physics.gravity * (0.5f * time);
        }

        /// <summary>
        /// Fills the first count entries of positions with points along the arc from origin, evenly
        /// spaced in time, until the body has covered the given horizontal distance.
        /// gAcceleration is the vertical acceleration (negative for a downward gravity).
        /// </summary>
        public static void Positions(Vector3 origin, Vector3 originVelocity, float distance, int count, float gAcceleration, Vector3[] positions)
        {
            Vector3 horizontalVelocity = originVelocity;
            horizontalVelocity.y = 0;
            float horizontalSpeed = horizontalVelocity.magnitude;

            // with no horizontal speed the distance is never covered, so the arc collapses to its origin
            float duration = horizontalSpeed > 0.0001f ? distance / horizontalSpeed : 0f;
            float step = count > 1 ? duration / (count - 1) : 0f;

            for (int i = 0; i < count; ++i)
            {
                float t = step * i;
                Vector3 point = origin + originVelocity * t;
                point.y += 0.5f * gAcceleration * t * t;
                positions[i] = point;
            }
        }
    }
}
