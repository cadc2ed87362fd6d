/*
 * Lets the player pick one of two JumpTester objects with keys 1 and 2, then left-click scene
 * geometry within 200 units to give the selected one a new target.
 */
using UnityEngine;

namespace Torleno.ProjectileToolkit.Demo
{
    public class ClickToJump : MonoBehaviour
    {
        public JumpTester cube1;
        public JumpTester cube2;

        JumpTester currentCube;

        void Start()
        {
            // Starting on cube1 means a click before any key press still has a tester to move.
            this.currentCube = this.cube1;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
                this.currentCube = this.cube1;
            else if (Input.GetKeyDown(KeyCode.Alpha2))
                this.currentCube = this.cube2;

            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit hitInfo;
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hitInfo, 200f))
                {
                    this.currentCube.TargetHasChanged = true;
                    // The target is lifted by halfHeight above the clicked surface point.
                    this.currentCube.target = hitInfo.point + new Vector3(0, this.currentCube.halfHeight, 0);
                }
            }
        }
    }
}
