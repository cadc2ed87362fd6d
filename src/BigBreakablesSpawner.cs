using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class BigBreakablesSpawner : NetworkBehaviour
{
    //Used to reference each gameobject list.
    List<GameObject> genericList = new List<GameObject>();

    [Header("Console")]
    public GameObject console;

    [Header("TV")]
    public GameObject TV;

    [Header("TV Stand")]
    public GameObject tvStand;

    [Header("Couch")]
    public GameObject couch;

    [Header("Coffee Table")]
    public GameObject coffeeTable;

    void Start()
    {
        GameStartManager.instance.onGameStarted.AddListener(OnGameStarted);
    }

    /// <summary>
    /// Spawning is server-only, and NetworkServer.Spawn sends the objects to clients. The amount
    /// equals the number of spawn points, so every point gets one prefab.
    /// </summary>
    private void OnGameStarted()
    {
        if (isServer)
        {
            SpawnGenericInteractable(console, GetNewList("ConsoleSpawnPoints").Count, "ConsoleSpawnPoints");
            SpawnGenericInteractable(TV, GetNewList("TVSpawnPoints").Count, "TVSpawnPoints");
            SpawnGenericInteractable(coffeeTable, GetNewList("CoffeeTableSpawnPoints").Count, "CoffeeTableSpawnPoints");
            SpawnGenericInteractable(couch, GetNewList("CouchSpawnPoints").Count, "CouchSpawnPoints");
            SpawnGenericInteractable(tvStand, GetNewList("TVStandSpawnPoints").Count, "TVStandSpawnPoints");
        }
    }

    /// <summary>
    /// Each pick removes its point, so with 3 points Random.Range runs over 0–2, then 0–1, then 0.
    /// The order is random, but every point is filled.
    /// </summary>
    private void SpawnGenericInteractable(GameObject prefab, int spawnAmount, string childName)
    {
        genericList = GetNewList(childName); //Refresh the list for every spawn.

        //Check if the list is null, return if true.
        if (genericList == null)
            return;
        //Check if the child count is equal to 0, return if true.
        if (genericList.Count == 0)
            return;

        //Spawns the objects based on the amount from spawn amount list.
        for (int i = 0; i < spawnAmount; i++)
        {
            //Gets a random value between index 0 and listCount.
            int random = Random.Range(0, genericList.Count);
            //Gets the index based on the random numer in the list.
            Transform spawnPoint = genericList[random].transform;

            //If spawnpoint refer to another child then disable them.
            if (spawnPoint.childCount > 0)
            {
                foreach (Transform child in spawnPoint)
                {
                    // Any object placed under a point is hidden so the spawned prefab takes its
                    // place.
                    child.gameObject.SetActive(false);
                }
            }

            //Spawns the obejct.
            NetworkServer.Spawn(Instantiate(prefab, spawnPoint.position, spawnPoint.rotation));

            //Remove the spawnpoint from the list.
            genericList.Remove(spawnPoint.gameObject);
            RemoveNullObjectsFromList(genericList);
        }
    }

    //Gets a new list filled with child gameobjects.
    private List<GameObject> GetNewList(string childName)
    {
        //Refresh the list for each spawn.
        List<GameObject> list = new List<GameObject>();

        //Check if the child component doesn't exist, Return if true.
        if (transform.Find(childName) == null)
            return list;

        //Add child gameobjects to the list.
        foreach (Transform child in transform.Find(childName))
        {
            list.Add(child.gameObject);

            //Disable child object under spawnpoints.
            if (child.transform.childCount > 0)
            {
                child.transform.GetChild(0).gameObject.SetActive(false);
            }
        }

        //Return the list.
        return list;
    }

    private void RemoveNullObjectsFromList(List<GameObject> objectList)
    {
        List<GameObject> reservedList = new List<GameObject>();

        foreach (GameObject obj in objectList)
        {
            reservedList.Add(obj);
        }

        objectList = reservedList;
    }
}
