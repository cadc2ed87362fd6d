/*
 * Builds every item prefab into a static field for level and spawner code to instantiate. Build is
 * the only entry point, and its order matters. It first fills the three impact-clip arrays that
 * every Holdable shares, and it builds the doll last because the doll reads Pan, ThrowingKnife,
 * Molotov and other fields set earlier. Holdable lays down the common base; Breakable, Shootable
 * and Big add to it, while Openable, TaskPrefab and Environment start other families. Marker and
 * Effect make inactive children that the item scripts are handed as references.
 */
using System.Collections.Generic;
using Mirror;
using RayFire;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The item prefabs that the level's spawners, tasks and dolls instantiate: holdable and shootable
/// items, buffs, openables, the toddler key, breakables, task objects, level 5's alarm objects and the
/// haunted doll. Each root carries a NetworkIdentity and the components, children and inspector
/// values its scripts read; art is a blank box.
/// </summary>
public static class ItemPrefabs
{
    public static GameObject Pan, Rock, TikiTorch;
    public static GameObject BeerBottle, GlassCup, Vase, Plate;
    public static GameObject ThrowingKnife, HomemadeBomb, Molotov;
    public static GameObject Taser, Mace, FireExtinguisher;
    public static GameObject Console, TV, TVStand, Couch, CoffeeTable;
    public static GameObject SteelToeBoots, PainKillers;
    public static GameObject Chest, BigChest, DoubleCupboard, TallCabinet, SmallCupboard, SmallVent;
    public static GameObject OvenTopDoor, OvenBottomDoor, FridgeTopDoor, FridgeBottomDoor;
    public static GameObject ToddlerKey;
    public static GameObject BreakableWindow, BreakableDoor;
    public static GameObject TimedToddlerTask, TimedGrannyTask, OneTimeToddlerTask, OneTimeGrannyTask, ScriptedToddlerTask, ScriptedGrannyTask;
    public static GameObject Candle, Lantern, CookingTray, Cookie, Level3Gate, InsanityMedication, DementiaBottle;
    public static GameObject RedCar, GreyCar, StoreWindow;
    public static GameObject HauntedDoll;

    /// <summary>
    /// Shared by reference: every ItemAudioController gets these same arrays. They are set at the
    /// top of Build before any Holdable runs, and they are null until then.
    /// </summary>
    static AudioClip[] headClips, fleshClips, defaultClips;

    public static void Build()
    {
        headClips = new[] { Make.Clip("HeadImpact", 0.4f) };
        fleshClips = new[] { Make.Clip("FleshImpact", 0.4f) };
        defaultClips = new[] { Make.Clip("ObjectImpact", 0.3f), Make.Clip("ObjectImpact2", 0.3f) };
        // Later groups read fields set by earlier ones (the doll's tier lists use Pan, Rock, Taser
        // and others), so BuildDoll has to stay after BuildHoldables.
        BuildHoldables();
        BuildBigThrowables();
        BuildBuffs();
        BuildOpenables();
        BuildBreakables();
        BuildTasks();
        BuildLevel5();
        BuildDoll();
    }

    static void BuildHoldables()
    {
        // Each line passes the weapon name, task type, energy cost and maximum damage to Holdable;
        // for example, the pan costs 0.25 and deals up to 25.
        Pan = Holdable<ThrowableObject>("Pan", new Vector3(0.3f, 0.08f, 0.5f), "Pan", TaskType.Generic, 0.25f, 25f).gameObject;
        Rock = Holdable<ThrowableObject>("Rock", new Vector3(0.2f, 0.2f, 0.2f), "Rock", TaskType.Generic, 0.2f, 20f).gameObject;
        TikiTorch = Holdable<ThrowableObject>("TikiTorch", new Vector3(0.1f, 1.2f, 0.1f), "TikiTorch", TaskType.Generic, 0.3f, 15f).gameObject;
        // The tiki torch's Flame is a ParticleSystem child 0.7 above the root, past half of its
        // 1.2 height.
        Make.Add<ParticleSystem>(Make.Object("Flame", TikiTorch.transform, new Vector3(0, 0.7f, 0)));

        // Breakable gives these the Generic task type and adds a RayfireRigid on top of the
        // Holdable base.
        BeerBottle = Breakable<BreakableThrowable>("BeerBottle", new Vector3(0.08f, 0.25f, 0.08f), "BeerBottle", 0.15f, 15f).gameObject;
        GlassCup = Breakable<BreakableThrowable>("GlassCup", new Vector3(0.1f, 0.12f, 0.1f), "GlassCup", 0.1f, 10f).gameObject;
        Vase = Breakable<BreakableThrowable>("Vase", new Vector3(0.2f, 0.4f, 0.2f), "Vase", 0.2f, 20f).gameObject;
        Plate = Breakable<BreakableThrowable>("Plate", new Vector3(0.25f, 0.03f, 0.25f), "Plate", 0.1f, 10f).gameObject;

        // Holdable returns the typed component, so the knife's extra field can be set before its
        // root is stored.
        PointyThrowables knife = Holdable<PointyThrowables>("ThrowingKnife", new Vector3(0.04f, 0.02f, 0.3f), "ThrowingKnife", TaskType.Toddler, 0.3f, 35f);
        knife.stickOutAmount = 0.1f;
        ThrowingKnife = knife.gameObject;

        Explosive bomb = Holdable<Explosive>("HomemadeBomb", new Vector3(0.2f, 0.2f, 0.2f), "Explosive", TaskType.Generic, 0.4f, 10f);
        bomb.explosionDamage = 30f;
        bomb.radius = 5f;
        bomb.explosionForce = 20f;
        bomb.explosionLayerMask = Layers.Mask(Layers.Player, Layers.Ragdoll);
        // Explosion effects are inactive children made by Effect; the bomb's effect carries a
        // clip, while the molotov's Fire child below gets none.
        bomb.particleEffectHolder = Effect("Explosion", bomb.transform, Make.Clip("Explosion", 2f));
        HomemadeBomb = bomb.gameObject;

        global::Molotov molotov = Breakable<global::Molotov>("Molotov", new Vector3(0.08f, 0.3f, 0.08f), "Molotov", 0.3f, 5f);
        molotov.tickAmount = 5;
        molotov.tickDelay = 1f;
        molotov.radius = 4f;
        molotov.explosionLayerMask = Layers.Mask(Layers.Player, Layers.Ragdoll);
        molotov.particleGO = Effect("Fire", molotov.transform, null);
        Molotov = molotov.gameObject;

        // Shootable builds the shared body, and the flags isTaser and isMace tell the two apart on
        // the same ShootableItem type. Both get 3 ammo, and the mace also gets a spray range of 4.
        ShootableItem taser = Shootable<ShootableItem>("Taser", "Taser", "TaserBolt", Make.Clip("TaserZap", 1f));
        taser.isTaser = true;
        taser.ammo = 3;
        Taser = taser.gameObject;

        ShootableItem mace = Shootable<ShootableItem>("Mace", "Mace", "MaceSpray", Make.Clip("MaceSpray", 0.5f));
        mace.isMace = true;
        mace.ammo = 3;
        mace.sprayRange = 4f;
        Mace = mace.gameObject;

        global::FireExtinguisher extinguisher = Holdable<global::FireExtinguisher>("FireExtinguisher", new Vector3(0.2f, 0.5f, 0.2f), "FireExtinguisher", TaskType.Generic, 0.35f, 20f);
        GameObject spray = Make.Object("Spray", extinguisher.transform, new Vector3(0, 0.2f, 0.2f));
        // One ParticleSystem on the Spray child (0.2 up, 0.2 forward) goes to the collision script
        // and to both s and _particleSystem. fireTR points at the same child, so all of them refer
        // to one emitter.
        ParticleSystem s = Make.Add<ParticleSystem>(spray);
        Make.Add<FireExtinguisherCollision>(spray, c => c.particleLauncher = s);
        extinguisher.s = s;
        extinguisher._particleSystem = s;
        extinguisher.fireTR = spray.transform;
        extinguisher.emitAmount = 5;
        extinguisher.clip = Make.Clip("ExtinguisherSpray", 0.5f);
        extinguisher.shootingLayer = Layers.Mask(Layers.Default, Layers.Ground, Layers.Player, Layers.Ragdoll);
        FireExtinguisher = extinguisher.gameObject;
    }

    static void BuildBigThrowables()
    {
        // Big uses the name as the weapon name as well. The third argument names a small box
        // placed under ItemsToDrop; the console and TV get none.
        Console = Big("Console", new Vector3(0.4f, 0.1f, 0.3f), null);
        TV = Big("TV", new Vector3(1.2f, 0.7f, 0.15f), null);
        TVStand = Big("TVStand", new Vector3(1.4f, 0.5f, 0.45f), "Remote");
        Couch = Big("Couch", new Vector3(2f, 0.8f, 0.9f), "Cushion");
        CoffeeTable = Big("CoffeeTable", new Vector3(1.1f, 0.45f, 0.6f), "Magazine");
    }

    static void BuildBuffs()
    {
        // PainKillers is stored under the buff name Health; Buff gives both buffs the Granny task
        // type.
        SteelToeBoots = Buff("SteelToeBoots", "SteelToeBoots", new Vector3(0.4f, 0.25f, 0.35f));
        PainKillers = Buff("PainKillers", "Health", new Vector3(0.08f, 0.15f, 0.08f));
    }

    static void BuildOpenables()
    {
        // The last argument is the number of lock children: the chest gets 1, the big chest 2, and
        // the cupboards and vent 0.
        global::Chest chest = Openable<global::Chest>("Chest", new Vector3(1f, 0.6f, 0.6f), 1);
        // The ItemSpawnPoint sits 0.9 up, 0.3 above the chest's 0.6 height.
        chest.spawnTR = Make.Object("ItemSpawnPoint", chest.transform, new Vector3(0, 0.9f, 0)).transform;
        Chest = chest.gameObject;

        global::Chest bigChest = Openable<global::Chest>("BigChest", new Vector3(1.4f, 0.8f, 0.8f), 2);
        bigChest.isBigChest = true;
        bigChest.spawnTR = Make.Object("ItemSpawnPoint", bigChest.transform, new Vector3(0, 1.1f, 0)).transform;
        BigChest = bigChest.gameObject;

        global::Chest cupboard = Openable<global::Chest>("DoubleCupboard", new Vector3(1.2f, 0.9f, 0.6f), 0);
        cupboard.isCabniet = true;
        cupboard.spawnTR = Make.Object("ItemSpawnPoint", cupboard.transform, new Vector3(0, 0.3f, 0.7f)).transform;
        DoubleCupboard = cupboard.gameObject;

        global::Chest tall = Openable<global::Chest>("TallCabinet", new Vector3(1f, 2f, 0.6f), 0);
        tall.isTallCabniet = true;
        // The two 0.5-wide doors at x -0.25 and 0.25 together span the cabinet's 1-wide front.
        // They sit at z 0.32, just past its 0.3 half depth, on the Openable layer.
        Make.Box("ClosetDoor", tall.transform, new Vector3(-0.25f, 1f, 0.32f), new Vector3(0.5f, 2f, 0.04f), Layers.Openable);
        Make.Box("ClosetDoor.001", tall.transform, new Vector3(0.25f, 1f, 0.32f), new Vector3(0.5f, 2f, 0.04f), Layers.Openable);
        // The mace, taser and painkiller positions sit side by side, 0.3 apart along x, at z 0.8
        // in front of the cabinet.
        tall.macePos = Make.Object("MacePos", tall.transform, new Vector3(-0.3f, 0.4f, 0.8f)).transform;
        tall.taserPos = Make.Object("TaserPos", tall.transform, new Vector3(0, 0.4f, 0.8f)).transform;
        tall.painKillersPos = Make.Object("PainKillersPos", tall.transform, new Vector3(0.3f, 0.4f, 0.8f)).transform;
        // UpdateGraph flags differ by prefab: the tall cabinet keeps the defaults, the small
        // cupboard and kitchen doors set isCupboard, and big throwables set isBigThrowable.
        Make.Add<UpdateGraph>(tall.gameObject);
        TallCabinet = tall.gameObject;

        global::SmallCupboard small = Openable<global::SmallCupboard>("SmallCupboard", new Vector3(0.6f, 0.6f, 0.5f), 1);
        small.isCupboard = true;
        small.spawnTR = Make.Object("ItemSpawnPoint", small.transform, new Vector3(0, 0.3f, 0.6f)).transform;
        Make.Add<UpdateGraph>(small.gameObject, u => u.isCupboard = true);
        SmallCupboard = small.gameObject;

        global::SmallVent vent = Openable<global::SmallVent>("SmallVent", new Vector3(0.6f, 0.6f, 0.05f), 0);
        vent.isVent = true;
        SmallVent = vent.gameObject;

        OvenTopDoor = KitchenDoor("OvenTopDoor", new Vector3(0.6f, 0.3f, 0.04f));
        OvenBottomDoor = KitchenDoor("OvenBottomDoor", new Vector3(0.6f, 0.4f, 0.04f));
        FridgeTopDoor = KitchenDoor("FridgeTopDoor", new Vector3(0.7f, 0.6f, 0.04f));
        FridgeBottomDoor = KitchenDoor("FridgeBottomDoor", new Vector3(0.7f, 1.1f, 0.04f));

        // The key skips Holdable, so it has no Rigidbody and no item audio. It has the tag Key and
        // its own ToddlerKey component, set as one-time and of Toddler type.
        GameObject key = Make.Box("ToddlerKey", null, Vector3.zero, new Vector3(0.15f, 0.05f, 0.05f), Layers.Interactable);
        key.tag = "Key";
        Make.Add<NetworkIdentity>(key);
        AudioClip pickUp = Make.Clip("PickUpKey", 0.5f);
        Make.Add<global::ToddlerKey>(key, k =>
        {
            k.TaskType = TaskType.Toddler;
            k.OneTimeUse = true;
            k.pickingUpKey = pickUp;
        });
        // The pick-up clip is referenced twice: by the component's pickingUpKey and by an
        // AudioSource on a KeyAudio child.
        Make.Add<AudioSource>(Make.Object("KeyAudio", key.transform), a => a.clip = pickUp);
        ToddlerKey = key;
    }

    static void BuildBreakables()
    {
        BreakableEnvironment window = Environment("BreakableWindow", new Vector3(1.2f, 1.2f, 0.1f), BreakableType.BreakableGlass, 20f);
        // The window's Rigidbody is kinematic and has no gravity; the store window gets the same,
        // and the breakable door gets no Rigidbody.
        Make.Add<Rigidbody>(window.gameObject, r =>
        {
            r.isKinematic = true;
            r.useGravity = false;
        });
        BreakableWindow = window.gameObject;

        BreakableEnvironment door = Environment("BreakableDoor", new Vector3(0.9f, 2f, 0.1f), BreakableType.Door, 30f);
        // The door's collider is raised by 1, half its 2 height, and a DoorFrame child holding
        // only a MeshRenderer is added.
        door.GetComponent<BoxCollider>().center = new Vector3(0, 1f, 0);
        Make.Add<Door>(door.gameObject);
        Make.Add<MeshRenderer>(Make.Object("DoorFrame", door.transform));
        BreakableDoor = door.gameObject;
    }

    static void BuildTasks()
    {
        // false makes a timed task (maxTimer 2 in TaskPrefab) and true a one-time task with
        // maxTimer 0. The last argument names the AudioSource clip.
        TimedToddlerTask = TaskPrefab<TaskObject>("TimedToddlerTask", TaskType.Toddler, false, new Vector3(0.6f, 0.6f, 0.6f), "Scrubbing").gameObject;
        TimedGrannyTask = TaskPrefab<TaskObject>("TimedGrannyTask", TaskType.Granny, false, new Vector3(0.6f, 0.6f, 0.6f), "Knitting").gameObject;
        OneTimeToddlerTask = TaskPrefab<TaskObject>("OneTimeToddlerTask", TaskType.Toddler, true, new Vector3(0.3f, 0.3f, 0.3f), "PickUp").gameObject;
        OneTimeGrannyTask = TaskPrefab<TaskObject>("OneTimeGrannyTask", TaskType.Granny, true, new Vector3(0.1f, 0.15f, 0.1f), "PickUp").gameObject;
        // TaskPrefab resets audioSound to an empty string, so the pill-bottle prefabs set it again
        // afterwards.
        OneTimeGrannyTask.GetComponent<TaskObject>().audioSound = "PillBottle";
        // The objects of the tasks that the level's scripts move on: they carry the task's text and
        // tracker. The lantern's task object leaves its collider off when enabled, so no key press and
        // no computer granny can do them.
        ScriptedToddlerTask = TaskPrefab<LanternTask>("ScriptedToddlerTask", TaskType.Toddler, true, new Vector3(0.1f, 0.1f, 0.1f), "PickUp").gameObject;
        ScriptedGrannyTask = TaskPrefab<LanternTask>("ScriptedGrannyTask", TaskType.Granny, true, new Vector3(0.1f, 0.1f, 0.1f), "PickUp").gameObject;

        // The candle's light is an inactive CandleLight child 0.2 up holding a Light, and the task
        // is given that child's Transform.
        CandleTask candle = TaskPrefab<CandleTask>("Candle", TaskType.Granny, true, new Vector3(0.1f, 0.3f, 0.1f), "Match");
        GameObject flame = Make.Object("CandleLight", candle.transform, new Vector3(0, 0.2f, 0));
        Make.Add<Light>(flame);
        flame.SetActive(false);
        candle.light = flame.transform;
        Candle = candle.gameObject;

        LanternTask lantern = TaskPrefab<LanternTask>("Lantern", TaskType.Granny, true, new Vector3(0.25f, 0.4f, 0.25f), "LanternOn");
        // Of the prefabs built here, only the Lantern turns back on the collider that TaskPrefab
        // disabled.
        lantern.GetComponent<BoxCollider>().enabled = true;
        Lantern = lantern.gameObject;

        // Cookie is a plain box with a Rigidbody and no NetworkIdentity; the tray below keeps it
        // as its cookiePrefab.
        Cookie = Make.Box("Cookie", null, Vector3.zero, new Vector3(0.08f, 0.02f, 0.08f), Layers.Default);
        Make.Add<Rigidbody>(Cookie);

        global::CookingTray tray = TaskPrefab<global::CookingTray>("CookingTray", TaskType.Granny, true, new Vector3(0.5f, 0.05f, 0.35f), "TrayPickUp");
        GameObject cookies = Make.Object("Cookies", tray.transform, new Vector3(0, 0.04f, 0));
        // Six cookies sit in two rows of three. x is -0.15, 0 or 0.15 from i % 3, and z is -0.08
        // for the first three and 0.08 for the rest, so i = 4 lands at (0, 0, 0.08).
        for (int i = 0; i < 6; i++)
        {
            Make.Add<MeshRenderer>(Make.Object("Cookie" + i, cookies.transform, new Vector3(-0.15f + 0.15f * (i % 3), 0, i < 3 ? -0.08f : 0.08f)));
        }
        tray.cookieHolder = cookies.transform;
        tray.cookiePrefab = Cookie;
        tray.cookiesLostPerFall = 2;
        tray.explosionForce = 3f;
        CookingTray = tray.gameObject;

        Level3GateTaskObject gate = TaskPrefab<Level3GateTaskObject>("Level3Gate", TaskType.Toddler, true, new Vector3(3f, 2.5f, 0.3f), "GateOpen");
        // The gate's own task collider, turned off by TaskPrefab, is centred 1.25 up. The separate
        // Collider child at the same height, 0.2 thick on the Default layer, is the one left
        // enabled.
        gate.GetComponent<BoxCollider>().center = new Vector3(0, 1.25f, 0);
        Make.Add<Animator>(gate.gameObject, a => a.runtimeAnimatorController = OpenController("Level3Gate"));
        Make.Box("Collider", gate.transform, new Vector3(0, 1.25f, 0), new Vector3(3f, 2.5f, 0.2f), Layers.Default);
        Level3Gate = gate.gameObject;

        InsanityMedication = TaskPrefab<global::InsanityMedication>("InsanityMedication", TaskType.Granny, true, new Vector3(0.08f, 0.15f, 0.08f), "PillBottle").gameObject;
        InsanityMedication.GetComponent<TaskObject>().audioSound = "PillBottle";

        TaskObject bottle = TaskPrefab<TaskObject>("DementiaBottle", TaskType.Granny, true, new Vector3(0.08f, 0.15f, 0.08f), "PillBottle");
        // The dementia bottle is a plain TaskObject, told apart from the other bottles only by
        // IsDementia.
        bottle.IsDementia = true;
        bottle.audioSound = "PillBottle";
        DementiaBottle = bottle.gameObject;
    }

    static void BuildLevel5()
    {
        // The two cars are identical apart from their names.
        RedCar = Car("RedCar");
        GreyCar = Car("GreyCar");

        BreakableEnvironment window = Environment("StoreWindow", new Vector3(3f, 2.5f, 0.08f), BreakableType.BreakableGlass, 20f);
        Make.Add<Rigidbody>(window.gameObject, r =>
        {
            r.isKinematic = true;
            r.useGravity = false;
        });
        // Unlike the cars' clips, the store window's alarm clip is not set to loop, and its marker
        // sits 1.5 up.
        Make.Add<AudioSource>(window.gameObject, a => a.clip = Make.Clip("StoreAlarm", 5f));
        Make.Add<AlarmTaskObject>(window.gameObject, a => a.particle = Marker("AlarmMarker", window.transform, 1.5f).gameObject);
        StoreWindow = window.gameObject;
    }

    static void BuildDoll()
    {
        GameObject doll = Make.Box("HauntedDoll", null, Vector3.zero, new Vector3(0.4f, 0.8f, 0.4f), Layers.Doll);
        doll.tag = "HauntedDoll";
        Make.Add<NetworkIdentity>(doll);
        Transform lerpTo = Make.Object("LerpToPos", doll.transform, new Vector3(0, 1.2f, 0.8f)).transform;
        Transform start = Make.Object("ItemHolderStartPosition", doll.transform, new Vector3(0, 0.6f, 0.3f)).transform;
        // RandomItems starts at the same local position as ItemHolderStartPosition. HauntedDoll
        // gets this holder and the LerpToPos point, 1.2 up and 0.8 forward.
        Transform holder = Make.Object("RandomItems", doll.transform, start.localPosition).transform;
        // The holder gets one inactive MeshRenderer child named after each of these five prefabs;
        // the children are new empty objects, not copies of the prefabs.
        foreach (GameObject item in new[] { Pan, ThrowingKnife, Molotov, Taser, HomemadeBomb })
        {
            GameObject shown = Make.Object(item.name, holder);
            Make.Add<MeshRenderer>(shown);
            shown.SetActive(false);
        }
        Make.Add<global::HauntedDoll>(doll, d =>
        {
            d.maxWaitingDuration = 3f;
            d.maxItemWaitTimer = 0.2f;
            d.randomItemHolder = holder;
            d.lerpToTR = lerpTo;
        });
        Make.Add<RandomItemGenerator>(doll, r =>
        {
            // Three tiers of prefabs for the generator; every listed field must already be built
            // when this lambda runs.
            r.zerothTierItemsMP = new List<GameObject> { Pan, Rock, BeerBottle, Plate };
            r.firstTierItemsMP = new List<GameObject> { ThrowingKnife, Molotov, Mace };
            r.secondTierItemsMP = new List<GameObject> { Taser, HomemadeBomb, FireExtinguisher };
        });
        HauntedDoll = doll;
    }

    /// <summary>
    /// Every item root passes through here. It gets the tag Interactable, a NetworkIdentity before
    /// the item component, the stats from the arguments, a Rigidbody, and an ItemAudioController
    /// holding the three shared clip arrays. layer defaults to Interactable, and Big passes BigItem
    /// instead.
    /// </summary>
    static T Holdable<T>(string name, Vector3 size, string weaponName, TaskType type, float energyCost, float maxDamage, int layer = Layers.Interactable)
        where T : ThrowableObject
    {
        GameObject go = Make.Box(name, null, Vector3.zero, size, layer);
        go.tag = "Interactable";
        Make.Add<NetworkIdentity>(go);
        T item = Make.Add<T>(go, t =>
        {
            t.weaponName = weaponName;
            t.ObjectType = type;
            t.EnergyCost = energyCost;
            t.MaxDamage = maxDamage;
        });
        // Continuous dynamic collision detection is set on every holdable's body; Big later makes
        // its body kinematic.
        Make.Add<Rigidbody>(go, r => r.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic);
        Make.Add<AudioSource>(go);
        Make.Add<ItemAudioController>(go, a =>
        {
            a.headImpactClips = headClips;
            a.fleshImpactClips = fleshClips;
            a.defaultAudioClips = defaultClips;
        });
        return item;
    }

    static T Breakable<T>(string name, Vector3 size, string weaponName, float energyCost, float maxDamage) where T : ThrowableObject
    {
        // Breakable items are Generic holdables with a RayfireRigid added.
        T item = Holdable<T>(name, size, weaponName, TaskType.Generic, energyCost, maxDamage);
        Make.Add<RayfireRigid>(item.gameObject);
        return item;
    }

    static T Shootable<T>(string name, string weaponName, string particleName, AudioClip clip) where T : ShootableItem
    {
        // Every shootable is the same 0.1 by 0.15 by 0.25 box of Granny type, with an energy cost
        // of 0.2 and a damage of 5.
        T item = Holdable<T>(name, new Vector3(0.1f, 0.15f, 0.25f), weaponName, TaskType.Granny, 0.2f, 5f);
        // FirePoint and the particle child share the local point (0, 0.03, 0.15); the particle
        // child starts inactive, with its ParticleSystem kept in _particleSystem.
        item.fireTR = Make.Object("FirePoint", item.transform, new Vector3(0, 0.03f, 0.15f)).transform;
        GameObject particle = Make.Object(particleName, item.transform, new Vector3(0, 0.03f, 0.15f));
        item._particleSystem = Make.Add<ParticleSystem>(particle);
        particle.SetActive(false);
        item.clip = clip;
        item.shootingLayer = Layers.Mask(Layers.Default, Layers.Ground, Layers.Player, Layers.Ragdoll);
        return item;
    }

    static GameObject Big(string name, Vector3 size, string dropItem)
    {
        BigThrowable big = Holdable<BigThrowable>(name, size, name, TaskType.Granny, 0.5f, 50f, Layers.BigItem);
        // The collider is centred half the height up, for example 0.35 for the 0.7-high TV. The
        // lift marker goes 0.3 above the top, which is 1.0 for the TV.
        big.GetComponent<BoxCollider>().center = new Vector3(0, size.y / 2f, 0);
        big.GetComponent<Rigidbody>().isKinematic = true;
        big.explosionRange = 3f;
        big.p = Marker("LiftMarker", big.transform, size.y + 0.3f).gameObject;
        // ItemsToDrop sits on top at y = size.y. A drop item is added as a 0.2 by 0.05 by 0.2 box
        // under it, and only when dropItem is not null.
        big.itemsToDrop = Make.Object("ItemsToDrop", big.transform, new Vector3(0, size.y, 0)).transform;
        if (dropItem != null)
        {
            Make.Box(dropItem, big.itemsToDrop, new Vector3(0, 0.05f, 0), new Vector3(0.2f, 0.05f, 0.2f));
        }
        GameObject breakAudio = Make.Object("BreakAudio", big.transform);
        big.audioS = Make.Add<AudioSource>(breakAudio, a => a.clip = Make.Clip("BigBreak", 2f));
        // BreakAudio's AudioSource is kept in audioS while its object stays inactive.
        breakAudio.SetActive(false);
        Make.Add<RayfireRigid>(big.gameObject);
        Make.Add<RayfireDust>(big.gameObject);
        Make.Add<UpdateGraph>(big.gameObject, u => u.isBigThrowable = true);
        // The Obstacle child repeats the item's box as a trigger on the IgnoreRaycast layer.
        Make.Box("Obstacle", big.transform, new Vector3(0, size.y / 2f, 0), size, Layers.IgnoreRaycast).GetComponent<BoxCollider>().isTrigger = true;
        return big.gameObject;
    }

    static GameObject Buff(string name, string buffName, Vector3 size)
    {
        GameObject go = Make.Box(name, null, Vector3.zero, size, Layers.Buff);
        go.tag = "BuffItem";
        Make.Add<NetworkIdentity>(go);
        BuffObject buff = Make.Add<BuffObject>(go);
        // BuffName and BuffType are written through Make.Serialized by member name, after the
        // component is added.
        Make.Serialized(buff, nameof(BuffObject.BuffName), buffName);
        Make.Serialized(buff, nameof(BuffObject.BuffType), TaskType.Granny);
        return go;
    }

    /// <summary>
    /// Shared base of the chests, cupboards, vent and kitchen doors. Each gets the tag Door on the
    /// Openable layer, a collider raised half its height, an Animator with the single Open state
    /// from OpenController, and open and close clips named after the prefab.
    /// </summary>
    static T Openable<T>(string name, Vector3 size, int locks) where T : global::Chest
    {
        GameObject go = Make.Box(name, null, Vector3.zero, size, Layers.Openable);
        go.tag = "Door";
        go.GetComponent<BoxCollider>().center = new Vector3(0, size.y / 2f, 0);
        Make.Add<NetworkIdentity>(go);
        Make.Add<Animator>(go, a => a.runtimeAnimatorController = OpenController(name));
        Make.Add<AudioSource>(go);
        T openable = Make.Add<T>(go, c =>
        {
            c.lockAmount = locks;
            c.openClip = Make.Clip(name + "Open", 0.8f);
            c.closeClip = Make.Clip(name + "Close", 0.8f);
            c.lockedClip = Make.Clip("Locked", 0.5f);
            c.unlockClip = Make.Clip("Unlock", 0.5f);
        });
        // Locks sits at mid height on the front, at z = size.z / 2 + 0.02, which is 0.32 for the
        // 0.6-deep chest. Lock i sits at 0.15 × i along x, so two locks are at 0 and 0.15, and
        // zero locks leave the holder empty.
        openable.lockGO = Make.Object("Locks", go.transform, new Vector3(0, size.y / 2f, size.z / 2f + 0.02f));
        for (int i = 0; i < locks; i++)
        {
            Make.Add<MeshRenderer>(Make.Object("Lock" + i, openable.lockGO.transform, new Vector3(0.15f * i, 0, 0)));
        }
        return openable;
    }

    static GameObject KitchenDoor(string name, Vector3 size)
    {
        // Kitchen doors are lockless openables with newKitchen set and an UpdateGraph marked
        // isCupboard.
        NewKitchenDoor door = Openable<NewKitchenDoor>(name, size, 0);
        door.newKitchen = true;
        Make.Add<UpdateGraph>(door.gameObject, u => u.isCupboard = true);
        return door.gameObject;
    }

    static BreakableEnvironment Environment(string name, Vector3 size, BreakableType type, float maxMag)
    {
        GameObject go = Make.Box(name, null, Vector3.zero, size, Layers.Breakable);
        Make.Add<NetworkIdentity>(go);
        Make.Add<RayfireRigid>(go);
        // onBreakEvent gets a new empty UnityEvent. Every breakable shares maxRagDollMag 25,
        // forceRadius 2 and explosionForce 5; only type and maxMag come from the caller.
        return Make.Add<BreakableEnvironment>(go, b =>
        {
            b.type = type;
            b.maxMag = maxMag;
            b.maxRagDollMag = 25f;
            b.forceRadius = 2f;
            b.explosionForce = 5f;
            b.onBreakEvent = new UnityEvent();
        });
    }

    static T TaskPrefab<T>(string name, TaskType type, bool oneTime, Vector3 size, string clip) where T : TaskObject
    {
        // Task objects start with the collider off, and the task type is written by member name
        // after the component is added. The marker and UI are stacked above the box at size.y +
        // 0.4 and size.y + 0.6, so 1.0 and 1.2 for a 0.6 cube.
        GameObject go = Make.Box(name, null, Vector3.zero, size, Layers.TaskObject);
        go.tag = "TaskObject";
        go.GetComponent<BoxCollider>().enabled = false;
        Make.Add<NetworkIdentity>(go);
        Make.Add<AudioSource>(go, a => a.clip = Make.Clip(clip, 1f));
        T task = Make.Add<T>(go, t =>
        {
            t.OneTimeUse = oneTime;
            t.maxTimer = oneTime ? 0f : 2f;
            t.audioSound = "";
        });
        Make.Serialized(task, nameof(TaskObject.TaskType), type);
        task.p = Marker("TaskMarker", go.transform, size.y + 0.4f);
        // The UI object holds a Canvas and a TaskProgressBar image, and it starts inactive.
        task.ui = Make.Ui("TaskUI", go.transform).gameObject;
        task.ui.transform.localPosition = new Vector3(0, size.y + 0.6f, 0);
        Make.Add<Canvas>(task.ui);
        Make.Image("TaskProgressBar", task.ui.transform);
        task.ui.SetActive(false);
        return task;
    }

    static GameObject Car(string name)
    {
        GameObject car = Make.Box(name, null, Vector3.zero, new Vector3(1.9f, 1.5f, 4.5f), Layers.Default);
        // The collider is centred 0.75 up, half the car's 1.5 height. The alarm clip loops, and
        // AlarmTaskObject, with isCar set, gets an inactive marker 2 up.
        car.GetComponent<BoxCollider>().center = new Vector3(0, 0.75f, 0);
        Make.Add<NetworkIdentity>(car);
        Make.Add<AudioSource>(car, a =>
        {
            a.clip = Make.Clip("CarAlarm", 5f);
            a.loop = true;
        });
        Make.Add<AlarmTaskObject>(car, a =>
        {
            a.isCar = true;
            a.particle = Marker("AlarmMarker", car.transform, 2f).gameObject;
        });
        return car;
    }

    /// <summary>
    /// A marker is an inactive ParticleSystem child placed height above its parent; callers keep
    /// either the component or its GameObject.
    /// </summary>
    static ParticleSystem Marker(string name, Transform parent, float height)
    {
        GameObject go = Make.Object(name, parent, new Vector3(0, height, 0));
        ParticleSystem p = Make.Add<ParticleSystem>(go);
        go.SetActive(false);
        return p;
    }

    /// <summary>
    /// An effect is an inactive child with a ParticleSystem and an AudioSource; clip may be null,
    /// as it is for the molotov.
    /// </summary>
    static GameObject Effect(string name, Transform parent, AudioClip clip)
    {
        GameObject go = Make.Object(name, parent);
        Make.Add<ParticleSystem>(go);
        Make.Add<AudioSource>(go, a => a.clip = clip);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// A controller named after the prefab with one Open state; each openable and the Level 3 gate
    /// get their own new instance.
    /// </summary>
    static RuntimeAnimatorController OpenController(string name)
    {
        RuntimeAnimatorController controller = new RuntimeAnimatorController { name = name };
        controller.AddState("Open", "Open");
        return controller;
    }
}
