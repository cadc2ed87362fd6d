/*
 * Each frame, reads the raw movement axes and the Jump button and hands them to a
 * CharacterMovement, running early so the mover sees this frame's input.
 */
using UnityEngine;

namespace Torleno.Universal
{
    // to be sure that GetAxisRaw will get the value before the movement script
    [DefaultExecutionOrder(-3)]


    public class InputManagerControl : MonoBehaviour
    {
        [SerializeField]
        private CharacterMovement mover;

        private void Update()
        {
            mover.Direction = this.GetInputDirection(); 
            
            mover.JumpInput = this.GetJumpInput(); 
        }

        private Vector3 GetInputDirection()
        {
            // Normalizing gives diagonal input the same length as straight input; no input gives a
            // zero vector.
            return Vector3.Normalize(new Vector3(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical")));
           
        }

        private float GetJumpInput()
        {
            if (mover.IsGrounded && Input.GetButtonDown("Jump"))
                return mover.JumpSpeed;
            else
                return 0;
        }

    }

}
