/*
 * Drives whole matches through GameHost and the Steam lobby helpers, and asserts on the objects
 * the managers expose. Lobby and LoadedIn split a lobby start in two so a test can inspect the
 * waiting screen between them. Lobby leaves the other member marked as not loaded in. LoadedIn
 * then flips that flag and waits for the fade to clear. RestartSinglePlayer starts the host again
 * on the same PlayerPrefs file, so settings saved earlier in a test are read back on the next
 * start.
 */
using System.Linq;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The match jobs: start gate, tasks, end and replay, escape menu, key bindings, chat, HUD
/// and local or remote copies, in single player and in a lobby with another member.</summary>
public class MatchTests
{
    /// <summary>Hosts a lobby with a friend on the other side who has not loaded in yet, votes for the
    /// level and readies up; returns once the level is loaded and waiting.</summary>
    static CSteamID Lobby(int level, string side)
    {
        GameRun.Start();
        GameHost.Click("HostPublicButton");
        GameHost.Wait(0.1f);
        CSteamID lobby = GSimSteamLobby.instance.LobbyID;
        // The member is added only after the host's lobby exists, because joining needs its
        // LobbyID.
        CSteamID friend = SteamStandIn.AddUser("Friend");
        SteamStandIn.JoinAs(friend, lobby);
        // One frame lets the join take effect before the member's data is written.
        GameHost.Frame();
        // The member takes the opposite character: a host playing Granny gets a Toddler member,
        // and any other side gets a Granny member.
        SteamStandIn.SetMemberDataAs(friend, lobby, "CharacterType", side == "Granny" ? "Toddler" : "Granny");
        SteamStandIn.SetMemberDataAs(friend, lobby, "ready", "true");
        // loadedIn stays false, so the level holds at its start gate until LoadedIn sets it.
        SteamStandIn.SetMemberDataAs(friend, lobby, "loadedIn", "false");
        GameHost.Click(side + "Button");
        GameHost.Click("Level Button (" + level + ")");
        GameHost.Click("ReadyButton");
        // Four seconds covers the scene load, and the assert fails the test early if the voted
        // level is not the active scene.
        GameHost.Wait(4f);
        Assert.Equal(level, SceneManager.GetActiveScene().buildIndex);
        return friend;
    }

    /// <summary>
    /// Marks the member as loaded in, waits up to ten seconds for the fade screen to go, then waits
    /// 1.2 seconds more before returning the local player.
    /// </summary>
    static Player LoadedIn(CSteamID friend)
    {
        SteamStandIn.SetMemberDataAs(friend, GSimSteamLobby.instance.LobbyID, "loadedIn", "true");
        GameRun.WaitUntil(() => !GameStartManager.instance.fadeScreen.gameObject.activeSelf, 10f);
        GameHost.Wait(1.2f);
        return GameManager.GetLocalPlayer();
    }

    /// <summary>
    /// Reads a TextMeshPro label by object name; if the object is missing, GameObject.Find returns
    /// null and the GetComponent call throws NullReferenceException.
    /// </summary>
    static string Text(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

    static Player RestartSinglePlayer()
    {
        // Starting again on PlayerPrefs.FilePath reloads the preferences saved earlier in the
        // test, which is how the settings and binding tests check persistence.
        GameHost.Start(PlayerPrefs.FilePath);
        GameHost.Click("SinglePlayerButton");
        GameHost.Click("Level Button (1)");
        // Eight seconds covers the load and the start fade of a single-player level.
        GameHost.Wait(8f);
        return GameManager.GetLocalPlayer();
    }

    [Fact]
    public void StartWaitsBehindTheFadeUntilEveryMemberHasLoadedIn()
    {
        // The member is not loaded in, so every check before LoadedIn sees the gate closed.
        CSteamID friend = Lobby(1, "Toddler");
        Player me = GameManager.GetLocalPlayer();
        // Each child of waitingText's first child is a row: the host is expected first and ready,
        // the member second and not ready, and the third row's dot hidden because nobody fills it.
        Transform rows = GameStartManager.instance.waitingText.transform.GetChild(0);
        Assert.Equal("Player", rows.GetChild(0).GetComponent<TextMeshProUGUI>().text);
        Assert.True(rows.GetChild(0).Find("ReadyImage").GetChild(0).GetComponent<Image>().enabled);
        Assert.Equal("Friend", rows.GetChild(1).GetComponent<TextMeshProUGUI>().text);
        Assert.True(rows.GetChild(1).Find("NotReadyImage").GetChild(0).GetComponent<Image>().enabled);
        Assert.False(rows.GetChild(2).Find("BlackDot").GetComponent<Image>().enabled);
        // Two readings a second apart must differ, so the waiting text animates while keeping its
        // fixed prefix.
        string dots = Text("WaitingText");
        GameHost.Wait(1f);
        Assert.NotEqual(dots, Text("WaitingText"));
        Assert.StartsWith("Waiting for players to connect", Text("WaitingText"));
        Assert.True(GameStartManager.instance.fadeScreen.gameObject.activeSelf);
        // While waiting, the local player can't move, and both the player's own canvas and the
        // clock canvas stay hidden.
        Assert.False(me.UCTP.canMove);
        Assert.False(me.GetComponentInChildren<Canvas>().enabled);
        Assert.False(GameObject.Find("ClockCanvas").GetComponent<Canvas>().enabled);

        // Once the member is loaded in, the gate lifts and each of the checks above flips.
        me = LoadedIn(friend);
        Assert.False(GameStartManager.instance.waitingText.activeSelf);
        Assert.True(me.UCTP.canMove);
        Assert.True(me.GetComponentInChildren<Canvas>().enabled);
        Assert.True(GameObject.Find("ClockCanvas").GetComponent<Canvas>().enabled);
        GameRun.NoExceptions();
    }

    [Fact]
    public void HostGetsTheEndGameButtonAfterThirtyFailedChecks()
    {
        // Nobody ever loads in here, so every check of the start gate fails.
        Lobby(1, "Granny");
        // The 28 and 3 second waits bracket when the button appears: still hidden 28 seconds after
        // the level came up, shown by 31, which the test name ties to thirty failed checks.
        GameHost.Wait(28f);
        Assert.False(GameStartManager.instance.endGameButton.activeSelf);
        GameHost.Wait(3f);
        Assert.True(GameStartManager.instance.endGameButton.activeSelf);
        Assert.True(Cursor.visible);

        GameHost.Click("EndGameButton");
        GameHost.Wait(0.5f);
        // Ending the game returns to scene 0, and the lobby is expected to keep one member once
        // the host has gone.
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(1, SteamMatchmaking.GetNumLobbyMembers(GSimSteamLobby.instance.LobbyID));
    }

    [Fact]
    public void HoldingInteractFillsTheBarAndCompletesOnlyTheOwnSidesTimedTask()
    {
        Player toddler = GameRun.SinglePlayer(1);
        Task first = TaskManager.instance.ToddlerTaskParent.GetChild(0).GetComponent<Task>();
        // The first toddler task spawns two objects, placed at x = -8 and x = 8, matching the 0/2
        // tracker.
        Assert.Equal(new[] { -8f, 8f }, first.spawnedTasks.Select(t => t.transform.position.x).OrderBy(x => x));
        Assert.Equal("Find grandma's hidden things", toddler.UIHandler.currentTaskText.text);
        Assert.Equal("0/2", toddler.UIHandler.taskTrackerText.text);

        // The granny's task is tried first: holding interact at it as the toddler shows no
        // progress UI and no prompt.
        TaskObject granny = (TaskObject)GameRun.CurrentTask(TaskType.Granny);
        GameHost.GoTo(granny.name);
        GameHost.Hold(KeyCode.E, 1f);
        Assert.False(granny.ui.activeSelf);
        Assert.Equal("", toddler.UIHandler.interactionText.text);

        TaskObject task = (TaskObject)GameRun.CurrentTask(TaskType.Toddler);
        GameHost.GoTo(task.name);
        // One second of holding fills half the bar, so this task takes two seconds of holding.
        GameHost.Hold(KeyCode.E, 1f);
        Assert.True(task.ui.activeSelf);
        Assert.Equal(0.5f, task.ui.transform.Find("TaskProgressBar").localScale.x, 2);
        // After 1.2 seconds without the key the bar's UI hides but the progress is kept: 1 + 0.9 =
        // 1.9 seconds is still short of two, so the object stays; 0.2 more brings it to 2.1 and
        // completes it.
        GameHost.Wait(1.2f);
        Assert.False(task.ui.activeSelf);
        GameHost.Hold(KeyCode.E, 0.9f);
        Assert.True(task.gameObject.activeSelf);
        GameHost.Hold(KeyCode.E, 0.2f);
        Assert.False(task.gameObject.activeSelf);
        Assert.Equal("1/2", toddler.UIHandler.taskTrackerText.text);
        // One of two objects is done, so ToddlerTaskIndex stays at 0 until the task's last object
        // is finished.
        Assert.Equal(0, TaskManager.instance.ToddlerTaskIndex);

        // In single player, Return neither opens the chat nor starts typing.
        GameHost.Press(KeyCode.Return);
        Assert.False(Chat.instance.canvas.activeSelf);
        Assert.False(Chat.instance.IsTyping);
    }

    [Fact]
    public void GrannyTasksAdvanceInTurnAndTheLastOneWinsForTheGranny()
    {
        Player granny = GameRun.LobbyMatch(1, "Granny", "Friend Toddler");
        Assert.Equal("Tidy up the house", granny.UIHandler.currentTaskText.text);
        // Each Do finishes one part of the current task; "Tidy up the house" has two, so the
        // second Do moves the index to 1 and the tracker to the next task's 0/1.
        GameRun.Do(GameRun.CurrentTask(TaskType.Granny));
        Assert.Equal("1/2", granny.UIHandler.taskTrackerText.text);
        GameRun.Do(GameRun.CurrentTask(TaskType.Granny));
        Assert.Equal(1, TaskManager.instance.GrannyTaskIndex);
        Assert.Equal("Take your pills", granny.UIHandler.currentTaskText.text);
        Assert.Equal("0/1", granny.UIHandler.taskTrackerText.text);
        Assert.False(GameEndManager.instance.isOnEndScreen);

        // The last task is finished by walking to it and pressing interact once, and that alone is
        // expected to end the match.
        GameHost.GoTo(GameRun.CurrentTask(TaskType.Granny).Tr.name);
        GameHost.Press(KeyCode.E);
        Assert.Equal("Granny wins!", GameEndManager.instance.whoWonText.text);
        Assert.True(GameEndManager.instance.isOnEndScreen);
        // The toddler index is still 0, so this win comes from the granny's own tasks.
        Assert.Equal(0, TaskManager.instance.ToddlerTaskIndex);
        Assert.False(granny.UCTP.enabled);
        GameRun.NoExceptions();
    }

    [Fact]
    public void Level5DementiaBottlesComeBetweenTheGrannysTasks()
    {
        Player granny = LoadedIn(Lobby(5, "Granny"));
        // Level 5 has three objects flagged IsDementia, and their colliders stay off until a
        // granny task is finished.
        ITaskObject[] bottles = GameManager.taskObjects.Values.Where(t => t.IsDementia).ToArray();
        Assert.Equal(3, bottles.Length);
        Assert.All(bottles, b => Assert.False(b.Tr.GetComponent<Collider>().enabled));

        // Finishing the first granny task switches the text to the dementia task and enables all
        // three colliders, while GrannyTaskIndex is still 0.
        GameRun.Do(GameRun.CurrentTask(TaskType.Granny));
        Assert.Equal(TextManager.DementiaTaskText, granny.UIHandler.currentTaskText.text);
        Assert.Equal("0/1", granny.UIHandler.taskTrackerText.text);
        Assert.Equal(0, TaskManager.instance.GrannyTaskIndex);
        Assert.All(bottles, b => Assert.True(b.Tr.GetComponent<Collider>().enabled));

        // Using any one bottle advances the index to 1 and turns the other bottles' colliders off
        // until the next task ends.
        GameRun.Do(bottles[0]);
        Assert.Equal(1, TaskManager.instance.GrannyTaskIndex);
        Assert.Equal("Lift the weights", granny.UIHandler.currentTaskText.text);
        Assert.False(bottles[1].Tr.GetComponent<Collider>().enabled);
        // The weights take two Do calls; after them the dementia text and the colliders come back,
        // while the bottle already used stays inactive.
        GameRun.Do(GameRun.CurrentTask(TaskType.Granny));
        GameRun.Do(GameRun.CurrentTask(TaskType.Granny));
        Assert.Equal(TextManager.DementiaTaskText, granny.UIHandler.currentTaskText.text);
        Assert.True(bottles[1].Tr.GetComponent<Collider>().enabled);
        Assert.False(bottles[0].Tr.gameObject.activeSelf);
    }

    [Fact]
    public void RandomOrderShufflesTheGrannysTasks()
    {
        GameRun.SinglePlayer(2);
        // Seeds 0 to 7 each rerun OnGameStarted, and the sorted distinct first tasks must be
        // exactly these two, so both orders have to come up among the eight seeds.
        string[] firsts = Enumerable.Range(0, 8).Select(seed =>
        {
            // Seeding Unity's Random before each call makes every draw repeatable from run to run.
            Random.InitState(seed);
            TaskManager.instance.OnGameStarted();
            return TaskManager.instance.CurrentGrannyTask.taskDescription;
        }).Distinct().OrderBy(d => d).ToArray();
        Assert.Equal(new[] { "Fetch your lantern", "Light the candles" }, firsts);
    }

    [Fact]
    public void CandlesLightAndTheLanternGoesIntoTheGrannysHand()
    {
        Player granny = GameRun.LobbyMatch(2, "Granny", "Friend Toddler");
        LanternTask lantern = Object.FindObjectOfType<LanternTask>();
        // Level 2 draws whether the candles or the lantern come first; the lantern stays in her hand.
        for (int index = 0; index < 2; index++)
        {
            Assert.Equal(TaskManager.instance.CurrentGrannyTask.taskDescription, granny.UIHandler.currentTaskText.text);
            ITaskObject task = GameRun.CurrentTask(TaskType.Granny);
            GameRun.Do(task);
            // After the first candle, its light is on, p is off, its collider is off and the
            // tracker reads 1/2; the second candle is then done within the same pass.
            if (task is CandleTask candle)
            {
                Assert.True(candle.light.gameObject.activeSelf);
                Assert.False(candle.p.gameObject.activeSelf);
                Assert.False(candle.GetComponent<Collider>().enabled);
                Assert.Equal("1/2", granny.UIHandler.taskTrackerText.text);
                GameRun.Do(GameRun.CurrentTask(TaskType.Granny));
            }
        }
        // With both tasks done, the lantern shares the left hand's parent, stays active, the
        // animator's IsHoldingLantern flag is set, and the granny has won.
        Assert.Same(granny.HoldableItemManager.leftHand.parent, lantern.transform.parent);
        Assert.True(lantern.gameObject.activeSelf);
        Assert.True(granny.animator.GetBool("IsHoldingLantern"));
        Assert.Equal("Granny wins!", GameEndManager.instance.whoWonText.text);
        GameRun.NoExceptions();
    }

    [Fact]
    public void AllToddlersEscapedWinThenReplayResetsTheRoundAndExitLeaves()
    {
        Player me = GameRun.LobbyMatch(1, "Toddler", "Friend Toddler", "Gran Granny");
        Player other = GameRun.Remote(TaskType.Toddler);
        GameRun.Do(GameRun.CurrentTask(TaskType.Toddler));
        // StartPos is saved now to compare against the position after the replay.
        Vector3 start = me.StartPos;
        // One toddler escaping is not enough; the end screen waits until the other toddler escapes
        // too.
        me.Escape();
        GameHost.Frame();
        Assert.True(me.HasEscaped);
        Assert.False(GameEndManager.instance.isOnEndScreen);
        other.Escape();
        GameHost.Frame();
        Assert.Equal("Grandson wins!", GameEndManager.instance.whoWonText.text);
        Assert.False(me.UCTP.enabled);
        Assert.True(Cursor.visible);

        // Replay clears the round at once: the end canvas hides, the escape flag resets,
        // taskObjects empties and the fade screen shows again.
        GameHost.Click("ReplayButton");
        Assert.False(GameEndManager.instance.canvas.activeSelf);
        Assert.False(me.HasEscaped);
        Assert.Empty(GameManager.taskObjects);
        Assert.True(GameStartManager.instance.fadeScreen.gameObject.activeSelf);
        // After eight seconds the round is rebuilt: six task objects besides keys, the tracker at
        // 0/2, and the character back within half a unit of StartPos.
        GameHost.Wait(8f);
        Assert.True(me.UCTP.canMove);
        Assert.Equal(6, GameManager.taskObjects.Values.Count(t => !(t is ToddlerKey)));
        Assert.Equal("0/2", me.UIHandler.taskTrackerText.text);
        Assert.True(Vector3.Distance(start, me.CharacterMeleeDemo.transform.position) < 0.5f);

        // Both toddlers escape again to reach the end screen, where ExitButton returns to scene 0
        // and empties playersList.
        me.Escape();
        other.Escape();
        GameHost.Frame();
        GameHost.Click("ExitButton");
        GameHost.Wait(0.5f);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.Empty(GameManager.playersList);
    }

    [Fact]
    public void EscapeMenuPausesAndItsSettingsComeBackOnTheNextStart()
    {
        Player me = GameRun.SinglePlayer(1);
        // Escape opens the menu, stops movement and shows the cursor.
        GameHost.Press(KeyCode.Escape);
        Assert.NotNull(GameObject.Find("EscapeMenuHolder"));
        Assert.False(me.UCTP.canMove);
        Assert.True(Cursor.visible);
        GameHost.Click("SettingsButton");
        // Settings changed here: invert X, the language toggle, master audio at 0.3 and music at
        // 0.2.
        GameHost.Click("ToggleX");
        GameHost.Click("LanguageToggle");
        GameHost.Slide("MasterAudioHolder", 0.3f);
        GameHost.Slide("MusicAudio", 0.2f);
        // With the language toggle on, the kicking prompt is expected to read this wording right
        // away.
        Assert.Equal("Press E to launch that little kid", TextManager.KickingText);
        // A second Escape closes the menu and gives movement back.
        GameHost.Press(KeyCode.Escape);
        Assert.Null(GameObject.Find("EscapeMenuHolder"));
        Assert.True(me.UCTP.canMove);
        GameHost.Press(KeyCode.Escape);
        // Leaving the match goes through a confirmation YesButton.
        GameHost.Click("ExitGameButton");
        GameHost.Click("YesButton");
        GameHost.Wait(0.5f);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);

        // After the restart each setting is expected back: the filter, both toggles on, the
        // listener volume at 0.3 and the music source at 0.2, to three decimal places.
        RestartSinglePlayer();
        Assert.True(TextManager.LanguageFilter);
        Assert.True(EscapeMenu.instance.transform.GetChild(0).Find("MouseSettingsHolder/LanguageToggle").GetComponent<Toggle>().isOn);
        Assert.Equal(0.3f, AudioListener.volume, 3);
        Assert.Equal(0.2f, GenericAudioPlayer.instance.GetComponent<AudioSource>().volume, 3);
        Assert.True(EscapeMenu.instance.transform.GetChild(0).Find("MouseSettingsHolder/InvertMouseText/ToggleX").GetComponent<Toggle>().isOn);
    }

    [Fact]
    public void RebindingTakesTheNextKeyAndTheGameUsesItUntilReset()
    {
        Player me = GameRun.SinglePlayer(1);
        GameHost.Press(KeyCode.Escape);
        GameHost.Click("KeyBindingsButton");
        Assert.Equal("E", GameObject.Find("InteractKeyButton").GetComponentInChildren<Text>().text);
        // After the button is clicked, the next key pressed becomes the binding, and its label
        // shows the key name.
        GameHost.Click("InteractKeyButton");
        GameHost.Press(KeyCode.F);
        Assert.Equal("F", GameObject.Find("InteractKeyButton").GetComponentInChildren<Text>().text);
        // Escape closes the menu here and is not taken as a binding, since the button already took
        // F.
        GameHost.Press(KeyCode.Escape);
        Assert.Equal(KeyCode.F, KeyBindings.InteractKey);
        Assert.Equal("Press F to interact", TextManager.InteractText);
        TaskObject task = (TaskObject)GameRun.CurrentTask(TaskType.Toddler);
        GameHost.GoTo(task.name);
        // Holding E for 2.5 seconds leaves the task in place, while the same hold on F finishes
        // it, so the game reads the new binding.
        GameHost.Hold(KeyCode.E, 2.5f);
        Assert.True(task.gameObject.activeSelf);
        GameHost.Hold(KeyCode.F, 2.5f);
        Assert.False(task.gameObject.activeSelf);

        // The binding survives a restart, and ResetKeyBindingsButton sets both the label and
        // KeyBindings.InteractKey back to E.
        RestartSinglePlayer();
        GameHost.Press(KeyCode.Escape);
        GameHost.Click("KeyBindingsButton");
        Assert.Equal("F", GameObject.Find("InteractKeyButton").GetComponentInChildren<Text>().text);
        GameHost.Click("ResetKeyBindingsButton");
        Assert.Equal("E", GameObject.Find("InteractKeyButton").GetComponentInChildren<Text>().text);
        Assert.Equal(KeyCode.E, KeyBindings.InteractKey);
        GameRun.NoExceptions();
    }

    [Fact]
    public void ResetInTheMatchGivesTheCharacterBackItsDefaultCrouchKey()
    {
        Player me = GameRun.SinglePlayer(1);
        GameHost.Press(KeyCode.Escape);
        GameHost.Click("KeyBindingsButton");
        GameHost.Click("CrouchKeyButton");
        GameHost.Press(KeyCode.X);
        // X is bound and then reset within the same session, so the character controller must also
        // drop X.
        GameHost.Click("ResetKeyBindingsButton");
        GameHost.Press(KeyCode.Escape);

        // Each key is held for one frame before the check: X must not crouch, while the default C
        // must.
        Input.SetKey(KeyCode.X, true);
        GameHost.Frame();
        Assert.False(me.UCTP.state.crouch);
        Input.SetKey(KeyCode.X, false);
        Input.SetKey(KeyCode.C, true);
        GameHost.Frame();
        Assert.True(me.UCTP.state.crouch);
        Input.SetKey(KeyCode.C, false);
    }

    [Fact]
    public void ChatShowsSentLinesOnTopKeepsSixAndFadesWhenIdle()
    {
        Player me = GameRun.LobbyMatch(1, "Toddler", "Friend Granny");
        Chat chat = Chat.instance;
        // In a lobby match the chat canvas is active from the start.
        Assert.True(chat.canvas.activeSelf);
        // Return focuses the input, freezes movement and shows the panel at full alpha.
        GameHost.Press(KeyCode.Return);
        Assert.True(chat.inputfield.isFocused);
        Assert.False(me.UCTP.canMove);
        Assert.Equal(1f, chat.panel.alpha);
        GameHost.Type("hello");
        // The sent line appears as name, colon, text in the top child.
        Assert.Equal("Player: hello", chat.textHolder.GetChild(0).GetComponent<TextMeshProUGUI>().text);
        // Return again gives movement back and sets the panel's alpha to 0.
        GameHost.Press(KeyCode.Return);
        Assert.True(me.UCTP.canMove);
        Assert.Equal(0f, chat.panel.alpha);

        for (int i = 0; i < 6; i++)
        {
            GameHost.Press(KeyCode.Return);
            GameHost.Type("line " + i);
            GameHost.Press(KeyCode.Return);
        }
        Assert.Equal(6, chat.textHolder.childCount);
        Assert.Equal("Player: line 5", chat.textHolder.GetChild(0).GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Player: line 0", chat.textHolder.GetChild(5).GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void HudFollowsHealthThrowPowerEnergyKeysAndTheClock()
    {
        Player me = GameRun.SinglePlayer(1);
        Player granny = GameRun.AiGranny;
        // The bar's first child is named after the AI granny, whom the health title names.
        Transform bar = GameObject.Find("HealthBarHolder").transform.GetChild(0);
        Assert.Equal(granny.name, bar.name);
        Assert.Equal("Granny's Health", Text("HealthTitleText"));
        string clock = Text("TimeText");
        // 60 damage from 300 leaves 240, so the green bar is 240 / 300 = 0.8, while the red bar
        // still trails between 0.8 and 1 after a second.
        granny.health.TakeDamage(me.name, 60f, "Untagged", "Rock");
        GameHost.Wait(1f);
        Assert.Equal("240", Text("HealthText"));
        Assert.Equal(0.8f, bar.GetChild(0).Find("GreenHealthBar").localScale.x, 3);
        float red = bar.GetChild(0).Find("RedHealthBar").localScale.x;
        Assert.True(red > 0.8f && red < 1f);
        // The clock text changed during that second.
        Assert.NotEqual(clock, Text("TimeText"));

        GameObject rock = Object.Instantiate(ItemPrefabs.Rock, new Vector3(0, 0.2f, -10), Quaternion.identity);
        // Spawned on the server, with one frame to register before the player walks to it.
        NetworkServer.Spawn(rock);
        GameHost.Frame();
        GameHost.GoTo(rock.name);
        GameHost.Press(KeyCode.E);
        // Holding the mouse half a second shows the power bar with its green part over 0.3; two
        // frames after release the bar hides and the throw has used energy.
        Input.SetKey(KeyCode.Mouse0, true);
        GameHost.Wait(0.5f);
        Assert.True(me.UIHandler.playersPowerBar.activeSelf);
        Assert.True(me.UIHandler.playersPowerBar.transform.Find("GreenBar").localScale.x > 0.3f);
        Input.SetKey(KeyCode.Mouse0, false);
        GameHost.Frame();
        GameHost.Frame();
        Assert.False(me.UIHandler.playersPowerBar.activeSelf);
        Assert.True(me.energy.PlayersEnergy < 100f);
        // The text is a frame behind the energy that keeps coming back.
        Assert.InRange(int.Parse(Text("EnergyText")), me.energy.PlayersEnergy - 1f, me.energy.PlayersEnergy + 0.5f);

        // Picking up a key counts it in keysText and hides the key object.
        GameObject key = Object.Instantiate(ItemPrefabs.ToddlerKey, new Vector3(3, 0.1f, -10), Quaternion.identity);
        NetworkServer.Spawn(key);
        GameHost.Frame();
        GameHost.GoTo(key.name);
        GameHost.Press(KeyCode.E);
        Assert.Equal("Keys: 1", me.UIHandler.keysText.text);
        Assert.False(key.activeSelf);
        GameRun.NoExceptions();
    }

    [Fact]
    public void OnlyTheLocalCopyRunsItsCameraAndInput()
    {
        Player me = GameRun.LobbyMatch(1, "Toddler", "Friend Toddler", "Gran Granny");
        Player other = GameRun.Remote(TaskType.Toddler);
        // Both remote copies, the other toddler and the granny, must have their camera object and
        // canvas off and must not report IsLocalPlayer.
        foreach (Player remote in new[] { other, GameRun.Remote(TaskType.Granny) })
        {
            Assert.False(remote.cam.gameObject.activeSelf);
            Assert.False(remote.transform.Find("Canvas").gameObject.activeSelf);
            Assert.False(remote.UCTP.IsLocalPlayer);
        }
        Assert.True(me.UCTP.IsLocalPlayer);
        // The local controller steers by the player's own camera transform.
        Assert.Same(me.cam.transform, me.UCTP.cam);

        Vector3 mine = me.CharacterMeleeDemo.transform.position;
        Vector3 theirs = other.CharacterMeleeDemo.transform.position;
        // Holding W for a second moves only the local character, by more than a unit; the remote
        // toddler's position stays exactly equal.
        GameHost.Hold(KeyCode.W, 1f);
        Assert.True(Vector3.Distance(mine, me.CharacterMeleeDemo.transform.position) > 1f);
        Assert.Equal(theirs, other.CharacterMeleeDemo.transform.position);
    }
}
