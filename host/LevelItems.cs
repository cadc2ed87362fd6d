/*
 * Builds the networked spawner objects a level uses to place its items, each holding spawn-point
 * transforms and prefab references. Every Build step follows the same pattern. Spawner makes a
 * scene object with a NetworkIdentity. The point holders go under it, through Points or by hand.
 * Then the spawner component is added and its fields are filled in the Make.Add callback. Build
 * runs the four common steps in a fixed order and adds the doll spawner only when the level is 4.
 */
using Mirror;
using UnityEngine;

/// <summary>
/// The items of a level: InteractablesSpawnManager with its "...SpawnLocations" holders and loot
/// tables, the kitchen doors (NewKitchenSpawner), windows and doors (BreakableEnvironmentSpawner),
/// the living-room furniture (BigBreakablesSpawner) and, in level 4, the haunted dolls
/// (HalloweenSpawner). Each spawn point has a placeholder child, as in the editor.
/// </summary>
public static class LevelItems
{
    /// <summary>
    /// Levels other than 4 get four spawner objects; level 4 gets a fifth, the HalloweenSpawner.
    /// </summary>
    public static void Build(int level, TaskManager tasks)
    {
        BuildInteractables();
        BuildKitchen();
        BuildBreakables();
        BuildFurniture();
        if (level == 4)
        {
            BuildDolls();
        }
    }

    /// <summary>
    /// Each spawner gets a NetworkIdentity so that Mirror can identify it as a networked object.
    /// </summary>
    static GameObject Spawner(string name)
    {
        GameObject go = Make.Object(name);
        Make.Add<NetworkIdentity>(go);
        return go;
    }

    /// <summary>
    /// Creates the holder named name under parent, then one SpawnPoint child per position in
    /// argument order, each with a Placeholder child carrying a MeshRenderer, and returns the
    /// holder. With no positions the holder is left empty.
    /// </summary>
    static Transform Points(Transform parent, string name, params Vector3[] points)
    {
        Transform holder = Make.Object(name, parent).transform;
        foreach (Vector3 p in points)
        {
            Make.Add<MeshRenderer>(Make.Object("Placeholder", Make.Object("SpawnPoint", holder, p).transform));
        }
        return holder;
    }

    static void BuildInteractables()
    {
        GameObject go = Spawner("InteractablesSpawnManager");
        Transform t = go.transform;
        // There are four rock points for a rockSpawnAmount of 3, and three key points for a
        // keySpawnAmount of 2, so these holders have more points than the amounts set below.
        Points(t, "RocksSpawnLocations", new Vector3(-3, 1, -7), new Vector3(3, 1, -7), new Vector3(6, 1, -12), new Vector3(-6, 1, -7));
        // A y of 0.05 puts the keys just above the floor, whose top face is at y 0.
        Points(t, "KeySpawnLocations", new Vector3(-4, 0.05f, -12), new Vector3(4, 0.05f, -12), new Vector3(-8, 0.05f, -16));
        Points(t, "BeerBottlesSpawnLocations", new Vector3(-2, 1, 0), new Vector3(2, 1, 0));
        Points(t, "GlassCupSpawnLocations", new Vector3(12, 1, -2));
        Points(t, "VaseSpawnLocations", new Vector3(-12, 1, -8));
        Points(t, "PlateSpawnLocations", new Vector3(13, 1, 2));
        Points(t, "ChestSpawnLocations", new Vector3(12, 0, -12));
        Points(t, "BigChestSpawnLocations", new Vector3(16, 0, -8));
        Points(t, "DoubleCupboardsSpawnLocations", new Vector3(17, 0, 2));
        Points(t, "TallCabnietSpawnPoints", new Vector3(17, 0, 10));
        Points(t, "CupboardSpawnLocations", new Vector3(12, 0, 14));
        Points(t, "PainKillersSpawnLocations", new Vector3(-10, 0.15f, 12));
        Points(t, "FireExtinguisherSpawnLocations", new Vector3(6, 1, -6));
        Points(t, "SteelToeBootsSpawnLocations", new Vector3(-4, 0.15f, 10));
        Points(t, "TikiSpawnLocations", new Vector3(-17, 1, -16));
        Points(t, "VentSpawnLocations", new Vector3(-17, 0.05f, -12));
        // The holders are made before the component is added, so they are already children of go
        // when the component and its field values are set.
        Make.Add<InteractablesSpawnManager>(go, s =>
        {
            s.tikiAmount = 1;
            s.tikiPrefab = ItemPrefabs.TikiTorch;
            s.rockSpawnAmount = 3;
            s.rockPrefab = ItemPrefabs.Rock;
            s.keySpawnAmount = 2;
            s.keyPrefab = ItemPrefabs.ToddlerKey;
            s.beerBottleSpawnAmount = 2;
            s.glassCupSpawnAmount = 1;
            s.vaseSpawnAmount = 1;
            s.plateSpawnAmount = 1;
            s.beerBottlePrefab = ItemPrefabs.BeerBottle;
            s.glassCupPrefab = ItemPrefabs.GlassCup;
            s.vasePrefab = ItemPrefabs.Vase;
            s.platePrefab = ItemPrefabs.Plate;
            s.chestPrefab = ItemPrefabs.Chest;
            // Loot tables are plain prefab arrays; ThrowingKnife appears in both the chest and the
            // big chest tables.
            s.chestObjects = new[] { ItemPrefabs.Pan, ItemPrefabs.Rock, ItemPrefabs.ThrowingKnife, ItemPrefabs.Molotov };
            s.bigChestPrefab = ItemPrefabs.BigChest;
            s.bigChestobjects = new[] { ItemPrefabs.Taser, ItemPrefabs.HomemadeBomb, ItemPrefabs.ThrowingKnife };
            s.doubleDoorPrefab = ItemPrefabs.DoubleCupboard;
            s.kitchenItems = new[] { ItemPrefabs.Pan, ItemPrefabs.Plate, ItemPrefabs.GlassCup };
            s.tallCabsPrefab = ItemPrefabs.TallCabinet;
            s.tallCabsItems = new[] { ItemPrefabs.PainKillers, ItemPrefabs.Mace, ItemPrefabs.Taser };
            s.cupboardsPrefab = ItemPrefabs.SmallCupboard;
            s.painKillersAmount = 1;
            s.painKillers = ItemPrefabs.PainKillers;
            s.fireExtinguisherAmount = 1;
            s.fireExtinguisher = ItemPrefabs.FireExtinguisher;
            s.bootsAmount = 1;
            s.boots = ItemPrefabs.SteelToeBoots;
            s.vent = ItemPrefabs.SmallVent;
        });
    }

    static void BuildKitchen()
    {
        Transform t = Spawner("NewKitchenSpawner").transform;
        // A turn of -90 degrees about y points the forward axis from +z to -x, facing away from
        // the east wall at x 20.
        Quaternion west = Quaternion.Euler(0, -90, 0);
        // Point captures t and west, so every kitchen door point is a child of the spawner and
        // turned the same way.
        GameObject Point(string name, float x, float y, float z)
        {
            GameObject p = Make.Object(name, t, new Vector3(x, y, z));
            p.transform.rotation = west;
            return p;
        }
        Make.Add<NewKitchenSpawner>(t.gameObject, k =>
        {
            k.ovenTopDoor = ItemPrefabs.OvenTopDoor;
            k.ovenBottomDoor = ItemPrefabs.OvenBottomDoor;
            k.fridgeTopDoor = ItemPrefabs.FridgeTopDoor;
            k.fridgeBottomDoor = ItemPrefabs.FridgeBottomDoor;
            // The oven doors share x 19 and z -2 and differ only in height (0.55 top, 0.1 bottom);
            // the fridge doors sit at z -4 with heights 1.15 and 0.
            k.ovenTopDoorSP = Point("OvenTopDoorSP", 19, 0.55f, -2);
            k.ovenBottomDoorSP = Point("OvenBottomDoorSP", 19, 0.1f, -2);
            k.fridgeTopDoorSP = Point("FridgeTopDoorSP", 19, 1.15f, -4);
            k.fridgeBottomDoorSP = Point("FridgeBottomDoorSP", 19, 0, -4);
        });
    }

    /// <summary>
    /// The window and door points are made by hand rather than through Points, so they carry no
    /// Placeholder child.
    /// </summary>
    static void BuildBreakables()
    {
        Transform t = Spawner("BreakableEnvironmentSpawner").transform;
        Transform windows = Make.Object("WindowSpawnPoints", t).transform;
        foreach (float z in new[] { -6f, 6f })
        {
            // The west wall spans x -20.5 to -19.5, so x -19.4 places each window 0.1 inside its
            // inner face. The 90-degree turn points it along +x, into the room; there is one
            // window at z -6 and one at z 6.
            Make.Object("WindowSpawnPoint", windows, new Vector3(-19.4f, 1.5f, z)).transform.rotation = Quaternion.Euler(0, 90, 0);
        }
        Transform doors = Make.Object("DoorSpawnPoints", t).transform;
        Make.Object("DoorSpawnPoint", doors, new Vector3(10, 0, -6));
        Make.Add<BreakableEnvironmentSpawner>(t.gameObject, b =>
        {
            // The spawner is given the two holder transforms themselves rather than a list of
            // points.
            b.windowSpawnPoints = windows;
            b.doorSpawnPoints = doors;
            b.windowPrefab = ItemPrefabs.BreakableWindow;
            b.doorPrefab = ItemPrefabs.BreakableDoor;
        });
    }

    static void BuildFurniture()
    {
        GameObject go = Spawner("BigBreakablesSpawner");
        // The living-room set lines up along the west side: the couch at x -17, the coffee table
        // 2.5 further east, then the stand, TV and console at z 3.
        Points(go.transform, "CouchSpawnPoints", new Vector3(-17, 0, 0.5f));
        Points(go.transform, "CoffeeTableSpawnPoints", new Vector3(-14.5f, 0, 0.5f));
        Points(go.transform, "TVStandSpawnPoints", new Vector3(-14, 0, 3));
        // The TV point shares the stand's x and z and sits 0.5 higher.
        Points(go.transform, "TVSpawnPoints", new Vector3(-14, 0.5f, 3));
        Points(go.transform, "ConsoleSpawnPoints", new Vector3(-12, 0, 3));
        Make.Add<BigBreakablesSpawner>(go, b =>
        {
            b.console = ItemPrefabs.Console;
            b.TV = ItemPrefabs.TV;
            b.tvStand = ItemPrefabs.TVStand;
            b.couch = ItemPrefabs.Couch;
            b.coffeeTable = ItemPrefabs.CoffeeTable;
        });
    }

    static void BuildDolls()
    {
        GameObject go = Spawner("HalloweenSpawner");
        Points(go.transform, "HauntedDollsSpawnLocations", new Vector3(-8, 0.4f, -10), new Vector3(8, 0.4f, 0));
        // The array lists the same doll prefab twice, matching the two locations in count.
        Make.Add<HalloweenSpawner>(go, h => h.hauntedDolls = new[] { ItemPrefabs.HauntedDoll, ItemPrefabs.HauntedDoll });
    }
}
