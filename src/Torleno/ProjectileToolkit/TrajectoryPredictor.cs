using UnityEngine;

namespace Torleno.ProjectileToolkit
{
    /// <summary>
    /// Renders a projectile trajectory into a line renderer
    /// </summary>
    public class TrajectoryPredictor : MonoBehaviour
    {
        // LineRenderer drawing this trajectory
        [SerializeField]
        private LineRenderer line;
        [SerializeField]
        private TrajectoryPredictor tp;
        // positions buffer (caches capacity length)
        Vector3[] positions;
        // how many of the buffer (first [0,validCount-1]) we are currently using 
        int validCount;

        // gravity and cache of it's value's magnitude (negative)
        Vector3 gravity;
        /// <summary>
        /// This holds minus the magnitude of gravity, so it is never positive. Keep it in sync by
        /// assigning through Gravity, not the field.
        /// </summary>
        float gAcceleration;

        // the LineRenderer used by this predictor
        public LineRenderer Line { get { return line; } set { line = value; } }

        /// <summary>
        /// The last computed (valid) positions of the trajectory (WARNING assuming capacity of 16 points)
        /// </summary>
        public Vector3[] Positions { get { return positions; } }

        /// <summary>
        /// How many of the Positions are valid
        /// </summary>
        public int PositionCount { get { return validCount; } }

        /// <summary>
        /// Gravity to be considered when computing the trajectory
        /// </summary>
        public Vector3 Gravity
        {
            get { return gravity; }
            set
            {
                gravity = value;
                // will allow faster computation of the positions
                gAcceleration = -gravity.magnitude;
            }
        }
        [SerializeField]
        private Rigidbody rb;
        public float launchForce;
        public Rigidbody characterRB;
        private void Update()
        {
            if (Input.GetMouseButtonUp(1))
            {
                // This asks for a velocity from this object to rb's position with a time of 3.
                // VelocityChange applies it regardless of the body's mass.
                var candidateJump = Projectile.VelocityByTime(this.transform.position, rb.transform.position, 3f);
                characterRB.AddForce(candidateJump, ForceMode.VelocityChange);
            }
            // This redraws every frame through tp, following the character's current velocity
            // toward rb, with 16 points.
            tp.Render(this.transform.position, characterRB.velocity, rb.position, 16);
        }

        /// <summary>
        /// Renders the projectile starting at the given origin traveling the given distance (horizontally!) all up to count points (16 by default)
        /// </summary>
        /// <param name="origin">Projectile origin</param>
        /// <param name="originVelocity">Projectile origin initial velocity</param>
        /// <param name="distance">Distance (aside from height) to consider in the parabolic trajectory</param>
        /// <param name="count">The amount of points to be computed for the trajectory</param>
        public virtual void Render(Vector3 origin, Vector3 originVelocity, float distance, int count = 16)
        {
            // resize position cache if necessary
            if (count > positions.Length)
                positions = new Vector3[count];

            // The buffer may hold more than count entries. Only the first count entries are
            // written and read.
            Projectile.Positions(origin, originVelocity, distance, count, gAcceleration, positions);

            // no need to resize, LineRenderer does not deallocate the buffer
            // at most it now has more positions than validCount which we ignore / only use up to validCount

            // update parameters
            validCount = count;
            // This is reset on every call, so a shorter render drops the leftover points from the
            // line.
            line.positionCount = count;

            // deal with the line renderer (rendering parabola)
            for (int i = 0; i < count; ++i)
                line.SetPosition(i, positions[i]);
        }

        /// <summary>
        /// Renders the projectile starting at the given origin and following it's own velocity all the way to 'end' position
        /// </summary>
        /// <param name="origin">Projectile origin</param>
        /// <param name="originVelocity">Projectile origin initial velocity</param>
        /// <param name="end">Projectile target</param>
        /// <param name="count">The amount of points to be computed for the trajectory</param>
        public virtual void Render(Vector3 origin, Vector3 originVelocity, Vector3 end, int count = 16)
        {
            // Height is dropped, so only the horizontal gap counts. For example, an origin at
            // (0,0,0) and an end at (3,5,4) give a distance of 5.
            Vector3 horDist = (end - origin);
            horDist.y = 0;

            this.Render(origin, originVelocity, horDist.magnitude, count);
        }

        /// <summary>
        /// This runs before any Render call can use the buffer or gAcceleration. A count above 16
        /// grows the buffer later.
        /// </summary>
        protected virtual void Awake()
        {
            // setup the position cache
            positions = new Vector3[16];
            // update gravity cache
            this.Gravity = Physics.gravity;
        }
        protected virtual void OnEnable()
        {
            // line is optional, so enabling and disabling are skipped when it is unset.
            if (line != null)
                line.enabled = true;
        }
        protected virtual void OnDisable()
        {
            if (line != null)
                line.enabled = false;
        }
    }
}
