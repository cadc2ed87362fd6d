/*
 * Spawns the level's interactable props and chest loot on the server once the game starts. Each
 * kind of prop has a named child group under this object, and that group's children are the
 * possible spawn locations. OnGameStarted runs SpawnGenericInteractable once per group. Each call
 * rebuilds the location list with GetNewList, then places the prefab at randomly chosen locations
 * without reusing one. The public SpawnChestItem, SpawnKitchenItem and SpawnTallCabnietItems
 * methods are called from elsewhere to drop a random item at a given position, and each
 * network-spawns it.
 */
using System.Collections.Generic;

using UnityEngine;
using UCTD;
using Mirror;

/// <summary>
/// Because this is a NetworkBehaviour, isServer is available, and OnGameStarted uses it so that
/// only the server spawns objects.
/// </summary>
public class InteractablesSpawnManager : NetworkBehaviour
{
    [Header("Tiki torches")]
    public int tikiAmount;
    public GameObject tikiPrefab;

    [Header("Rocks")]
    public int rockSpawnAmount;
    public GameObject rockPrefab;

    [Header("Keys")]
    public int keySpawnAmount;
    public GameObject keyPrefab;

    [Header("Small Breakables")] 
    public int beerBottleSpawnAmount;
    public int glassCupSpawnAmount;
    public int vaseSpawnAmount;
    public int plateSpawnAmount;
    public GameObject beerBottlePrefab;
    public GameObject glassCupPrefab;
    public GameObject vasePrefab;
    public GameObject platePrefab;
    
    [Header("Chests and items")]
    public GameObject chestPrefab;
    /// <summary>
    /// Pool that SpawnChestItem draws from when isBigChest is false; it must be non-empty when that
    /// call happens.
    /// </summary>
    public GameObject[] chestObjects;
    
    [Header("Big chest for good items")]
    public GameObject bigChestPrefab;
    /// <summary>
    /// Pool that SpawnChestItem draws from when isBigChest is true; it must be non-empty when that
    /// call happens.
    /// </summary>
    public GameObject[] bigChestobjects;

    [Header("Kitchen Spawns")]
    public GameObject doubleDoorPrefab;
    public GameObject[] kitchenItems;

    [Header("Tall Cabniet Spawns")] 
    public GameObject tallCabsPrefab;
    public GameObject[] tallCabsItems;

    [Header("Small Cupboards")] public GameObject cupboardsPrefab;
    
    [Header("Buff Items")]
    public int painKillersAmount;
    public GameObject painKillers;
    
    [Header("Fire Extinguishers")]
    public int fireExtinguisherAmount;
    public GameObject fireExtinguisher;
    
    [Header("Steel toe boots")]
    public int bootsAmount;
    public GameObject boots;

    [Header("Vents")] 
    public GameObject vent;
    /// <summary>
    /// Shared scratch list of remaining locations; each SpawnGenericInteractable call overwrites
    /// it, so it only holds the group currently being spawned.
    /// </summary>
    List<GameObject> genericList = new List<GameObject>();
    void Start()
    {
        // GameStartManager.instance must already exist when Start runs, or subscribing here
        // throws.
        GameStartManager.instance.onGameStarted.AddListener(OnGameStarted);
    }
    
    /// <summary>
    /// Spawn all the interactables in the game.
    /// </summary>
    void OnGameStarted()
    {
        // Clients skip all spawning; they receive the objects through NetworkServer.Spawn instead.
        if(isServer)
        {
            //Instantiate items at specified transforms
            SpawnGenericInteractable(rockPrefab, rockSpawnAmount, "RocksSpawnLocations");
            SpawnGenericInteractable(keyPrefab, keySpawnAmount, "KeySpawnLocations");
            SpawnGenericInteractable(beerBottlePrefab, beerBottleSpawnAmount, "BeerBottlesSpawnLocations");
            SpawnGenericInteractable(glassCupPrefab, glassCupSpawnAmount, "GlassCupSpawnLocations");
            SpawnGenericInteractable(vasePrefab, vaseSpawnAmount, "VaseSpawnLocations");
            SpawnGenericInteractable(platePrefab, plateSpawnAmount, "PlateSpawnLocations");
            // Passing the group's own location count as the amount fills every location, so each
            // chest location gets exactly one chest; the same pattern is used for cupboards,
            // cabinets and vents.
            SpawnGenericInteractable(chestPrefab, GetNewList("ChestSpawnLocations").Count, "ChestSpawnLocations");
            SpawnGenericInteractable(bigChestPrefab, GetNewList("BigChestSpawnLocations").Count, "BigChestSpawnLocations");
            SpawnGenericInteractable(doubleDoorPrefab, GetNewList("DoubleCupboardsSpawnLocations").Count, "DoubleCupboardsSpawnLocations");
            SpawnGenericInteractable(tallCabsPrefab, GetNewList("TallCabnietSpawnPoints").Count, "TallCabnietSpawnPoints");
            SpawnGenericInteractable(cupboardsPrefab, GetNewList("CupboardSpawnLocations").Count, "CupboardSpawnLocations");
            SpawnGenericInteractable(painKillers, painKillersAmount, "PainKillersSpawnLocations");
            SpawnGenericInteractable(fireExtinguisher, fireExtinguisherAmount, "FireExtinguisherSpawnLocations");
            SpawnGenericInteractable(boots, bootsAmount, "SteelToeBootsSpawnLocations");
            SpawnGenericInteractable(tikiPrefab, tikiAmount, "TikiSpawnLocations");
            SpawnGenericInteractable(vent, GetNewList("VentSpawnLocations").Count, "VentSpawnLocations");
        }
    }

    /// <summary>
    /// generic method to Instantiate a certain type of interactables.
    /// </summary>
    void SpawnGenericInteractable(GameObject prefab, int spawnAmount, string childName)
    {
        // A prefab left unassigned in the Inspector silently skips its whole group.
        if (prefab == null)
        {
            return;
        }

        // GetNewList also hides the first child of every location in the group, including
        // locations that never receive a spawn.
        genericList = GetNewList(childName);
        
        if (genericList == null) return;
        
        // A missing group yields an empty list, so a group that is not a child of this object also
        // spawns nothing.
        if(genericList.Count <= 0) return;
        
        //Spawns the prefab at a random location and removes the location from the unused list
        for (int i = 0; i < spawnAmount && genericList.Count > 0; i++)
        {
            // The int overload of Random.Range excludes the upper bound, so the index is always
            // valid for the current list, for example 0 to 3 when four locations remain.
            int targetPosition = Random.Range(0 ,genericList.Count);
            Transform target = genericList[targetPosition].transform;

            // All of the chosen location's children are hidden, not only the first one that
            // GetNewList already disabled.
            if (target.childCount > 0)
            {
                foreach (Transform child in target)
                {
                    child.gameObject.SetActive(false);
                }
            }

            // NetworkServer.Spawn sends the new instance to connected clients; the prefab needs a
            // NetworkIdentity and must be registered with Mirror.
            NetworkServer.Spawn(Instantiate(prefab, target.position, target.rotation));
            // Removing the used location means no two objects share a spot. The loop therefore
            // stops at the smaller of spawnAmount and the number of locations; with 8 rocks
            // requested and 5 locations, 5 rocks are placed.
            genericList.Remove(target.gameObject);
            RemoveNullObjectsFromList(genericList);
        }
    }

    /// <summary>
    /// Returns a new list of all locations. Disables the first child of each location.
    /// </summary>
    List<GameObject> GetNewList(string childName)
    {
        List<GameObject> newList = new List<GameObject>();
        
        // transform.Find only searches direct children by name, so a group must sit right under
        // this object.
        if (transform.Find(childName) == null) return newList;
        
        foreach (Transform child in transform.Find(childName))
        {
            newList.Add(child.gameObject);

            // The first child of each location is hidden whether or not anything later spawns
            // there.
            if (child.transform.childCount > 0)
            {
                child.transform.GetChild(0).gameObject.SetActive(false);
            }
        }
        return newList;
    }
    
    /// <summary>
    /// Copies the list into a new local list; the caller's list is left unchanged.
    /// </summary>
    void RemoveNullObjectsFromList(List<GameObject> objectList)
    {
        List<GameObject> removeBlankObjects = new List<GameObject>();
        foreach (GameObject blankObjects in objectList)
        {
            removeBlankObjects.Add(blankObjects);
        }
        objectList = removeBlankObjects;
    }

    /// <summary>
    /// Spawns the chest item based on the bool base.
    /// </summary>
    public void SpawnChestItem(bool isBigChest, Vector3 pos)
    {
        // The flag only picks which pool is used; the item is placed at pos with no rotation.
        GameObject[] targetArray = isBigChest ? bigChestobjects : chestObjects;
        
        //Gets a random game object within the targetArray
        int targetObject = Random.Range(0, targetArray.Length);
        // An empty target array makes Random.Range return 0, and indexing then throws.
        NetworkServer.Spawn(Instantiate(targetArray[targetObject], pos, Quaternion.identity));
    }

    public void SpawnKitchenItem(Transform sp)
    {
        // The item takes both the position and the rotation of sp; kitchenItems must be non-empty.
        int target = Random.Range(0, kitchenItems.Length);
        NetworkServer.Spawn(Instantiate(kitchenItems[target], sp.position, sp.rotation));
    }

    public void SpawnTallCabnietItems(Transform maceTR, Transform taserTR, Transform healthTR)
    {
        int target = Random.Range(0, tallCabsItems.Length);

        GameObject targetedItem = tallCabsItems[target];

        Transform targetTransform = null;
        
        // The anchor is chosen by exact GameObject name, so each entry in tallCabsItems must be
        // named PainKillers, Mace or Taser for targetTransform to be set.
        if (targetedItem.name == "PainKillers")
            targetTransform = healthTR;
        else if (targetedItem.name == "Mace")
            targetTransform = maceTR;
        else if (targetedItem.name == "Taser")
            targetTransform = taserTR;

        // Only the one randomly chosen item is spawned, at the anchor that matches its name.
        NetworkServer.Spawn(Instantiate(targetedItem, targetTransform.position, targetTransform.rotation));
        
    }
}
