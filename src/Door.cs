/*
 * Networked door component whose start and collision handlers do nothing.
 */
using Mirror;
using UnityEngine;

public class Door : NetworkBehaviour
{
    private void Start()
    {
    }

    void OnCollisionEnter(Collision collision)
    {
    }
}
