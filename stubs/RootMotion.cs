// Plain stand-in for the RootMotion assets (Final IK / PuppetMaster: RootMotion, RootMotion.Dynamics and
// RootMotion.Demos), written for this project so that the game's scripts build and run outside Unity.
// It is not that library: it holds the members the scripts call, with plain behaviour of its own.
// A puppet is a set of muscles (ragdoll bones with a Rigidbody and a collider) that follow their targets
// (the bones of the animated character) while the puppet stands, and are left to the physics while it
// is down; the character controller moves its Rigidbody from the user control's state.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using RootMotion.Demos;
using RootMotion.Dynamics;

namespace RootMotion
{
    /// <summary>Keeps the camera at target + offset (offset in rotationSpace's frame when set, else in
    /// world space). The camera keeps the rotation it has, so the host aims it by setting its rotation.
    /// While lockCursor is on, the cursor is kept locked and hidden.</summary>
    public class CameraController : MonoBehaviour
    {
        public Transform target;
        public Vector3 offset;
        public Transform rotationSpace;
        public bool lockCursor;

        void LateUpdate()
        {
            if (lockCursor)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            if (target == null)
            {
                return;
            }
            Quaternion space = rotationSpace != null ? rotationSpace.rotation : Quaternion.identity;
            transform.position = target.position + space * offset;
        }
    }
}

namespace RootMotion.Dynamics
{
    /// <summary>A ragdoll bone of a puppet and the animated bone (target) it follows.</summary>
    [Serializable]
    public class Muscle
    {
        public enum Group
        {
            Hips,
            Spine,
            Head,
            Arm,
            Hand,
            Leg,
            Foot,
            Prop
        }

        [Serializable]
        public class Props
        {
            public Group group;
        }

        /// <summary>Defaults to the muscle object's name.</summary>
        public string name;
        /// <summary>Set by the PuppetMaster: the muscle's place in its muscles array.</summary>
        public int index;
        /// <summary>The ragdoll bone (it carries the Rigidbody and collider).</summary>
        public Transform transform;
        /// <summary>Defaults to the Rigidbody on transform.</summary>
        public Rigidbody rigidbody;
        /// <summary>The animated bone this muscle follows.</summary>
        public Transform target;
        public Props props = new Props();

        /// <summary>Where the animation puts the target.</summary>
        public Vector3 targetAnimatedPosition => target != null ? target.position : Vector3.zero;

        public void ClearVelocities()
        {
            if (rigidbody != null)
            {
                rigidbody.velocity = Vector3.zero;
            }
        }
    }

    /// <summary>Holds the muscles. While the puppet is alive and its active behaviour pins it (and always in
    /// Kinematic mode) every muscle is put on its target each fixed step and after the frame's updates;
    /// otherwise the muscles are left to the physics. The character controller is the CharacterBase above
    /// the targets. Dead knocks the puppet down; Alive lets it get up again.</summary>
    public class PuppetMaster : MonoBehaviour
    {
        public enum Mode
        {
            Active,
            Kinematic
        }

        public enum State
        {
            Alive,
            Dead
        }

        public Muscle[] muscles = new Muscle[0];
        public float muscleSpring = 100f;
        public float pinPow = 4f;
        public float pinDistanceFalloff = 5f;

        Mode m_Mode;
        State m_State;
        bool m_Initialized;
        internal readonly List<BehaviourBase> behaviours = new List<BehaviourBase>();
        internal BehaviourBase activeBehaviour;
        internal CharacterBase character;

        public Mode mode
        {
            get => m_Mode;
            set
            {
                if (m_Mode == value)
                {
                    return;
                }
                m_Mode = value;
                foreach (Muscle m in muscles)
                {
                    if (m != null && m.rigidbody != null)
                    {
                        m.rigidbody.isKinematic = value == Mode.Kinematic;
                    }
                }
                if (value == Mode.Kinematic)
                {
                    FixMusclePositions();
                }
            }
        }

        public State state
        {
            get => m_State;
            set
            {
                if (m_State == value)
                {
                    return;
                }
                m_State = value;
                Initialize();
                if (value == State.Dead)
                {
                    foreach (BehaviourBase b in behaviours.ToArray())
                    {
                        b.OnPuppetDied();
                    }
                }
            }
        }

        /// <summary>The first BehaviourPuppet of this puppet.</summary>
        internal BehaviourPuppet Puppet
        {
            get
            {
                foreach (BehaviourBase b in behaviours)
                {
                    if (b is BehaviourPuppet p && p != null)
                    {
                        return p;
                    }
                }
                return null;
            }
        }

        /// <summary>Whether the muscles are put on their targets.</summary>
        internal bool FollowsTargets =>
            m_Mode == Mode.Kinematic || (m_State == State.Alive && (activeBehaviour == null || activeBehaviour.PinsMuscles));

        /// <summary>Whether the ragdoll lies loose (the character controller then follows its hips).</summary>
        internal bool RagdollLoose => isActiveAndEnabled && !FollowsTargets;

        /// <summary>Standing and in control: alive, pinned and the puppet behaviour in state Puppet.</summary>
        internal bool Standing
        {
            get
            {
                if (!FollowsTargets || m_State == State.Dead)
                {
                    return false;
                }
                BehaviourPuppet p = Puppet;
                return p == null || p.state == BehaviourPuppet.State.Puppet;
            }
        }

        void Awake() => Initialize();

        internal void Initialize()
        {
            if (m_Initialized)
            {
                return;
            }
            m_Initialized = true;
            List<Collider> own = new List<Collider>();
            for (int i = 0; i < muscles.Length; i++)
            {
                Muscle m = muscles[i];
                if (m == null)
                {
                    continue;
                }
                m.index = i;
                if (m.transform == null && m.rigidbody != null)
                {
                    m.transform = m.rigidbody.transform;
                }
                if (m.transform == null)
                {
                    continue;
                }
                if (m.rigidbody == null)
                {
                    m.rigidbody = m.transform.GetComponent<Rigidbody>();
                }
                if (string.IsNullOrEmpty(m.name))
                {
                    m.name = m.transform.name;
                }
                if (m.props == null)
                {
                    m.props = new Muscle.Props();
                }
                MuscleCollisionBroadcaster broadcaster = m.transform.GetComponent<MuscleCollisionBroadcaster>();
                if (broadcaster == null)
                {
                    broadcaster = m.transform.gameObject.AddComponent<MuscleCollisionBroadcaster>();
                }
                broadcaster.puppetMaster = this;
                broadcaster.muscleIndex = i;
                own.AddRange(m.transform.GetComponents<Collider>());
                if (character == null && m.target != null)
                {
                    character = m.target.GetComponentInParent<CharacterBase>();
                }
            }
            if (character != null)
            {
                character.puppetMaster = this;
            }
            // The ragdoll does not collide with itself nor with its own character controller.
            Collider[] body = character != null ? character.GetComponentsInChildren<Collider>(true) : new Collider[0];
            for (int i = 0; i < own.Count; i++)
            {
                for (int j = i + 1; j < own.Count; j++)
                {
                    Physics.IgnoreCollision(own[i], own[j]);
                }
                foreach (Collider c in body)
                {
                    Physics.IgnoreCollision(own[i], c);
                }
            }
        }

        internal void Register(BehaviourBase behaviour)
        {
            if (!behaviours.Contains(behaviour))
            {
                behaviours.Add(behaviour);
            }
            if (activeBehaviour == null && behaviour is BehaviourPuppet)
            {
                activeBehaviour = behaviour;
            }
        }

        internal void SetActiveBehaviour(BehaviourBase behaviour)
        {
            if (activeBehaviour == behaviour)
            {
                behaviour.OnActivated();
                return;
            }
            BehaviourBase old = activeBehaviour;
            activeBehaviour = behaviour;
            if (old != null)
            {
                old.OnDeactivated();
            }
            behaviour.OnActivated();
        }

        void FixedUpdate()
        {
            Initialize();
            if (FollowsTargets)
            {
                FixMusclePositions();
            }
        }

        void LateUpdate()
        {
            if (FollowsTargets)
            {
                FixMusclePositions();
            }
        }

        /// <summary>Puts every muscle on its target, at rest.</summary>
        public void FixMusclePositions()
        {
            foreach (Muscle m in muscles)
            {
                if (m == null || m.transform == null || m.target == null)
                {
                    continue;
                }
                m.transform.position = m.target.position;
                m.transform.rotation = m.target.rotation;
                m.ClearVelocities();
            }
        }

        public void Resurrect() => state = State.Alive;

        public void SwitchToActiveMode() => mode = Mode.Active;

        public void SwitchToKinematicMode() => mode = Mode.Kinematic;

        /// <summary>Moves the character controller (and its animated character) to position and rotation,
        /// stopping it. With moveToTarget the muscles are then put on their targets; without, they are
        /// carried along by the same move, keeping their pose. Muscle velocities are cleared.</summary>
        public void Teleport(Vector3 position, Quaternion rotation, bool moveToTarget)
        {
            Initialize();
            if (character != null)
            {
                Transform root = character.transform;
                Vector3 oldPosition = root.position;
                Quaternion turn = rotation * Quaternion.Inverse(root.rotation);
                root.position = position;
                root.rotation = rotation;
                Rigidbody rb = character.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.velocity = Vector3.zero;
                }
                if (!moveToTarget)
                {
                    foreach (Muscle m in muscles)
                    {
                        if (m != null && m.transform != null)
                        {
                            m.transform.position = position + turn * (m.transform.position - oldPosition);
                            m.transform.rotation = turn * m.transform.rotation;
                        }
                    }
                }
            }
            else if (!moveToTarget && muscles.Length > 0 && muscles[0] != null && muscles[0].transform != null)
            {
                Vector3 shift = position - muscles[0].transform.position;
                foreach (Muscle m in muscles)
                {
                    if (m != null && m.transform != null)
                    {
                        m.transform.position += shift;
                    }
                }
            }
            if (moveToTarget)
            {
                FixMusclePositions();
            }
            foreach (Muscle m in muscles)
            {
                m?.ClearVelocities();
            }
        }

        internal void OnMuscleCollision(int index, Collision collision)
        {
            if (!isActiveAndEnabled || m_Mode != Mode.Active || collision == null)
            {
                return;
            }
            float speed = collision.relativeVelocity.magnitude;
            foreach (BehaviourBase b in behaviours.ToArray())
            {
                b.OnMuscleCollision(index, speed);
            }
        }

        internal void OnMuscleHit(int index, float unPin, Vector3 force, Vector3 position)
        {
            if (index < 0 || index >= muscles.Length || muscles[index] == null)
            {
                return;
            }
            foreach (BehaviourBase b in behaviours.ToArray())
            {
                b.OnMuscleHit(index, unPin);
            }
            Rigidbody rb = muscles[index].rigidbody;
            if (!FollowsTargets && rb != null && !rb.isKinematic)
            {
                rb.AddForce(force, ForceMode.Force);
            }
        }
    }

    /// <summary>A puppet behaviour. One behaviour of a puppet is active at a time: at first its
    /// BehaviourPuppet, then whichever was last activated (activating the active one starts it over).</summary>
    public abstract class BehaviourBase : MonoBehaviour
    {
        [Serializable]
        public struct PuppetEvent
        {
            public UnityEvent unityEvent;
        }

        /// <summary>Host setting; when left empty, the PuppetMaster under the same root is used.</summary>
        public PuppetMaster puppetMaster;

        internal bool IsActive => puppetMaster != null && puppetMaster.activeBehaviour == this;

        /// <summary>Whether the muscles follow their targets while this behaviour is active.</summary>
        internal virtual bool PinsMuscles => true;

        protected virtual void Awake() => Bind();

        void Bind()
        {
            if (puppetMaster == null)
            {
                puppetMaster = transform.root.GetComponentInChildren<PuppetMaster>(true);
            }
            if (puppetMaster != null)
            {
                puppetMaster.Register(this);
            }
        }

        /// <summary>Makes this the puppet's active behaviour.</summary>
        public void Activate()
        {
            Bind();
            if (puppetMaster != null)
            {
                puppetMaster.SetActiveBehaviour(this);
            }
        }

        public virtual void Resurrect()
        {
        }

        internal virtual void OnActivated()
        {
        }

        internal virtual void OnDeactivated()
        {
        }

        internal virtual void OnPuppetDied()
        {
        }

        internal virtual void OnMuscleCollision(int muscleIndex, float relativeSpeed)
        {
        }

        internal virtual void OnMuscleHit(int muscleIndex, float unPin)
        {
        }

        internal static PuppetEvent NewEvent() => new PuppetEvent { unityEvent = new UnityEvent() };
    }

    /// <summary>Puppet: standing, muscles pinned. Unpinned: down, a ragdoll (SetState(Unpinned), the puppet
    /// dying, a hit of unPin 1 or more, or a collision on a muscle at KnockOutVelocity or more while not
    /// boosted), raising onLoseBalance. After minGetUpDuration down, if canGetUp, the puppet is alive and
    /// this behaviour is active: GetUp (muscles pinned again) and half a second later Puppet, raising
    /// onRegainBalance.</summary>
    public class BehaviourPuppet : BehaviourBase
    {
        public enum State
        {
            Puppet,
            Unpinned,
            GetUp
        }

        const float GetUpTime = 0.5f;

        public float minGetUpDuration = 1f;
        public bool canGetUp = true;
        /// <summary>How fast a Boost's immunity wears off, per second.</summary>
        public float boostFalloff = 1f;
        public float unpinnedMuscleWeightMlp = 1f;
        /// <summary>Relative speed (m/s) at which a collision on a muscle knocks the puppet down.</summary>
        const float KnockOutVelocity = 20f;
        public PuppetEvent onLoseBalance = NewEvent();
        public PuppetEvent onRegainBalance = NewEvent();

        State m_State = State.Puppet;
        float m_DownTime;
        float m_GetUpTime;
        float m_Immunity;

        public State state => m_State;

        internal override bool PinsMuscles => m_State != State.Unpinned;

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            m_Immunity = Math.Max(0f, m_Immunity - boostFalloff * dt);
            if (m_State == State.Unpinned)
            {
                m_DownTime += dt;
                bool alive = puppetMaster == null || puppetMaster.state == PuppetMaster.State.Alive;
                if (canGetUp && alive && (puppetMaster == null || IsActive) && m_DownTime >= minGetUpDuration)
                {
                    BeginGetUp();
                }
            }
            else if (m_State == State.GetUp)
            {
                m_GetUpTime += dt;
                if (m_GetUpTime >= GetUpTime)
                {
                    m_State = State.Puppet;
                    onRegainBalance.unityEvent?.Invoke();
                }
            }
        }

        void BeginGetUp()
        {
            m_State = State.GetUp;
            m_GetUpTime = 0f;
        }

        /// <summary>Unpinned knocks the puppet down (again: the get-up wait starts over); GetUp and Puppet
        /// also make this the active behaviour.</summary>
        public void SetState(State newState)
        {
            switch (newState)
            {
                case State.Unpinned:
                    bool wasUp = m_State != State.Unpinned;
                    m_State = State.Unpinned;
                    m_DownTime = 0f;
                    if (wasUp)
                    {
                        onLoseBalance.unityEvent?.Invoke();
                    }
                    break;
                case State.GetUp:
                    Activate();
                    BeginGetUp();
                    break;
                default:
                    Activate();
                    bool wasDown = m_State != State.Puppet;
                    m_State = State.Puppet;
                    if (wasDown)
                    {
                        onRegainBalance.unityEvent?.Invoke();
                    }
                    break;
            }
        }

        /// <summary>Makes the puppet immune to knock-downs for immunity / boostFalloff seconds (immunity is
        /// taken up to 1). This stand-in has no impulse model, so impulseMlp has no effect.</summary>
        public void Boost(float immunity, float impulseMlp)
        {
            m_Immunity = Math.Max(m_Immunity, Mathf.Clamp01(immunity));
        }

        /// <summary>Makes this the active behaviour and puts the ragdoll back on the animated character,
        /// standing (Puppet, onRegainBalance if it was down) unless the puppet is dead. The character
        /// controller is not moved: that is PuppetMaster.Teleport's work (the scripts move it first, and
        /// RagDollEnforcer.HardReset passes the old position here).</summary>
        public void Reset(Vector3 position, Quaternion rotation)
        {
            Activate();
            m_Immunity = 0f;
            if (puppetMaster != null)
            {
                puppetMaster.FixMusclePositions();
            }
            if (puppetMaster != null && puppetMaster.state == PuppetMaster.State.Dead)
            {
                SetState(State.Unpinned);
                return;
            }
            SetState(State.Puppet);
        }

        /// <summary>A downed puppet gets up at the next chance (alive, canGetUp, active), without waiting out
        /// minGetUpDuration.</summary>
        public override void Resurrect()
        {
            m_DownTime = Math.Max(m_DownTime, minGetUpDuration);
        }

        internal override void OnPuppetDied() => SetState(State.Unpinned);

        internal override void OnMuscleCollision(int muscleIndex, float relativeSpeed)
        {
            if (m_State != State.Unpinned && m_Immunity <= 0f && relativeSpeed >= KnockOutVelocity)
            {
                SetState(State.Unpinned);
            }
        }

        internal override void OnMuscleHit(int muscleIndex, float unPin)
        {
            if (m_State != State.Unpinned && m_Immunity <= 0f && unPin >= 1f)
            {
                SetState(State.Unpinned);
            }
        }
    }

    /// <summary>Activate() knocks the puppet down (if standing) and takes over from the BehaviourPuppet,
    /// leaving the ragdoll to the physics for at least minTime, until the hips move no faster than
    /// maxEndVelocity (at most two seconds more); then it hands back to the BehaviourPuppet, which gets up
    /// once its own wait is over. The blend and writhe settings are stored only.</summary>
    public class BehaviourFall : BehaviourBase
    {
        const float MaxExtraTime = 2f;

        public string stateName = "Falling";
        public float minTime = 1f;
        public float blendSpeed = 3f;
        public float blendMappingSpeed = 1f;
        public float maxEndVelocity = 0.5f;
        public float transitionDuration = 0.4f;
        public float writheHeight = 4f;
        public float writheYVelocity = 1f;

        float m_EndTime;

        internal override bool PinsMuscles => false;

        internal override void OnActivated()
        {
            m_EndTime = Time.time + minTime;
            BehaviourPuppet puppet = puppetMaster.Puppet;
            if (puppet != null && puppet.state != BehaviourPuppet.State.Unpinned)
            {
                puppet.SetState(BehaviourPuppet.State.Unpinned);
            }
        }

        void FixedUpdate()
        {
            if (!IsActive || Time.time < m_EndTime)
            {
                return;
            }
            Muscle hips = puppetMaster.muscles.Length > 0 ? puppetMaster.muscles[0] : null;
            float speed = hips != null && hips.rigidbody != null ? hips.rigidbody.velocity.magnitude : 0f;
            if (speed > maxEndVelocity && Time.time < m_EndTime + MaxExtraTime)
            {
                return;
            }
            BehaviourPuppet puppet = puppetMaster.Puppet;
            if (puppet != null)
            {
                puppet.Activate();
            }
        }
    }

    /// <summary>Added by the PuppetMaster to each muscle: passes the muscle's collisions and hits to the
    /// puppet.</summary>
    public class MuscleCollisionBroadcaster : MonoBehaviour
    {
        public PuppetMaster puppetMaster;
        public int muscleIndex;

        void OnCollisionEnter(Collision collision)
        {
            if (puppetMaster != null)
            {
                puppetMaster.OnMuscleCollision(muscleIndex, collision);
            }
        }

        /// <summary>unPin is the pin weight taken away (1 or more knocks the puppet down, unless boosted);
        /// force is then applied to this muscle if it is loose.</summary>
        public void Hit(float unPin, Vector3 force, Vector3 position)
        {
            if (puppetMaster != null)
            {
                puppetMaster.OnMuscleHit(muscleIndex, unPin, force, position);
            }
        }
    }
}

namespace RootMotion.Demos
{
    /// <summary>The project's modified user control. canMove off: no movement. isAI: moves along its own
    /// forward by _v (which the AI script sets). Otherwise, for the local player: WASD relative to cam's
    /// yaw into state.move (and its size into _v), jump (key down, canJump) and crouch (key held,
    /// canCrouch). Disabling it clears the state.</summary>
    public class UserControlThirdPerson : MonoBehaviour
    {
        public struct State
        {
            public Vector3 move;
            public bool jump;
            public bool crouch;
        }

        public State state;
        public bool canMove = true;
        public bool canJump = true;
        public bool canCrouch = true;
        public bool isAI;
        public float _v;
        public Transform cam;

        KeyCode m_CrouchKey = KeyCode.C;
        KeyCode m_JumpKey = KeyCode.Space;

        public bool IsLocalPlayer { get; set; }

        public void SetKeyBindings(KeyCode crouchKey, KeyCode jumpKey)
        {
            m_CrouchKey = crouchKey;
            m_JumpKey = jumpKey;
        }

        void Update()
        {
            if (!canMove)
            {
                state = default;
                if (!isAI)
                {
                    _v = 0f;
                }
                return;
            }
            if (isAI)
            {
                Vector3 f = transform.forward;
                f.y = 0f;
                state.move = f.normalized * _v;
                state.jump = false;
                state.crouch = false;
                return;
            }
            if (!IsLocalPlayer)
            {
                state = default;
                _v = 0f;
                return;
            }
            float h = Input.GetAxisRaw("Horizontal");
            float v = Input.GetAxisRaw("Vertical");
            Vector3 forward = Vector3.forward;
            if (cam != null)
            {
                Vector3 cf = cam.forward;
                cf.y = 0f;
                if (cf.sqrMagnitude < 1E-06f)
                {
                    cf = cam.up;
                    cf.y = 0f;
                }
                if (cf.sqrMagnitude > 1E-06f)
                {
                    forward = cf.normalized;
                }
            }
            Vector3 right = new Vector3(forward.z, 0f, -forward.x);
            Vector3 move = forward * v + right * h;
            if (move.sqrMagnitude > 1f)
            {
                move = move.normalized;
            }
            state.move = move;
            _v = move.magnitude;
            state.jump = canJump && Input.GetKeyDown(m_JumpKey);
            state.crouch = canCrouch && Input.GetKey(m_CrouchKey);
        }

        void OnDisable() => state = default;
    }

    /// <summary>A character controller: the object with the Rigidbody and collider that carries the
    /// animated character.</summary>
    public abstract class CharacterBase : MonoBehaviour
    {
        const float GroundProbe = 0.3f;

        /// <summary>Set by the puppet whose targets are under this character.</summary>
        internal PuppetMaster puppetMaster;
        /// <summary>On the ground at the last fixed step.</summary>
        internal bool grounded = true;

        internal Rigidbody Body => GetComponent<Rigidbody>();

        /// <summary>Looks down from just above the bottom of the character's collider for ground that is
        /// not its own body or puppet.</summary>
        internal bool ProbeGround()
        {
            Rigidbody body = Body;
            Collider own = null;
            foreach (Collider c in GetComponents<Collider>())
            {
                if (c.enabled && !c.isTrigger)
                {
                    own = c;
                    break;
                }
            }
            Bounds b = own != null ? own.bounds : new Bounds(transform.position, Vector3.zero);
            Vector3 origin = new Vector3(b.center.x, b.min.y + 0.05f, b.center.z);
            foreach (RaycastHit hit in Physics.RaycastAll(origin, Vector3.down, GroundProbe, Physics.DefaultRaycastLayers))
            {
                Collider c = hit.collider;
                if (c.isTrigger || (body != null && c.attachedRigidbody == body) || IsPuppetPart(c))
                {
                    continue;
                }
                return true;
            }
            return false;
        }

        bool IsPuppetPart(Collider c)
        {
            if (puppetMaster == null)
            {
                return false;
            }
            foreach (Muscle m in puppetMaster.muscles)
            {
                if (m != null && m.transform != null && c.transform == m.transform)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>Moves its Rigidbody each fixed step from its user control's state: horizontal velocity =
    /// move * moveSpeed (times the animator's "SprintMultiplier" when above 1, halved when crouching),
    /// vertical left to gravity, JumpPower up on a jump from the ground; turns toward the move at
    /// turnSpeed. A kinematic body is left alone. While its puppet is down the body follows the ragdoll's
    /// hips over the ground; while the puppet gets up it stands still.</summary>
    public class CharacterThirdPerson : CharacterBase
    {
        const float MaxFollowSpeed = 25f;

        public float turnSpeed = 5f;
        const float JumpPower = 4f;
        /// <summary>Host setting: walking speed (m/s).</summary>
        public float moveSpeed = 3f;
        /// <summary>The UserControlThirdPerson on this object (or above).</summary>
        UserControlThirdPerson userControl;

        /// <summary>How much of a full walk the character made at the last fixed step (1 = moveSpeed).</summary>
        internal float forwardAmount;
        Animator m_Animator;

        void FixedUpdate()
        {
            if (userControl == null)
            {
                userControl = GetComponentInParent<UserControlThirdPerson>();
            }
            grounded = ProbeGround();
            forwardAmount = 0f;
            Rigidbody body = Body;
            if (body == null || body.isKinematic)
            {
                return;
            }
            Vector3 v = body.velocity;
            if (puppetMaster != null && puppetMaster.RagdollLoose)
            {
                FollowRagdoll(body, v);
                return;
            }
            if (puppetMaster != null && puppetMaster.isActiveAndEnabled && !puppetMaster.Standing)
            {
                body.velocity = new Vector3(0f, v.y, 0f);
                return;
            }
            Vector3 move = userControl != null ? userControl.state.move : Vector3.zero;
            move.y = 0f;
            bool moving = move.sqrMagnitude > 1E-06f;
            float speed = moveSpeed * SprintMultiplier() * (userControl != null && userControl.state.crouch ? 0.5f : 1f);
            if (grounded || moving)
            {
                v.x = move.x * speed;
                v.z = move.z * speed;
            }
            if (grounded && userControl != null && userControl.state.jump && !userControl.state.crouch)
            {
                v.y = JumpPower;
            }
            body.velocity = v;
            forwardAmount = move.magnitude;
            if (moving && turnSpeed > 0f)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(move), Time.fixedDeltaTime * turnSpeed);
            }
        }

        void OnDisable() => forwardAmount = 0f;

        void FollowRagdoll(Rigidbody body, Vector3 v)
        {
            Muscle hips = puppetMaster.muscles.Length > 0 ? puppetMaster.muscles[0] : null;
            Vector3 follow = Vector3.zero;
            if (hips != null && hips.transform != null && hips.target != null)
            {
                Vector3 d = hips.transform.position - hips.target.position;
                follow = new Vector3(d.x, 0f, d.z) * (1f / Time.fixedDeltaTime);
                if (follow.magnitude > MaxFollowSpeed)
                {
                    follow = follow.normalized * MaxFollowSpeed;
                }
            }
            body.velocity = new Vector3(follow.x, v.y, follow.z);
        }

        float SprintMultiplier()
        {
            if (m_Animator == null)
            {
                m_Animator = GetComponentInChildren<Animator>(true);
            }
            float m = m_Animator != null ? m_Animator.GetFloat("SprintMultiplier") : 1f;
            return m > 1f ? m : 1f;
        }
    }

    public class CharacterMeleeDemo : CharacterThirdPerson
    {
    }

    /// <summary>Drives the animator from its character controller: "Forward" follows the movement, and the
    /// layer-0 state is "Airborne" while the character is off the ground and the animator's default state
    /// once it is back on it (changed with Animator.Play only when that changes).</summary>
    public class CharacterAnimationThirdPerson : MonoBehaviour
    {
        /// <summary>The Animator below this object and the character controller on it or above it.</summary>
        Animator animator;
        CharacterThirdPerson characterController;

        bool m_Airborne;

        void Update()
        {
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>(true);
            }
            if (characterController == null)
            {
                characterController = GetComponentInParent<CharacterThirdPerson>();
            }
            if (animator == null || characterController == null)
            {
                return;
            }
            animator.SetFloat("Forward", characterController.forwardAmount);
            bool airborne = !characterController.grounded;
            if (airborne != m_Airborne)
            {
                m_Airborne = airborne;
                animator.Play(airborne ? "Airborne" : animator.defaultState, 0);
            }
        }
    }

    public class CharacterAnimationMeleeDemo : CharacterAnimationThirdPerson
    {
    }
}
