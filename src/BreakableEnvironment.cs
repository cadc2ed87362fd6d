/*
 * Windows and doors that break when hit hard by a thrown interactable or by an unpinned ragdolled
 * player. Only the server evaluates collisions; it relays through CmdBreakWindow and
 * RpcBreakWindow, and each client finds the instance by name through GameManager.GetWindow and
 * runs BreakWindow. Breaking fires onBreakEvent, plays a door or window sound, demolishes through
 * RayFire and pushes nearby rigidbodies outward from the hit point.
 */
using UnityEngine;
using UnityEngine.Events;
using Mirror;

public class BreakableEnvironment : NetworkBehaviour
{
    /// <summary>
    /// Reference speed for thrown objects, which break the pane at a quarter of it: with maxMag 20,
    /// an object at speed 5 breaks it.
    /// </summary>
    public float maxMag;
    /// <summary>
    /// Speed a ragdolled player must reach to break it.
    /// </summary>
    public float maxRagDollMag = 25;

    private RayFire.RayfireRigid rayF;

    bool isBroken = false;
    /// <summary>
    /// Set once the server sends a break, so further hits before isBroken is set do not send
    /// duplicate commands.
    /// </summary>
    bool checkOnce = false;

    public BreakableType type;

    public bool CanBreak = true;
    public float forceRadius;
    public float explosionForce;

    public UnityEvent onBreakEvent;

    void Start()
    {
        rayF = GetComponent<RayFire.RayfireRigid>();
        GameManager.RegisterBreakableEnvironment(GetComponent<NetworkIdentity>().netId.ToString(), this);

        if (type == BreakableType.Door)
        {
            // Moves the DoorFrame child out from under the door to the spawner; throws if the
            // child or the spawner instance is missing.
            transform.Find("DoorFrame").SetParent(BreakableEnvironmentSpawner.instance.transform);
        }

        if (!isServer)
        {
            // Clients turn off RayFire's collision demolition, leaving breaking to the server's
            // RPC.
            rayF.limitations.byCollision = false;
        }

        CancelInvoke(nameof(SetWindowKinematic));
        // Glass turns kinematic one second after Start.
        Invoke(nameof(SetWindowKinematic), 1);
    }

    void SetWindowKinematic()
    {
        if (type == BreakableType.BreakableGlass)
        {
            GetComponent<Rigidbody>().isKinematic = true;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (CanBreak == false)
            return;

        if (!isServer)
            return;

        if (isBroken) return;
        if (checkOnce) return;
        Rigidbody rb = collision.gameObject.GetComponent<Rigidbody>();
        if (rb != null)
        {
            Player player = GameManager.GetPlayer(collision.transform.root.name);
            if (player == null)
            {
                // Non-player bodies also need their root tagged Interactable.
                if (rb.velocity.magnitude >= maxMag/4 && rb.transform.root.tag == "Interactable")
                {
                    CmdBreakWindow(name, rb.transform.position);
                    checkOnce = true;
                }
            }
            else if (rb.velocity.magnitude >= maxRagDollMag && player != null && player.puppet.state == RootMotion.Dynamics.BehaviourPuppet.State.Unpinned)
            {
                CmdBreakWindow(name, rb.transform.position);
                checkOnce = true;
            }
        }
    }

    [Command(requiresAuthority = false)]
    void CmdBreakWindow(string windowID, Vector3 hitPosition)
    {
        RpcBreakWindow(windowID, hitPosition);
    }

    [ClientRpc]
    void RpcBreakWindow(string windowID, Vector3 hitPosition)
    {
        BreakableEnvironment be = GameManager.GetWindow(windowID);
        if (be != null)
        {
            be.BreakWindow(hitPosition);
        }
    }

    void BreakWindow(Vector3 hitPosition)
    {
        // Guards against a second break on an instance that is already broken.
        if (isBroken) return;
        onBreakEvent.Invoke();

        isBroken = true;
        if (type == BreakableType.BreakableGlass)
            GenericAudioPlayer.instance.PlayAudioAtPosition(transform.position, "Window");
        else if (type == BreakableType.Door)
        {
            GenericAudioPlayer.instance.PlayAudioAtPosition(transform.position, "Door");
        }

        rayF.Demolish();

        Collider[] cols = Physics.OverlapSphere(transform.position, forceRadius);
        foreach (Collider col in cols)
        {
            if(col.GetComponent<Rigidbody>() != null)
            {
                // VelocityChange ignores mass, so every body within forceRadius gets the same push
                // falling off with distance from the hit point.
                col.GetComponent<Rigidbody>().AddExplosionForce(explosionForce, hitPosition, forceRadius, 0, ForceMode.VelocityChange);
            }
        }
    }
}
