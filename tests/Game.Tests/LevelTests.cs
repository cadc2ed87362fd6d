/*
 * Plays levels 3, 4 and 5 through the GameRun and GameHost helpers and checks what each level does
 * once the shared TaskManager task indices reach given values. A test either hosts a lobby match
 * as the granny against a remote toddler, or plays single player as the toddler against an AI
 * granny whose index advances by itself, so those tests wait on the index instead of doing tasks.
 * The checked effects are insanity, bites and bleeding out in level 3, cops and the gate in levels
 * 3 and 5, steroids in level 5, and trays, the oven, fire and the demon in level 4.
 */
using System.Linq;
using Mirror;
using RootMotion.Dynamics;
using UnityEngine;
using Xunit;

public class LevelTests
{
    /// <summary>
    /// The returned player is used as the granny by every caller, so the two role arguments decide
    /// that the host plays the granny and the friend plays the toddler.
    /// </summary>
    static Player HostAsGranny(int level) => GameRun.LobbyMatch(level, "Granny", "Friend Toddler");

    /// <summary>
    /// This is a property, so GameRun.Remote runs again on every read; tests that read it several
    /// times get a fresh lookup each time.
    /// </summary>
    static Player Toddler => GameRun.Remote(TaskType.Toddler);

    /// <summary>Walks to the granny's enabled task object (or the named one, or a dementia bottle while
    /// she hunts one) and does it.</summary>
    static void DoGrannyTask(string name = null) =>
        GameRun.Do(name != null ? GameManager.taskObjects.Values.First(t => t.Tr.name == name) : !TaskManager.instance.isDementiaTask ?
            GameRun.CurrentTask(TaskType.Granny) : GameManager.taskObjects.Values.First(t => t.IsDementia && t.Tr.gameObject.activeSelf));

    /// <summary>
    /// Repeats DoGrannyTask until GrannyTaskIndex reaches index, and does nothing if it is already
    /// there or past it. Each task must advance the index, or the loop never ends. From index 0,
    /// DoGrannyTasksUntil(2) performs two tasks.
    /// </summary>
    static void DoGrannyTasksUntil(int index)
    {
        while (TaskManager.instance.GrannyTaskIndex < index)
        {
            DoGrannyTask();
        }
    }

    /// <summary>
    /// Walks to the toddler, waits up to 11 s for the insanity eat prompt, and only then presses E,
    /// so the key press cannot land before the interaction is offered. The 2.2 s wait lets the bite
    /// finish before the callers' asserts.
    /// </summary>
    static void Bite(Player granny, Player toddler)
    {
        GameHost.GoTo(toddler.name);
        GameRun.WaitUntil(() => granny.UIHandler.interactionText.text == TextManager.InsanityEatText, 11f);
        GameHost.Press(KeyCode.E);
        GameHost.Wait(2.2f);
    }

    /// <summary>
    /// Spawns the prefab with NetworkServer.Spawn after instantiating it, so the object is
    /// networked. This needs an active server, which the hosted and single-player runs provide.
    /// </summary>
    static GameObject Spawn(GameObject prefab, Vector3 position)
    {
        GameObject go = Object.Instantiate(prefab, position, Quaternion.identity);
        NetworkServer.Spawn(go);
        return go;
    }

    [Fact]
    public void Level3MedicationDrivesTheGrannyInsaneAndTheThirdBiteKillsTheToddler()
    {
        Player granny = HostAsGranny(3);
        Player toddler = Toddler;
        InsanitySceneController scene = Object.FindObjectOfType<InsanitySceneController>();
        // Reaching granny index 2 switches the task to eating and starts insanity; the 12 s wait
        // gives the lights time to dim below 0.7 and the scary clip time to be assigned.
        DoGrannyTasksUntil(2);
        Assert.Equal("Eat a toddler", granny.UIHandler.currentTaskText.text);
        Assert.True(granny.GetComponent<GrannyCannibleController>().InsanityEnabled);
        Assert.True(scene.HasInsanityStarted);
        GameHost.Wait(12f);
        Assert.All(scene.lights, l => Assert.True(l.intensity < 0.7f));
        Assert.Same(scene.scaryAudio, GenericAudioPlayer.instance.GetComponent<AudioSource>().clip);

        // The first bite removes a limb (EatenIndex 1, left arm hidden), puts the animator back
        // under CharacterMeleeDemo, advances the toddler to index 1 and the granny to index 3, and
        // shows the blood loss text.
        Bite(granny, toddler);
        Assert.Equal(1, toddler.skinnedMeshController.EatenIndex);
        Assert.False(toddler.animator.transform.Find("LeftArm").GetComponent<SkinnedMeshRenderer>().enabled);
        Assert.Same(toddler.CharacterMeleeDemo.transform, toddler.animator.transform.parent);
        Assert.Equal(1, TaskManager.instance.ToddlerTaskIndex);
        Assert.Equal(3, TaskManager.instance.GrannyTaskIndex);
        Assert.True(scene.bloodLossText.gameObject.activeInHierarchy);
        // The second bite only raises EatenIndex to 2 and leaves the toddler alive; the third bite
        // kills him and ends the match for the granny.
        Bite(granny, toddler);
        Assert.Equal(2, toddler.skinnedMeshController.EatenIndex);
        Assert.Equal(PuppetMaster.State.Alive, toddler.PM.state);
        Bite(granny, toddler);
        Assert.Equal(PuppetMaster.State.Dead, toddler.PM.state);
        Assert.Equal("Granny wins!", GameEndManager.instance.whoWonText.text);
        GameRun.NoExceptions();
    }

    [Fact]
    public void Level3BittenToddlersBleedOutAndTheGrannyWins()
    {
        Player granny = HostAsGranny(3);
        InsanitySceneController scene = Object.FindObjectOfType<InsanitySceneController>();
        DoGrannyTasksUntil(2);
        Bite(granny, Toddler);
        // Waiting one second less than bleedOutTimer and then at most two more brackets the death.
        // With a 30 s timer, the end screen must appear between 29 and 31 s after Bite returns.
        GameHost.Wait(scene.bleedOutTimer - 1f);
        Assert.False(GameEndManager.instance.isOnEndScreen);
        GameRun.WaitUntil(() => GameEndManager.instance.isOnEndScreen, 2f);
        Assert.Equal("Granny wins!", GameEndManager.instance.whoWonText.text);
        Assert.Equal(PuppetMaster.State.Dead, Toddler.PM.state);
        // The insanity canvas is hidden once the end screen is up.
        Assert.False(scene.canvas.activeSelf);
    }

    [Fact]
    public void Level3CopsCalledByTheToddlersComeThroughTheGateAndShootTheGranny()
    {
        GameRun.SinglePlayer(3);
        InsanitySceneController scene = Object.FindObjectOfType<InsanitySceneController>();
        // Two toddler tasks call the cops: the ETA text appears and the countdown has already
        // dropped below copsETA.
        while (TaskManager.instance.ToddlerTaskIndex < 2)
        {
            GameRun.DoCurrentToddlerTask();
        }
        Assert.StartsWith("Cops ETA: ", scene.copETAText.text);
        Assert.True(scene.currentCopCountDown < scene.copsETA);
        // The next task leaves the gate collider disabled, so the gate cannot be used until the
        // countdown ends.
        GameRun.DoCurrentToddlerTask();
        Level3GateTaskObject gate = Object.FindObjectOfType<Level3GateTaskObject>();
        Assert.False(gate.GetComponent<Collider>().enabled);

        // The collider comes on when the countdown reaches zero, yet no police exist until a
        // toddler opens the gate.
        GameRun.WaitUntil(() => gate.GetComponent<Collider>().enabled, scene.copsETA);
        Assert.Equal("Cops ETA: 0", scene.copETAText.text);
        Assert.Empty(Object.FindObjectsOfType<PoliceAI>());
        // Opening the gate sets the animator's Open flag, moves the toddler to index 4 and brings
        // in two police. The AI granny's first loss of health must equal exactly one shootingDmg.
        GameRun.DoCurrentToddlerTask();
        Assert.True(gate.GetComponent<Animator>().GetBool("Open"));
        Assert.Equal(4, TaskManager.instance.ToddlerTaskIndex);
        Assert.Equal(2, Object.FindObjectsOfType<PoliceAI>().Length);
        Player granny = GameRun.AiGranny;
        float health = granny.health.CurrentHealth;
        GameRun.WaitUntil(() => granny.health.CurrentHealth < health, 30f);
        Assert.Equal(health - Object.FindObjectOfType<PoliceAI>().shootingDmg, granny.health.CurrentHealth);

        // after a replay the gate is shut again: the next cops wait until it is opened
        GameRun.DoCurrentToddlerTask();
        // The 8 s wait covers the replay's reload before tasks resume from the start.
        GameHost.Click("ReplayButton");
        GameHost.Wait(8f);
        while (TaskManager.instance.ToddlerTaskIndex < 3)
        {
            GameRun.DoCurrentToddlerTask();
        }
        // The gate is looked up again after the replay, so the checks read the gate that exists
        // after the reload. With its collider enabled but the gate left shut, a second later there
        // must still be no police.
        gate = Object.FindObjectOfType<Level3GateTaskObject>();
        GameRun.WaitUntil(() => gate.GetComponent<Collider>().enabled, scene.copsETA);
        GameHost.Wait(1f);
        Assert.Empty(Object.FindObjectsOfType<PoliceAI>());
        GameRun.NoExceptions();
    }

    [Fact]
    public void Level5RoidRagingGrannyGrabsAToddlerAndThrowsHim()
    {
        Player granny = HostAsGranny(5);
        Player toddler = Toddler;
        SteroidHandler steroids = granny.GetComponent<SteroidHandler>();
        // Index 1 swaps in the steroid animator controller and disables kicking without starting
        // the rage; by index 3 the granny rages and the toddler index has been set to 3 as well.
        DoGrannyTasksUntil(1);
        Assert.Same(steroids.steroidController, granny.animator.runtimeAnimatorController);
        Assert.False(granny.GetComponent<GrannyKickingScript>().enabled);
        Assert.False(steroids.RoidRaging);
        DoGrannyTasksUntil(3);
        Assert.True(steroids.RoidRaging);
        Assert.Equal(3, TaskManager.instance.ToddlerTaskIndex);

        GameHost.GoTo(toddler.name);
        // While raging, the prompt near a toddler is grabbing. About 0.5 s after E he is held in
        // the right hand; 0.6 s later he has been thrown: unpinned, at 75 health, with his first
        // muscle moving faster than 5, and his animator back under CharacterMeleeDemo.
        Assert.Equal(TextManager.GrabbingText, granny.UIHandler.interactionText.text);
        GameHost.Press(KeyCode.E);
        GameHost.Wait(0.5f);
        Assert.Same(granny.HoldableItemManager.rightHand, toddler.animator.transform.parent);
        GameHost.Wait(0.6f);
        Assert.Equal(BehaviourPuppet.State.Unpinned, toddler.puppet.state);
        Assert.Equal(75f, toddler.health.CurrentHealth);
        Assert.True(toddler.PM.muscles[0].rigidbody.velocity.magnitude > 5f);
        Assert.Same(toddler.CharacterMeleeDemo.transform, toddler.animator.transform.parent);
        GameRun.NoExceptions();
    }

    [Fact]
    public void Level5AlarmsBringTheCopsSoonerAndAtZeroTheGateOpensForThem()
    {
        Player toddler = GameRun.SinglePlayer(5);
        Level5Controller level = Level5Controller.instance;
        // Only alarm objects that also carry a BreakableEnvironment count as windows, and none can
        // break before the steroid door opens.
        BreakableEnvironment[] windows = Object.FindObjectsOfType<AlarmTaskObject>().Select(a => a.GetComponent<BreakableEnvironment>()).Where(w => w != null).ToArray();
        Assert.All(windows, w => Assert.False(w.CanBreak));
        // Toddler index 5 opens the steroid door, hides PlayerCatcher and makes the windows
        // breakable; the cops are not yet coming and the ETA is still 90.
        while (TaskManager.instance.ToddlerTaskIndex < 5)
        {
            GameRun.DoCurrentToddlerTask();
        }
        Assert.Equal("Level5SteroidDoorOpen", level.steroidDoor.GetComponent<Animation>().lastPlayed);
        Assert.False(level.PlayerCatcher.activeSelf);
        Assert.All(windows, w => Assert.True(w.CanBreak));
        Assert.False(level.copsAreResponding);
        Assert.Equal(90f, level.copsETA);

        AlarmTaskObject car = GameObject.Find("RedCar(Clone)").GetComponent<AlarmTaskObject>();
        GameHost.GoTo(car.name);
        // Walking into the car for one second sets off its alarm. The cops respond, the car and
        // the store play audio, and the ETA falls from 90 into 48.5 to 50.
        GameHost.Hold(KeyCode.W, 1f);
        Assert.True(level.copsAreResponding);
        Assert.True(car.GetComponent<AudioSource>().isPlaying);
        Assert.False(car.particle.activeSelf);
        Assert.True(level.store.GetComponent<AudioSource>().isPlaying);
        Assert.InRange(level.copsETA, 48.5f, 50f);

        // The rock is spawned on the server and picked up, and the window nearest to it is aimed
        // at. Throwing it breaks that window and cuts 21.5 to 23.5 s off the ETA, so an ETA of 49
        // must end between 25.5 and 27.5.
        GameObject rock = Spawn(ItemPrefabs.Rock, new Vector3(10, 0.2f, 10));
        GameHost.Wait(0.5f);
        GameHost.GoTo(rock.name);
        GameHost.Press(KeyCode.E);
        BreakableEnvironment window = windows.OrderBy(w => Vector3.Distance(w.transform.position, rock.transform.position)).First();
        GameHost.Aim(window.name);
        float eta = level.copsETA;
        GameHost.Hold(KeyCode.Mouse0, 1f);
        GameHost.Wait(1f);
        Assert.False(window.gameObject.activeSelf);
        Assert.InRange(level.copsETA, eta - 23.5f, eta - 21.5f);

        // The exact comparison needs the ETA to stop at exactly 0. The extra frame lets the gate
        // animation and the three police start before they are checked.
        GameRun.WaitUntil(() => level.copsETA == 0f, 30f);
        GameHost.Frame();
        Assert.Equal("Level5GateOpen", level.gate.GetComponent<Animation>().lastPlayed);
        Assert.Equal(3, Object.FindObjectsOfType<PoliceAI>().Length);
        Assert.Equal("Cops ETA: 0", level.etaText.text);
        GameRun.NoExceptions();
    }

    [Fact]
    public void Level4CookieTraysFollowTheGrannysTasksAndTheDemonHuntsTheToddler()
    {
        // The AI granny advances on her own, so each step waits for GrannyTaskIndex instead of
        // doing tasks.
        Player toddler = GameRun.SinglePlayer(4);
        Player granny = GameRun.AiGranny;
        HalloweenLevel4Controller level = HalloweenLevel4Controller.instance;
        Transform hand = granny.HoldableItemManager.leftHand;
        Material pumpkin = Object.FindObjectOfType<PumpkinEmissionLerpScript>().orangePumpkinMat;
        // The emission colour is read before any task runs, so a change to the shared material can
        // be seen at index 3.
        Color glow = pumpkin.GetColor("_EmissionColor");
        Assert.Equal("Hide grandma's matches", toddler.UIHandler.currentTaskText.text);
        // At index 3 the toddler's task moves on to the oven, and the granny carries a tray: two
        // children in her left hand and IsHoldingTray set.
        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 3, 30f);
        Assert.Equal("Unplug the oven", toddler.UIHandler.currentTaskText.text);
        Assert.Equal("0/1", toddler.UIHandler.taskTrackerText.text);
        Assert.Equal(2, hand.childCount);
        Assert.True(granny.animator.GetBool("IsHoldingTray"));
        Assert.NotEqual(glow, pumpkin.GetColor("_EmissionColor"));

        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 4, 20f);
        // The extra 0.1 s lets the tray leave the hand after index 4, when the oven timer starts.
        GameHost.Wait(0.1f);
        Assert.Equal(0, hand.childCount);
        Assert.StartsWith("Oven timer: ", level.ovenText.text);
        // The oven text turns green by index 7 and is hidden at 8, when the dungeon door plays. At
        // 10 the plate shows six cookies, the gate is open, and the demon hunts the toddler with
        // canKill set.
        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 7, 40f);
        Assert.Equal(Color.green, level.ovenText.color);
        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 8, 20f);
        Assert.False(level.ovenText.gameObject.activeSelf);
        Assert.Equal("DungeonDoor", level.door.lastPlayed);
        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 10, 30f);
        Assert.Equal(6, level.endGameCookies.GetChild(0).Cast<Transform>().Count(c => c.gameObject.activeSelf));
        Assert.True(level.gate.GetBool("Open"));
        DemonAI demon = Object.FindObjectOfType<DemonAI>();
        Assert.Equal(TaskType.Toddler, demon.TargetType);
        Assert.True(demon.canKill);

        GameRun.WaitUntil(() => toddler.health.IsDead, 30f);
        Assert.Equal("Granny wins!", GameEndManager.instance.whoWonText.text);
        GameRun.NoExceptions();
    }

    [Fact]
    public void Level4CookiesLostInFallsSendTheDemonAfterTheGranny()
    {
        Player granny = HostAsGranny(4);
        HalloweenLevel4Controller level = HalloweenLevel4Controller.instance;
        DoGrannyTasksUntil(6);
        // Index 7 is reached without a task from the test, so the test waits for it. The task done
        // next comes before the first tray spawned by Task (8) is picked up by name.
        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 7, 20f);
        DoGrannyTask();
        CookingTray first = TaskManager.instance.GrannyTaskParent.Find("Task (8)").GetComponent<Task>().spawnedTasks[0].GetComponent<CookingTray>();
        DoGrannyTask(first.name);
        // Each fall unpins the granny's puppet, and the 2.5 s wait lets her recover. Two falls
        // leave 2 of the 6 cookies the level 4 test without falls ends with.
        for (int fall = 0; fall < 2; fall++)
        {
            granny.puppet.SetState(BehaviourPuppet.State.Unpinned);
            GameHost.Wait(2.5f);
        }
        Assert.Equal(2, first.amountOfCookies);
        Assert.Equal(2, first.cookieHolder.Cast<Transform>().Count(c => c.gameObject.activeSelf));

        DoGrannyTasksUntil(10);
        // The plate mirrors the two surviving cookies. With the cookies short, the demon turns on
        // the granny, and her first loss of health equals exactly one biteDamage.
        Assert.Equal(2, level.endGameCookies.GetChild(0).Cast<Transform>().Count(c => c.gameObject.activeSelf));
        DemonAI demon = Object.FindObjectOfType<DemonAI>();
        Assert.Equal(TaskType.Granny, demon.TargetType);
        GameRun.WaitUntil(() => granny.health.CurrentHealth < granny.health.MaxHealth, 10f);
        Assert.Equal(granny.health.MaxHealth - demon.biteDamage, granny.health.CurrentHealth);
    }

    [Fact]
    public void Level4ReplayedWithFewerCookiesShowsOnlyTheCookiesOfTheSecondRound()
    {
        Player granny = HostAsGranny(4);
        // The plate is found once before both rounds, so the final count also checks that the same
        // plate survives the replay.
        Transform plate = HalloweenLevel4Controller.instance.endGameCookies.GetChild(0);
        for (int round = 0; round < 2; round++)
        {
            DoGrannyTasksUntil(6);
            GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 7, 20f);
            DoGrannyTask();
            DoGrannyTask(TaskManager.instance.GrannyTaskParent.Find("Task (8)").GetComponent<Task>().spawnedTasks[0].name);
            // Round 0 has no falls and must show all 6 cookies; round 1 has two falls and must
            // show only 2, not cookies carried over from round 0.
            for (int fall = 0; fall < 2 * round; fall++)
            {
                granny.puppet.SetState(BehaviourPuppet.State.Unpinned);
                GameHost.Wait(2.5f);
            }
            DoGrannyTasksUntil(10);
            Assert.Equal(round == 0 ? 6 : 2, plate.Cast<Transform>().Count(c => c.gameObject.activeSelf));
            if (round == 0)
            {
                // Killing the toddler ends round 0. The replay is clicked a frame later, and the
                // next round starts only after the fade screen has gone plus 1.2 s.
                Toddler.health.TakeDamage(granny.name, 1000f, "", "");
                GameHost.Frame();
                GameHost.Click("ReplayButton");
                GameRun.WaitUntil(() => !GameStartManager.instance.fadeScreen.gameObject.activeSelf, 20f);
                GameHost.Wait(1.2f);
            }
        }
        GameRun.NoExceptions();
    }

    [Fact]
    public void Level4OvenLeftOnCatchesFire()
    {
        Player granny = HostAsGranny(4);
        HalloweenLevel4Controller level = HalloweenLevel4Controller.instance;
        DoGrannyTasksUntil(4);
        // Oven left on after index 4: the timer text turns red within overStartTimer plus 21 s.
        // The fire follows within 11 s more, at spawnTR, hiding the oven text and replacing the
        // granny's task text.
        GameRun.WaitUntil(() => level.ovenText.color == Color.red, level.overStartTimer + 21f);
        Assert.Equal(0, FireManager.currentAmountOfFires);
        GameRun.WaitUntil(() => FireManager.currentAmountOfFires == 1, 11f);
        Assert.False(level.ovenText.gameObject.activeSelf);
        Assert.Equal(level.spawnTR.position, FireManager.fireList.Values.First().transform.position);
        Assert.StartsWith("THE OVEN IS ON FIRE!", granny.UIHandler.currentTaskText.text);
        GameRun.NoExceptions();
    }

    [Fact]
    public void Level4FireSpreadsOverTheGarlandsAndAHundredFiresBurnTheHouseDown()
    {
        GameRun.SinglePlayer(4);
        HalloweenLevel4Controller level = HalloweenLevel4Controller.instance;
        // Starts the fire consequence directly on the host instead of through the oven.
        level.CmdStartFireConsequence();
        GameRun.WaitUntil(() => FireManager.currentAmountOfFires >= 10, 30f);
        Transform garlands = FireManager.instance.transform;
        // Every fire after the first burns on a garland, parented two levels below FireManager's
        // transform.
        Assert.All(FireManager.fireList.Values.Skip(1), f => Assert.Same(garlands, f.transform.parent.parent));
        Assert.False(GameEndManager.instance.isOnEndScreen);

        GameRun.WaitUntil(() => GameEndManager.instance.isOnEndScreen, 90f);
        // The match ends exactly when the fire count reaches fireAmountThreshhold. The grandson
        // wins, and the skin unlock is saved to PlayerPrefs and shown.
        Assert.Equal(FireManager.fireAmountThreshhold, FireManager.currentAmountOfFires);
        Assert.Equal("Grandson wins!", GameEndManager.instance.whoWonText.text);
        Assert.Equal(1, PlayerPrefs.GetInt("VenDollSkin"));
        Assert.True(level.skinUnlockedText.activeSelf);
        GameRun.NoExceptions();
    }
}
