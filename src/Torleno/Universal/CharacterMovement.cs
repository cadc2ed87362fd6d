using UnityEngine;

namespace Torleno.Universal
{
    /// <summary>
    /// Moves a rigidbody character along Direction and jumps it with JumpInput (set each frame by an input script)
    /// </summary>
    public class CharacterMovement : MonoBehaviour
    {
        [SerializeField]
        private float speed = 5f;
        [SerializeField]
        private float jumpSpeed = 5f;
        // ray length from the character's centre down; a little more than half its height
        [SerializeField]
        private float groundCheckDistance = 1.1f;

        Rigidbody rb;

        /// <summary>
        /// Horizontal direction to move in (length at most 1)
        /// </summary>
        public Vector3 Direction { get; set; }

        /// <summary>
        /// Upward speed to jump with this frame, 0 for no jump
        /// </summary>
        public float JumpInput { get; set; }

        public float JumpSpeed { get { return jumpSpeed; } }

        public bool IsGrounded
        {
            get { return Physics.Raycast(this.transform.position, -Vector3.up, groundCheckDistance, ~0); }
        }

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
        }

        private void Update()
        {
            Vector3 velocity = Direction * speed;
            velocity.y = rb.velocity.y;
            if (JumpInput > 0)
            {
                velocity.y = JumpInput;
                JumpInput = 0;
            }
            rb.velocity = velocity;
        }
    }
}
