using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class FireManager : NetworkBehaviour
{
    public static FireManager instance;

    /// <summary>
    /// Global registry of burning fires keyed by their object name, used to count fires and trigger
    /// level events.
    /// </summary>
    public static event System.Action<string> FireEvent;

    // the amount of fires to spawn
    public static int fireAmountThreshhold = 100;

    // check if the fire is already in the scene [dont spawn it in again, set its position and parent]
    public static Dictionary<string, FireConsequence> fireList = new Dictionary<string, FireConsequence>();

    public static bool hasFireStarted = false;
    public static int currentAmountOfFires = 0;


    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            return;
        }

        // Only the first instance survives; later copies destroy their whole GameObject.
        Destroy(gameObject);
    }

    private void Start()
    {
        // reset fires in case of restart
        ResetFireManager();

        // reset when the game is replayed
        GameEndManager.instance.onGameReplay.AddListener(ResetFireManager);
    }

    public void ResetFireManager()
    {
        foreach (KeyValuePair<string, FireConsequence> keyValue in fireList)
        {
            if (keyValue.Value != null)
            {
                NetworkServer.Destroy(keyValue.Value.gameObject);
            }
        }

        currentAmountOfFires = 0;

        fireList.Clear();
    }

    public static void RegisterFire(string netID, FireConsequence fire)
    {
        // if its the first fire, then set this bool to true
        if (currentAmountOfFires == 0)
        {
            hasFireStarted = true;
        }

        // increment the fire counter
        currentAmountOfFires += 1;

        string fireID = "Fire " + netID;
        // Dictionary.Add throws on a duplicate netId, so the same fire must never register twice.
        fireList.Add(fireID, fire);
        fire.transform.name = fireID;

        // check for the fire threshold
        if (currentAmountOfFires >= fireAmountThreshhold)
        {
            HalloweenLevel4Controller.instance.OnHouseBurnedDown();
        }
    }

    public static FireConsequence GetFire(string fireID)
    {
        if (fireList.ContainsKey(fireID))
        {
            return fireList[fireID];
        }

        Debug.LogError("Object is null");
        return null;
    }

    public static void RemoveFire(string fireID)
    {
        // confirm that it exists
        if (fireList.ContainsKey(fireID))
        {
            // decrement amount
            currentAmountOfFires--;

            // remove its listing
            if (fireList[fireID] != null)
            {
                Destroy(fireList[fireID].gameObject);
            }
            
            fireList.Remove(fireID);
        }

        // if the game has started AND there's no fires left AND this is triggered on the host
        if (hasFireStarted && currentAmountOfFires <= 0 && HalloweenLevel4Controller.instance.isServer)
        {
            // reset the fire ui!
            HalloweenLevel4Controller.instance.CmdResetGrannyFireUI();
        }
    }
}
