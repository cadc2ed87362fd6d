/*
 * Puts out fires hit by extinguisher particles by calling DestroyFire on each hit object that is
 * on layer 24 and tagged "Fire".
 */
using System.Collections.Generic;
using UnityEngine;

public class FireExtinguisherCollision : MonoBehaviour
{
    public ParticleSystem particleLauncher;
    List<ParticleCollisionEvent> collisionEvents;

    // Start is called before the first frame update
    void Start ()
    {
        collisionEvents = new List<ParticleCollisionEvent>();
    }

    public void OnParticleCollision (GameObject other)
    {
        int layer = other.layer;

        // fire
        if (layer == 24)
        {
            // collisionEvents is reused on every call, and DestroyFire runs once per event, so a
            // fire hit by several particles is called several times.
            int count = particleLauncher.GetCollisionEvents(other, collisionEvents);
            
            for (int i = 0; i < count; i++)
            {

                // only want to fire objects
                if (other.tag == "Fire")
                {
                    other.GetComponent<FireConsequence>().DestroyFire();
                }
            }    
        }

    }
}
