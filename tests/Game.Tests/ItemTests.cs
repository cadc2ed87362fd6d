/*
 * Drives the level scenes through simulated input to check item pickup, throwing, shooting, buffs,
 * chests, dolls and breakables. Match hosts a lobby match on one side, and Other finds the remote
 * member. Item and Openable search GameManager's registries by name or predicate. Take spawns a
 * prefab in front of the local player and presses E; StandBack and Shoot wrap common movement and
 * firing input. Assertions read state directly: transform parents, health, AudioSource.lastPlayed,
 * animator bools, puppet states and registry counts.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;
using State = RootMotion.Dynamics.BehaviourPuppet.State;

/// <summary>The item jobs in the level scenes, and the rules they rest on.</summary>
public class ItemTests
{
    /// <summary>A lobby match hosted on the side, against a member on the other side.</summary>
    static Player Match(int level, TaskType side) => side == TaskType.Granny
        ? GameRun.LobbyMatch(level, "Granny", "Friend Toddler")
        : GameRun.LobbyMatch(level, "Toddler", "Friend Granny");

    /// <summary>
    /// The first non-local player, which is the opposing member in a two-player lobby; First throws
    /// when no such player exists.
    /// </summary>
    static Player Other => GameManager.playersList.Values.First(p => !p.isLocalPlayer);

    /// <summary>
    /// Names the character controller child, which GoTo and Aim use as a target.
    /// </summary>
    static string Body(Player p) => p.name + "/Character Controller";

    /// <summary>
    /// Select yields null for holdables without T, so the null check must come before weaponName is
    /// read. First throws when there is no match, so a wrong name fails at this point.
    /// </summary>
    static T Item<T>(string weapon) where T : ThrowableObject =>
        GameManager.holdables.Values.Select(h => h.Tr.GetComponent<T>()).First(t => t != null && t.weaponName == weapon);

    /// <summary>
    /// The null check also keeps the predicate from ever seeing null.
    /// </summary>
    static T Openable<T>(System.Func<T, bool> which) where T : Chest =>
        GameManager.openables.Values.Select(o => o.Tr.GetComponent<T>()).First(c => c != null && which(c));

    /// <summary>An item put down in front of the local player and picked up.</summary>
    static T Take<T>(GameObject prefab) where T : ThrowableObject
    {
        Transform body = GameManager.GetLocalPlayer().CharacterMeleeDemo.transform;
        // The spawn point is 0.7 m ahead of the body and 0.3 m up, within reach of the interact
        // key.
        GameObject go = Object.Instantiate(prefab, body.position + body.forward * 0.7f + Vector3.up * 0.3f, Quaternion.identity);
        NetworkServer.Spawn(go);
        // Half a second lets the spawned item settle before it is aimed at.
        GameHost.Wait(0.5f);
        GameHost.Aim(go.name);
        GameHost.Press(KeyCode.E);
        // Returns the component whether or not the pickup worked; tests check the parent to see
        // which.
        return go.GetComponent<T>();
    }

    /// <summary>Walks back from the other player, facing them.</summary>
    static void StandBack(float seconds)
    {
        GameHost.GoTo(Body(Other));
        // Backs away for the given time, then re-aims, because moving can turn the view.
        GameHost.Hold(KeyCode.S, seconds);
        GameHost.Aim(Body(Other));
    }

    /// <summary>
    /// True if any source under the generic audio player last played the clip; it also serves as a
    /// predicate.
    /// </summary>
    static bool Played(AudioClip clip) => GenericAudioPlayer.instance.GetComponentsInChildren<AudioSource>().Any(a => a.lastPlayed == clip);

    static void Shoot()
    {
        // Holds the right button to aim while the left click fires, then lets go.
        GameHost.Down(KeyCode.Mouse1);
        GameHost.Press(KeyCode.Mouse0);
        GameHost.Up(KeyCode.Mouse1);
    }

    [Fact]
    public void InteractPicksUpAnItemIntoTheHandAndInteractAgainDropsIt()
    {
        Player toddler = GameRun.SinglePlayer(1);
        ThrowableObject rock = Item<ThrowableObject>("Rock");

        GameHost.GoTo(rock.name);
        Assert.Equal(TextManager.InteractText, toddler.UIHandler.interactionText.text);
        GameHost.Press(KeyCode.E);
        Assert.Same(toddler.HoldableItemManager.rightHand, rock.transform.parent);
        // A held item is kinematic, so physics cannot pull it out of the hand.
        Assert.True(rock.RB.isKinematic);

        GameHost.Aim(rock.name);
        GameHost.Press(KeyCode.E);
        Assert.Null(rock.transform.parent);
        Assert.False(toddler.HoldableItemManager.IsHoldingObject);
        GameHost.Wait(1);
        // Once released it falls under physics and is near the floor within a second.
        Assert.True(rock.transform.position.y < 0.2f);
        GameRun.NoExceptions();
    }

    [Fact]
    public void OtherSidesItemsAreNotTakenAndBigOnesOnlyByARoidRagingGranny()
    {
        Player granny = Match(1, TaskType.Granny);
        PointyThrowables knife = Take<PointyThrowables>(ItemPrefabs.ThrowingKnife);
        // The granny cannot take the toddler's knife: it stays unparented and no prompt is shown.
        Assert.Null(knife.transform.parent);
        Assert.Equal("", granny.UIHandler.interactionText.text);

        BigThrowable couch = Item<BigThrowable>("Couch");
        GameHost.GoTo(couch.name);
        GameHost.Press(KeyCode.E);
        // Without roid rage the couch is too big to take.
        Assert.Null(couch.transform.parent);

        granny.GetComponent<SteroidHandler>().EngageRoidRage();
        GameHost.Aim(couch.name);
        Assert.Equal(TextManager.InteractText, granny.UIHandler.interactionText.text);
        GameHost.Press(KeyCode.E);
        Assert.Same(granny.HoldableItemManager.rightHand, couch.transform.parent);
        GameHost.Wait(0.6f);
        // Holding the couch clears its loose items, leaving no child named Cushion.
        Assert.Null(couch.itemsToDrop.Find("Cushion"));

        GameHost.Aim(Item<BigThrowable>("Console").name);
        // Pressing interact on another item while holding the couch drops the couch instead.
        GameHost.Press(KeyCode.E);
        Assert.Null(couch.transform.parent);
        GameHost.GoTo(Body(Other));
        GameHost.Wait(1f);
        GameHost.GoTo(couch.name);
        // Backs off 0.6 s from the dropped couch, then walks into it for a second.
        GameHost.Hold(KeyCode.S, 0.6f);
        GameHost.Aim(couch.name);
        Transform body = granny.CharacterMeleeDemo.transform;
        GameHost.Hold(KeyCode.W, 1f);
        // Bounds that do not overlap show that the couch stayed solid to the character.
        Assert.False(body.GetComponent<Collider>().bounds.Intersects(couch.GetComponent<Collider>().bounds), "the dropped couch blocks its holder");

        GameHost.Aim(couch.name);
        GameHost.Press(KeyCode.E);
        StandBack(0.5f);
        // A 1.5 s hold throws the couch hard enough to demolish it, with exactly one dust emission
        // and its sound.
        GameHost.Hold(KeyCode.Mouse0, 1.5f);
        GameHost.Wait(0.5f);
        Assert.True(couch.GetComponent<RayFire.RayfireRigid>().demolished);
        Assert.Equal(1, couch.GetComponent<RayFire.RayfireDust>().emitCount);
        Assert.True(couch.audioS.isPlaying);
        GameRun.NoExceptions();
    }

    [Fact]
    public void ChargingByEnergyCancelsOnTheCancelKeyAndOnlyAHitOverTenMetresASecondDamages()
    {
        Player toddler = Match(1, TaskType.Toddler);
        Player granny = Other;
        ThrowableObject rock = Item<ThrowableObject>("Rock");
        GameHost.GoTo(rock.name);
        GameHost.Press(KeyCode.E);
        GameHost.GoTo(Body(granny));

        GameHost.Down(KeyCode.Mouse0);
        GameHost.Wait(0.3f);
        PlayerHoldableItemController thrower = toddler.PlayerHoldableItemController;
        Assert.True(thrower.IsThrowing);
        Assert.True(toddler.UIHandler.playersPowerBar.activeSelf);
        // After 0.3 s the charge is partway up: at least 1 and at least 1 below the maximum.
        Assert.InRange(thrower.throwPower, 1f, thrower.maxThrowPower - 1f);
        GameHost.Press(KeyCode.Mouse1);
        // The right button cancels the charge, and power returns to 0.
        Assert.Equal(0f, thrower.throwPower);
        GameHost.Up(KeyCode.Mouse0);
        GameHost.Wait(1.1f);
        // Releasing after the cancel throws nothing; the rock is still in hand a second later.
        Assert.Same(toddler.HoldableItemManager.rightHand, rock.transform.parent);

        float health = granny.health.CurrentHealth;
        GameHost.Hold(KeyCode.Mouse0, 1.5f);
        Assert.Null(rock.transform.parent);
        GameHost.Wait(0.3f);
        // A full throw deals exactly MaxDamage, compared to two decimal places.
        Assert.Equal(health - rock.MaxDamage, granny.health.CurrentHealth, 2);
        Assert.Contains(rock.GetComponent<AudioSource>().lastPlayed, rock.GetComponent<ItemAudioController>().defaultAudioClips);
        // One full throw leaves energy between 70 and 95.
        Assert.InRange(toddler.energy.PlayersEnergy, 70f, 95f);

        // Waits until she is a full puppet again so that the next hit counts.
        GameRun.WaitUntil(() => granny.puppet.state == State.Puppet, 10f);
        rock = Take<ThrowableObject>(ItemPrefabs.Rock);
        GameHost.Wait(1f);
        GameHost.GoTo(Body(granny));
        health = granny.health.CurrentHealth;
        // A 0.14 s tap throws weakly; the rock still sounds on landing but deals no damage.
        GameHost.Hold(KeyCode.Mouse0, 0.14f);
        GameHost.Wait(0.2f);
        Assert.NotNull(rock.GetComponent<AudioSource>().lastPlayed);
        Assert.Equal(health, granny.health.CurrentHealth);
        GameRun.NoExceptions();
    }

    [Fact]
    public void AKnifeSticksInThePlayerItHitsAndAHardThrownBottleShatters()
    {
        Player toddler = Match(1, TaskType.Toddler);
        Player granny = Other;
        PointyThrowables knife = Take<PointyThrowables>(ItemPrefabs.ThrowingKnife);
        StandBack(1.5f);
        // muscles[2] is treated as the head.
        Transform head = granny.PM.muscles[2].transform;
        // The target minus the camera position equals the head plus 0.1 m minus the hand position,
        // so the camera points along the line from the hand to just above the head.
        toddler.cam.transform.LookAt(head.position + Vector3.up * 0.1f + toddler.cam.transform.position - toddler.HoldableItemManager.rightHand.position);
        float health = granny.health.CurrentHealth;
        GameHost.Hold(KeyCode.Mouse0, 1.5f);
        GameHost.Wait(0.3f);
        // The knife sticks by parenting to the target of the muscle it hit and can no longer be
        // picked up.
        Assert.Same(granny.PM.muscles[2].target, knife.transform.parent);
        Assert.False(knife.CanBePickedUp);
        // The head hit deals twice MaxDamage.
        Assert.Equal(health - 2 * knife.MaxDamage, granny.health.CurrentHealth, 2);

        BreakableThrowable bottle = Item<BreakableThrowable>("BeerBottle");
        GameHost.GoTo(bottle.name);
        GameHost.Press(KeyCode.E);
        // Thrown this way, a charge of exactly the 50 the bottle needs came to 49.999996.
        toddler.cam.transform.rotation = Quaternion.Euler(10, 230, 0);
        GameHost.Hold(KeyCode.Mouse0, 2.5f);
        GameHost.Wait(1f);
        // A demolished bottle cannot be picked up again.
        Assert.True(bottle.GetComponent<RayFire.RayfireRigid>().demolished);
        Assert.False(bottle.CanBePickedUp);
        GameRun.NoExceptions();
    }

    [Fact]
    public void TheEnergyGateFollowsTheItemInHandNotTheFirstOneThrown()
    {
        Player toddler = Match(1, TaskType.Toddler);
        Take<ThrowableObject>(ItemPrefabs.Rock);
        GameHost.Aim("WallNorth");
        // The rock is thrown at full charge before the bomb is taken.
        GameHost.Hold(KeyCode.Mouse0, 2.5f);
        GameHost.Aim("WallSouth");
        Take<Explosive>(ItemPrefabs.HomemadeBomb);
        GameHost.Aim("WallNorth");
        GameHost.Wait(1.1f);
        // Drains energy before the bomb's charge, so energy rather than the rock's earlier throw
        // should set the cap.
        toddler.energy.UseEnergy(1, toddler.energy.PlayersEnergy / 100f - 0.3f);
        // Sets the key directly so the charge can be read while the button is still held; it is
        // released at the end.
        Input.SetKey(KeyCode.Mouse0, true);
        GameHost.Wait(0.6f);
        PlayerHoldableItemController thrower = toddler.PlayerHoldableItemController;
        // The charge fraction may exceed the energy fraction only by 0.02: with 40 energy, the
        // power may reach at most 42 percent of the maximum.
        Assert.True(thrower.throwPower / thrower.maxThrowPower < toddler.energy.PlayersEnergy / 100f + 0.02f);
        Input.SetKey(KeyCode.Mouse0, false);
    }

    [Fact]
    public void ADroppedRockSoundsWhereItLandsAndOneThrownAtTheSkyFliesUp()
    {
        Player toddler = GameRun.SinglePlayer(1);
        ThrowableObject rock = Item<ThrowableObject>("Rock");
        GameHost.GoTo(rock.name);
        GameHost.Press(KeyCode.E);
        GameHost.Aim(rock.name);
        GameHost.Press(KeyCode.E);
        GameHost.Wait(1f);
        // A simple drop still plays one of the default impact clips.
        Assert.Contains(rock.GetComponent<AudioSource>().lastPlayed, rock.GetComponent<ItemAudioController>().defaultAudioClips);

        GameHost.GoTo(rock.name);
        GameHost.Press(KeyCode.E);
        // A pitch of -80 points the camera almost straight up.
        toddler.cam.transform.rotation = Quaternion.Euler(-80, 0, 0);
        GameHost.Hold(KeyCode.Mouse0, 1f);
        GameHost.Wait(0.3f);
        // After 0.3 s the rock is above 3 m, so the throw follows the camera's aim.
        Assert.True(rock.transform.position.y > 3f);
    }

    [Fact]
    public void ATaserTasesTheToddlerInLineAndMaceMacesOneInFront()
    {
        Match(1, TaskType.Granny);
        Player toddler = Other;
        ShootableItem taser = Take<ShootableItem>(ItemPrefabs.Taser);
        StandBack(1f);
        Shoot();
        // One shot at range uses a round, and the toddler falls in the Tased state.
        Assert.Equal(2, taser.ammo);
        Assert.Equal("Tased", toddler.fallAnimationController.FallBehaviour.stateName);
        Assert.Same(taser.clip, taser.AudioSource.lastPlayed);

        GameRun.WaitUntil(() => toddler.puppet.state == State.Puppet, 10f);
        // The toddler must recover and be able to move before the mace part starts.
        Assert.True(toddler.UCTP.canMove);
        ShootableItem mace = Take<ShootableItem>(ItemPrefabs.Mace);
        GameHost.Press(KeyCode.E);
        GameHost.GoTo(Body(toddler));
        // The mace is fired from the toddler's body, at close range.
        Shoot();
        GameHost.Wait(0.2f);
        Assert.Equal(2, mace.ammo);
        Assert.Equal("Maced", toddler.fallAnimationController.FallBehaviour.stateName);
        // Being maced also shows the green screen overlay on the toddler's canvas.
        Assert.True(toddler.transform.Find("Canvas/GreenMaceScreen").gameObject.activeSelf);
        Assert.True(mace._particleSystem.gameObject.activeInHierarchy);
        GameRun.NoExceptions();
    }

    [Fact]
    public void MaceSprayPlaysItsClipAgainOnlyWhenItHasEnded()
    {
        Match(1, TaskType.Granny);
        ShootableItem mace = Take<ShootableItem>(ItemPrefabs.Mace);
        GameHost.Aim("WallNorth");
        int plays = 0;
        // Counts only plays of the mace clip.
        System.Action<AudioClip> count = clip => plays += clip == mace.clip ? 1 : 0;
        AudioSource.played += count;
        Shoot();
        GameHost.Wait(1f);
        // Unsubscribes so that later tests are not counted.
        AudioSource.played -= count;
        // One to three plays in a second of spraying means the clip restarts only after it ends,
        // not every frame.
        Assert.InRange(plays, 1, 3);
    }

    [Fact]
    public void TheExtinguisherSpraysForFiveSecondsAndPutsOutTheFireItReaches()
    {
        Match(4, TaskType.Toddler);
        // Starts the level's fire so that there is something to put out.
        HalloweenLevel4Controller.instance.CmdStartFireConsequence();
        FireExtinguisher extinguisher = Item<FireExtinguisher>("FireExtinguisher");
        GameHost.GoTo(extinguisher.name);
        GameHost.Press(KeyCode.E);
        GameHost.GoTo(FireManager.fireList.Keys.First());
        Shoot();
        GameHost.Wait(0.5f);
        Assert.Equal(0, FireManager.currentAmountOfFires);
        // No fires remain, and no FireConsequence objects are left.
        Assert.Empty(Object.FindObjectsOfType<FireConsequence>());
        Assert.True(extinguisher.s.gameObject.activeSelf);
        Assert.Same(extinguisher.clip, extinguisher.AudioSource.lastPlayed);
        // 0.5 plus 4.6 seconds puts the check just past five seconds of spraying.
        GameHost.Wait(4.6f);
        Assert.False(extinguisher.s.gameObject.activeSelf);
        Assert.False(extinguisher.AudioSource.isPlaying);
        GameRun.NoExceptions();
    }

    [Fact]
    public void AThrownBombKnocksNearbyPlayersAwayAndAHardLandingMolotovSetsThemOnFire()
    {
        Match(1, TaskType.Toddler);
        Player granny = Other;
        Explosive bomb = Take<Explosive>(ItemPrefabs.HomemadeBomb);
        StandBack(1f);
        GameHost.Hold(KeyCode.Mouse0, 1.5f);
        GameHost.Wait(0.3f);
        Assert.Equal(State.Unpinned, granny.puppet.state);
        // The first muscle's speed above 10 m/s shows the blast knocked her away.
        Assert.True(granny.PM.muscles[0].rigidbody.velocity.magnitude > 10f);
        Assert.True(bomb.particleEffectHolder.GetComponent<AudioSource>().isPlaying);
        GameHost.Wait(1.1f);
        // Unity's == reports a destroyed object as null, so the bomb is gone about 1.4 s after the
        // throw.
        Assert.True(bomb == null);

        GameRun.WaitUntil(() => granny.puppet.state == State.Puppet, 10f);
        Molotov molotov = Take<Molotov>(ItemPrefabs.Molotov);
        StandBack(1f);
        // Health is noted before the burn so the next checks can compare against it.
        float health = granny.health.CurrentHealth;
        GameHost.Hold(KeyCode.Mouse0, 2.5f);
        GameHost.Wait(0.3f);
        Assert.True(molotov.GetComponent<RayFire.RayfireRigid>().demolished);
        Assert.Equal("OnFire", granny.fallAnimationController.FallBehaviour.stateName);
        // The flames are the first child of the character's FireEffect.
        GameObject flames = granny.CharacterMeleeDemo.transform.Find("FireEffect").GetChild(0).gameObject;
        Assert.True(flames.activeSelf);
        // The burn's ticks hurt only a player of type PLAYER, which neither side is: she burns
        // unhurt until the fire's time is over.
        GameHost.Wait(molotov.tickAmount * molotov.tickDelay);
        // After tickAmount times tickDelay seconds the fire is over and her health is unchanged.
        Assert.Equal(health, granny.health.CurrentHealth);
        Assert.False(flames.activeSelf);
        GameRun.NoExceptions();
    }

    [Fact]
    public void LookingAtABuffOfYourSideAndInteractingAppliesIt()
    {
        Player granny = Match(1, TaskType.Granny);
        BuffObject boots = GameManager.buffObjects.Values.Cast<BuffObject>().First(b => b.BuffName == "SteelToeBoots");
        GameHost.GoTo(boots.name);
        Assert.Equal(TextManager.InteractText, granny.UIHandler.interactionText.text);
        GameHost.Press(KeyCode.E);
        Assert.False(boots.gameObject.activeSelf);
        Assert.True(granny.GetComponent<GrannyKickingScript>().IsWearingSteelToes);
        // The boots' pickup turns off the renderer of the granny's own shoes.
        Assert.False(granny.buffController.shoes.GetComponent<SkinnedMeshRenderer>().enabled);
        GameHost.GoTo(Body(Other));
        // Pressing interact at the other player's body kicks, and with boots on the boots' clip
        // plays.
        GameHost.Press(KeyCode.E);
        GameHost.Wait(1f);
        Assert.True(Played(GenericAudioPlayer.instance.audioObject.kickWithBootsClip));

        float max = granny.health.MaxHealth;
        // Damage of max minus 10 leaves 10 health: for a max of 300, she goes from 300 to 10, and
        // the pills bring her back to 300.
        granny.health.TakeDamage(Other.name, max - 10f, "", "Rock");
        BuffObject pills = GameManager.buffObjects.Values.Cast<BuffObject>().First(b => b.BuffName == "Health");
        GameHost.GoTo(pills.name);
        GameHost.Press(KeyCode.E);
        Assert.Equal(max, granny.health.CurrentHealth);
        GameRun.NoExceptions();
    }

    [Fact]
    public void KeysUnlockAChestWhoseLootSpawnsOnceAndCupboardsAndKitchenDoorsOpenAndClose()
    {
        Player toddler = Match(1, TaskType.Toddler);
        Transform points = GameObject.Find("InteractablesSpawnManager").transform.Find("RocksSpawnLocations");
        Transform[] rocks = GameManager.holdables.Values.Select(h => h.Tr).Where(t => t.GetComponent<ThrowableObject>().weaponName == "Rock").ToArray();
        // Each rock lies 1 m below one of the spawn points, to within 0.3 m.
        Assert.Equal(3, rocks.Length);
        Assert.All(rocks, r => Assert.Contains(points.Cast<Transform>(), p => Vector3.Distance(p.position, r.position + Vector3.up) < 0.3f));
        // The exact type check excludes subclasses of Chest such as NewKitchenDoor.
        Chest chest = Openable<Chest>(c => c.lockAmount == 1 && c.GetType() == typeof(Chest));
        Animator lid = chest.GetComponent<Animator>();

        GameHost.GoTo(chest.name);
        GameHost.Press(KeyCode.E);
        // Without keys the chest plays its locked clip and stays shut.
        Assert.Same(chest.lockedClip, chest.GetComponent<AudioSource>().lastPlayed);
        Assert.False(lid.GetBool("Open"));

        // ToList takes a snapshot of the keys, so the loop does not enumerate the registry while
        // pickups may change it.
        foreach (ITaskObject key in GameManager.taskObjects.Values.OfType<ToddlerKey>().ToList())
        {
            GameHost.GoTo(key.Tr.name);
            GameHost.Press(KeyCode.E);
            GameHost.Wait(0.2f);
        }
        Assert.Equal(2, toddler.chestAndDoorController.KeyAmount);

        int items = GameManager.holdables.Count;
        GameHost.GoTo(chest.name);
        GameHost.Press(KeyCode.E);
        GameHost.Wait(0.6f);
        Assert.True(lid.GetBool("Open"));
        // Opening spends one key, from 2 to 1, and adds one item near spawnTR.
        Assert.Equal(1, toddler.chestAndDoorController.KeyAmount);
        Assert.Same(chest.openClip, chest.GetComponent<AudioSource>().lastPlayed);
        Assert.Equal(items + 1, GameManager.holdables.Count);
        Assert.True(Vector3.Distance(GameManager.holdables.Values.Last().Tr.position, chest.spawnTR.position) < 1f);
        // Pressing again on the open chest neither closes it nor spawns more loot.
        GameHost.Press(KeyCode.E);
        GameHost.Wait(1.6f);
        Assert.True(lid.GetBool("Open"));
        Assert.Equal(items + 1, GameManager.holdables.Count);

        // The cabinet and the kitchen door share Chest's open and close behaviour; each press
        // toggles the Open bool.
        foreach (Chest door in new Chest[] { Openable<Chest>(c => c.isCabniet), Openable<NewKitchenDoor>(c => true) })
        {
            GameHost.GoTo(door.name);
            GameHost.Press(KeyCode.E);
            GameHost.Wait(1.6f);
            Assert.True(door.GetComponent<Animator>().GetBool("Open"));
            GameHost.Press(KeyCode.E);
            GameHost.Wait(1.6f);
            Assert.False(door.GetComponent<Animator>().GetBool("Open"));
            Assert.Same(door.closeClip, door.GetComponent<AudioSource>().lastPlayed);
        }
        GameRun.NoExceptions();
    }

    [Fact]
    public void AGrannyOpensALockedChestWithoutKeysOneLockAtATime()
    {
        Match(1, TaskType.Granny);
        Chest chest = Openable<Chest>(c => c.isBigChest);
        GameHost.GoTo(chest.name);
        GameHost.Press(KeyCode.E);
        // The granny's first press removes a lock without opening; one lock and one active lock
        // child remain.
        Assert.Equal(1, chest.lockAmount);
        Assert.Equal(1, chest.lockGO.transform.Cast<Transform>().Count(l => l.gameObject.activeSelf));
        Assert.False(chest.GetComponent<Animator>().GetBool("Open"));
        GameHost.Wait(1.6f);
        // After 1.6 s a second press opens the chest.
        GameHost.Press(KeyCode.E);
        Assert.True(chest.GetComponent<Animator>().GetBool("Open"));
        GameRun.NoExceptions();
    }

    [Fact]
    public void AHardHitBreaksAWindowOrDoorWhileBreakingIsAllowed()
    {
        Match(1, TaskType.Toddler);
        Transform spawner = GameObject.Find("BigBreakablesSpawner").transform;
        foreach (string kind in new[] { "Console", "TV", "TVStand", "Couch", "CoffeeTable" })
        {
            Vector3 point = spawner.Find(kind + "SpawnPoints").GetChild(0).position;
            // Each big furniture kind starts exactly at the first child of its spawn points.
            Assert.Equal(point, Item<BigThrowable>(kind).transform.position);
        }

        BreakableEnvironment[] windows = GameManager.breakableEnvi.Values.Where(b => b.type == BreakableType.BreakableGlass).ToArray();
        // Breaking is turned off on the first window only; the second counts its break events.
        windows[0].CanBreak = false;
        int broken = 0;
        windows[1].onBreakEvent.AddListener(() => broken++);
        foreach (BreakableEnvironment window in windows)
        {
            Take<ThrowableObject>(ItemPrefabs.Rock);
            GameHost.GoTo(window.name);
            GameHost.Hold(KeyCode.Mouse0, 1.5f);
            GameHost.Wait(0.5f);
        }
        Assert.True(windows[0].gameObject.activeSelf);
        // The blocked window survives while the other breaks, firing its event exactly once.
        Assert.False(windows[1].gameObject.activeSelf);
        Assert.Equal(1, broken);
        Assert.Contains(GenericAudioPlayer.instance.audioObject.smashWindowClip, Played);

        BreakableEnvironment door = GameManager.breakableEnvi.Values.First(b => b.type == BreakableType.Door);
        Take<ThrowableObject>(ItemPrefabs.Rock);
        GameHost.GoTo(door.name);
        GameHost.Hold(KeyCode.Mouse0, 1.5f);
        GameHost.Wait(0.5f);
        Assert.False(door.gameObject.activeSelf);
        Assert.True(Played(GenericAudioPlayer.instance.audioObject.doorBreakClip));
        GameRun.NoExceptions();
    }

    [Fact]
    public void FurnitureWithSpawnPointsSpawnsWhenAnotherKindHasNone()
    {
        // Ready is used rather than Match, so the spawn points can be renamed before the furniture
        // spawns.
        GameRun.Ready(1, "Toddler", "Friend Granny");
        GameRun.WaitUntil(() => GameObject.Find("BigBreakablesSpawner") != null, 20f);
        // Under the new name, the console has no spawn points to find.
        GameObject.Find("BigBreakablesSpawner").transform.Find("ConsoleSpawnPoints").name = "Gone";
        GameHost.Wait(5f);
        // The other four kinds still spawn one each.
        Assert.Equal(4, GameManager.holdables.Values.Count(h => h.Tr.GetComponent<BigThrowable>() != null));
        GameRun.NoExceptions();
    }

    [Fact]
    public void AKeySpentOnAHauntedDollRollsAndSpawnsAnItemAtItsSide()
    {
        Player toddler = Match(4, TaskType.Toddler);
        Assert.Equal(2, GameManager.dolls.Count);
        ITaskObject key = GameManager.taskObjects.Values.OfType<ToddlerKey>().First();
        GameHost.GoTo(key.Tr.name);
        GameHost.Press(KeyCode.E);
        HauntedDoll doll = GameManager.dolls.Values.First();
        GameHost.GoTo(doll.name);
        // The prompt adds the key cost to the usual interact text.
        Assert.Equal(TextManager.InteractText + " (requires 1 key)", toddler.UIHandler.interactionText.text);

        int items = GameManager.holdables.Count;
        GameHost.Press(KeyCode.E);
        Assert.Equal(0, toddler.chestAndDoorController.KeyAmount);
        // The key is spent and the collider is turned off while the doll rolls.
        Assert.False(doll.GetComponent<BoxCollider>().enabled);
        GameHost.Wait(1f);
        // Exactly one of the random item holder's children is shown during the roll.
        Assert.Equal(1, doll.randomItemHolder.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        GameHost.Wait(doll.maxWaitingDuration);
        Assert.Equal(items + 1, GameManager.holdables.Count);
        // After maxWaitingDuration one new holdable lies within 2 m of lerpToTR, and the doll can
        // be used again.
        Assert.True(Vector3.Distance(GameManager.holdables.Values.Last().Tr.position, doll.lerpToTR.position) < 2f);
        Assert.True(doll.GetComponent<BoxCollider>().enabled);
        GameRun.NoExceptions();
    }

    [Theory]
    [InlineData(TaskType.Toddler)]
    [InlineData(TaskType.Granny)]
    public void TheLocalKeyPressReachesNoBuffOrDollThatTheOtherPlayerLooksAt(TaskType side)
    {
        Match(4, side);
        Camera cam = Other.cam;
        // The other side gets something of the other side's kind: a doll when it is the toddler,
        // pain killers when it is the granny.
        GameObject thing = Object.Instantiate(side == TaskType.Granny ? ItemPrefabs.HauntedDoll : ItemPrefabs.PainKillers,
            cam.transform.position + cam.transform.forward * 1.5f, Quaternion.identity);
        NetworkServer.Spawn(thing);
        GameHost.Frame();
        cam.transform.LookAt(thing.GetComponent<Collider>().bounds.center);
        // Giving the other player a key means a doll interaction could spend it.
        Other.chestAndDoorController.SetKeyValue(1);

        GameHost.Press(KeyCode.E);
        GameHost.Wait(0.2f);
        // The local press must not reach what the other player looks at: the thing stays active
        // and the key is not spent.
        Assert.True(thing.activeSelf);
        Assert.Equal(1, Other.chestAndDoorController.KeyAmount);
        GameRun.NoExceptions();
    }

    [Fact]
    public void TheTierTableGivesTierZeroUpToSixtyTierOneUpToNinetyThenTierTwo()
    {
        // Needs only a started game, not a match, to use the prefab's generator.
        GameRun.Start();
        RandomItemGenerator generator = ItemPrefabs.HauntedDoll.GetComponent<RandomItemGenerator>();
        int[] tiers = new int[3];
        for (int i = 0; i < 10000; i++)
        {
            GameObject item = generator.GetRandomMPItem();
            // Each draw counts in the first tier list that contains it.
            tiers[generator.zerothTierItemsMP.Contains(item) ? 0 : generator.firstTierItemsMP.Contains(item) ? 1 : 2]++;
        }
        // Out of 10000 draws the expected counts are 6000, 3000 and 1000; each range allows for
        // sampling spread.
        Assert.InRange(tiers[0], 5850, 6350);
        Assert.InRange(tiers[1], 2750, 3250);
        Assert.InRange(tiers[2], 700, 1100);
    }
}
