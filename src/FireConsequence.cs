using Mirror;
using UnityEngine;

/// <summary>
/// Main Fire Consequence called once a group of fires are instantiated by the FireConsequenceTrigger
/// </summary>
public class FireConsequence : NetworkBehaviour
{
    [SerializeField] LayerMask flammableLayer;
    [SerializeField] public GameObject fire;          // the clone fire that will spawn when the event is triggered

    [SerializeField] public float minFireSpreadTimer;                  // the amount of time it takes for the fire to spread
    [SerializeField] public float maxFireSpreadTimer;                  // the amount of time it takes for the fire to spread

    [SerializeField] float fireSpreadRadius;          // the radius of the fire spreading
    [SerializeField] int maxSpreadAmount;             // the amount of fires to spawn

    int currentSpreadAmount = 0;

    /// <summary>
    /// The random number to take from between the minFireSpreadTimer and maxFireSpreadTimer to determine how long it will take before the fire spreads
    /// </summary>
    public float FireSpreadTimer => Random.Range(minFireSpreadTimer, maxFireSpreadTimer);
    
    
    bool hasBeenPlaced = false;
    string parentName;

    private void Start()
    {
        RegisterFire();

        // The short delay gives the spawned object time to be parented and to get its network
        // identity before placement is sent.
        CancelInvoke(nameof(OnSpawned));
        Invoke(nameof(OnSpawned), 0.1f);
    }

    void RegisterFire()
    {
        FireManager.RegisterFire(GetComponent<NetworkIdentity>().netId.ToString(), this);
    }
    
    void OnSpawned()
    {
        if (isServer)
        {
            if (transform.parent != null)
            {
                // Runs on the server and calls the client RPC directly, so clients reparent this
                // fire under the same-named child of FireManager.
                CmdSetFireSpawns(name, transform.parent.name);
            }

            CancelInvoke(nameof(SpreadFire));
            Invoke(nameof(SpreadFire), FireSpreadTimer);
        }
    }

    void RetryForLocalPlayer()
    {
        OnSpawned();
    }

    /// <summary>
    /// Each run ignites the closest free objects, one after another, until maxSpreadAmount fires
    /// have spread; then the next run is scheduled.
    /// </summary>
    void SpreadFire()
    {
        // reset it when the event gets triggered after a full run!
        if (currentSpreadAmount >= maxSpreadAmount) currentSpreadAmount = 0;

        // get close colliders
        Collider[] colliders = Physics.OverlapSphere(transform.position, fireSpreadRadius, flammableLayer);

        // get closest object without anything attached to it and not fire
        Transform closestObject = null;
        float closestDist = 10000;
        float thisDist = 0;

        for (int i = 0; i < colliders.Length; i++)
        {
            GameObject current = colliders[i].gameObject;

            // Only untagged objects with no children qualify, so a burning object, parent of its
            // fire, is never chosen twice.
            if (current.tag == "Untagged")
            {
                if (current.transform.childCount == 0)
                {
                    thisDist = Vector3.Distance(transform.position, current.transform.position);

                    if (thisDist < closestDist)
                    {
                        closestDist = thisDist;
                        closestObject = current.transform;
                    }
                }
            }
        }

        // instantiate fire
        if (closestObject != null)
        {
            // The fire becomes a child of its target, which excludes that target from later
            // spreading through the child check.
            GameObject clone = Instantiate(fire, closestObject.position, Quaternion.identity, closestObject);

            // spawn it on the network
            if (isServer)
            {
                NetworkServer.Spawn(clone);
            }

            // increment the value of the fire that has spread
            currentSpreadAmount += 1;
            
            // if the max amount of fires have spread
            if (currentSpreadAmount >= maxSpreadAmount)
            {
                // stop spreading the fire and wait for the same set amount of time before trying again when another fire has voer
                CancelInvoke(nameof(SpreadFire));
                Invoke(nameof(SpreadFire), FireSpreadTimer);

                // finish the method
                return;
            }

            // fewer than maxSpreadAmount fires have spread in this run: spread the next one now
            SpreadFire();
        }
    }

    private void CmdSetFireSpawns(string fireID, string pName)
    {
        RpcSetPlace(fireID, pName);
    }

    [ClientRpc]
    private void RpcSetPlace(string fireID, string pName)
    {
        // Looks up by the registered name "Fire <netId>", so this fails when the fire has not
        // registered on this client yet.
        FireConsequence fire = FireManager.GetFire(fireID);
        
        if (fire != null)
        {
            // Prevents repeated RPCs from moving an already placed fire.
            if (!fire.hasBeenPlaced)
            {
                fire.transform.SetParent(FireManager.instance.transform.Find(pName));
                fire.transform.position = fire.transform.parent.position;

                fire.hasBeenPlaced = true;
            }
        }
    }

    public void DestroyFire()
    {
        if (isServer)
        {
            OnExtinguished();
        }
    }

    /// <summary>
    /// Restarts the spread timer of every fire in range, then removes this fire on all clients by
    /// name.
    /// </summary>
    void OnExtinguished()
    {
        // find all fires nearby (radius)
        // remove the current count
        // reset those fires

        // reset it when the event gets triggered!
        currentSpreadAmount = 0;

        // get close colliders
        Collider[] colliders = Physics.OverlapSphere(transform.position, fireSpreadRadius, flammableLayer);

        // reset the spreading of nearby fires
        for (int i = 0; i < colliders.Length; i++)
        {
            GameObject current = colliders[i].gameObject;

            // The fires are found on the flammable layer, so their tag must be "Fire" and they
            // must carry FireConsequence.
            if (current.tag == "Fire")
            {
                current.GetComponent<FireConsequence>().ResetFire();
            }
        }

        if (isServer)
        {
            CmdRemoveFire(name);
        }
    }

    public void CmdRemoveFire(string fireID)
    {
        // global way of killing fires (fire manager)
        RpcRemoveFire(fireID);
    }

    [ClientRpc]
    public void RpcRemoveFire(string fireID)
    {
        FireManager.RemoveFire(fireID);
    }

    public void ResetFire()
    {
        CancelInvoke(nameof(SpreadFire));
        Invoke(nameof(SpreadFire), FireSpreadTimer);
    }
}
