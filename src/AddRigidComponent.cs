/*
 * When space is pressed, adds a RayFire rigid component to the target object, sets it up as a
 * dynamic, runtime-demolishable mesh, and then initializes it.
 */
using UnityEngine;
using RayFire;

public class AddRigidComponent : MonoBehaviour
{
    public GameObject targetObject;

    void Update()
    {
        if (Input.GetKeyDown("space") && targetObject != null)
        {
            RayfireRigid rigid = targetObject.AddComponent<RayfireRigid>();

            rigid.simulationType = SimType.Dynamic;

            rigid.demolitionType = DemolitionType.Runtime;

            rigid.objectType = ObjectType.Mesh;

            // Initialize rigid
            rigid.Initialize();
        }
    }
}
