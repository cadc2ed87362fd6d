// Plain stand-in for the A* Pathfinding Project (namespace Pathfinding, and AstarPath in the global
// namespace), written for this project so that the game's scripts build and run outside Unity. It is
// not that library: there is no graph. An agent heads in a straight line, on the ground plane, for
// the target of the AIDestinationSetter beside it, and AstarPath records the graph updates it is given.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>Names the transform that the AIPath on the same object heads for. While enabled and
    /// with a target, the agent's destination follows the target; with none, it keeps the last one.</summary>
    public class AIDestinationSetter : MonoBehaviour
    {
        public Transform target;
    }

    /// <summary>A straight-line agent. Distances and directions are on the ground plane (height is
    /// left out). When canMove is on, it walks toward its destination at maxSpeed and stops
    /// endReachedDistance short of it: a non-kinematic Rigidbody on the object gets the horizontal
    /// velocity (so physics blocks it at walls), a kinematic one is moved with MovePosition, else the
    /// transform is moved. With canMove off it only steers: something else moves the body.</summary>
    public class AIPath : MonoBehaviour
    {
        /// <summary>Whether the agent moves its own body (host setting).</summary>
        public bool canMove = true;

        /// <summary>Walking speed in metres a second (host setting).</summary>
        public float maxSpeed = 5f;

        /// <summary>How far from the destination the agent stops (host setting).</summary>
        const float EndReachedDistance = 0.2f;

        Vector3 m_Destination;
        bool m_HasDestination;
        Vector3 m_Direction;

        public Transform target
        {
            get
            {
                AIDestinationSetter setter = GetComponent<AIDestinationSetter>();
                return setter != null ? setter.target : null;
            }
        }

        /// <summary>True until the agent has had a destination.</summary>
        public bool pathPending
        {
            get
            {
                Refresh();
                return !m_HasDestination;
            }
        }

        /// <summary>Ground distance to the destination; infinite while there is none.</summary>
        public float remainingDistance
        {
            get
            {
                Refresh();
                return m_HasDestination ? Flat(m_Destination - transform.position).magnitude : float.PositiveInfinity;
            }
        }

        /// <summary>Normalized ground direction to the destination; at the destination, or before
        /// there is one, the last direction (at first the agent's own forward).</summary>
        public Vector3 targetDirection
        {
            get
            {
                Refresh();
                return m_Direction;
            }
        }

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        void Refresh()
        {
            AIDestinationSetter setter = GetComponent<AIDestinationSetter>();
            if (setter != null && setter.enabled && setter.target != null)
            {
                m_Destination = setter.target.position;
                m_HasDestination = true;
            }
            Vector3 to = m_HasDestination ? Flat(m_Destination - transform.position) : Vector3.zero;
            if (to.sqrMagnitude > 1E-06f)
            {
                m_Direction = to.normalized;
            }
            else if (m_Direction == Vector3.zero)
            {
                Vector3 forward = Flat(transform.forward);
                m_Direction = forward.sqrMagnitude > 1E-06f ? forward.normalized : Vector3.forward;
            }
        }

        /// <summary>How far to go this step, 0 when not moving.</summary>
        float StepLength(float dt)
        {
            float left = remainingDistance - EndReachedDistance;
            return canMove && left > 0f ? Mathf.Clamp(maxSpeed * dt, 0f, left) : 0f;
        }

        void Update()
        {
            if (GetComponent<Rigidbody>() == null)
            {
                transform.position += targetDirection * StepLength(Time.deltaTime);
            }
        }

        void FixedUpdate()
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb == null || !canMove)
            {
                return;
            }
            float dt = Time.fixedDeltaTime;
            Vector3 step = targetDirection * StepLength(dt);
            if (rb.isKinematic)
            {
                rb.MovePosition(rb.position + step);
            }
            else
            {
                rb.velocity = new Vector3(step.x / dt, rb.velocity.y, step.z / dt);
            }
        }
    }

    /// <summary>A request to update the graph inside bounds.</summary>
    public class GraphUpdateObject
    {
        /// <summary>The area to update (not written by the scripts; kept so a test can read it).</summary>
        public Bounds bounds;
        public bool updatePhysics = true;

        public GraphUpdateObject(Bounds b)
        {
            bounds = b;
        }
    }
}

/// <summary>The scene's pathfinding object: active is the one that woke last. Graph updates are
/// accepted and recorded in graphUpdates (not a library member) for the host and tests.</summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    readonly List<Pathfinding.GraphUpdateObject> m_Updates = new List<Pathfinding.GraphUpdateObject>();

    /// <summary>Not a library member: every update given to UpdateGraphs, oldest first.</summary>
    public IReadOnlyList<Pathfinding.GraphUpdateObject> graphUpdates => m_Updates;

    void Awake()
    {
        active = this;
    }

    void OnDestroy()
    {
        if (ReferenceEquals(active, this))
        {
            active = null;
        }
    }

    public void UpdateGraphs(Pathfinding.GraphUpdateObject ob) => m_Updates.Add(ob);
}
