/*
 * Pressing space applies damageValue of RayFire damage to the assigned rigid within damageRadius,
 * centred on damagePoint's position, or on the world origin when no point is set.
 */
using UnityEngine;
using RayFire;

public class ApplyDamageScript : MonoBehaviour
{
    public float damageValue = 50f;
    public float damageRadius = 2f;
    public RayfireRigid rigid;
    public Transform damagePoint;
    public Collider coll;

    void Update()
    {
        if (Input.GetKeyDown("space") && rigid != null)
        {
            Vector3 point = Vector3.zero;
            if (damagePoint != null)
                point = damagePoint.position;
            rigid.ApplyDamage(damageValue, point, damageRadius, coll);
        }
    }
}
