/*
 * Launches a random item prefab from a random throw point toward the target, pushing it along that
 * direction by throwPower, then destroys it five seconds later.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainMenuItemThrower : MonoBehaviour
{
    public List<GameObject> items = new List<GameObject>();

    public List<Transform> throwPoints = new List<Transform>();

    public Transform target;

    public float throwPower;


    public void ThrowItem() {
        //Get random throw pos
        Transform throwPoint = throwPoints[Random.Range(0, throwPoints.Count)];

        //Get dir
        Vector3 dir = target.position - throwPoint.position;
        
        //Create my object
        GameObject go = Instantiate(items[Random.Range(0, items.Count)], throwPoint.position, Quaternion.identity, null);
        // VelocityChange ignores mass, so every item gets the same speed.
        go.GetComponent<Rigidbody>().AddForce(dir.normalized * throwPower, ForceMode.VelocityChange);
        Destroy(go, 5);
    }


}
