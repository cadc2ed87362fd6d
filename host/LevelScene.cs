/*
 * Registers level scenes 1 to 5, each built by Build(level) when loaded. Register first makes a
 * pooled audio source prefab while EngineLoop.BuildingPrefabs is set, then adds the scenes. Build
 * follows a fixed order: geometry first, then the shared managers and their UI. Next come the task
 * manager and the single-player grid. Last, LevelItems and the level's own builder both receive
 * the TaskManager that BuildTasks returns. Most UI is built inactive or disabled for its manager
 * to show later. MemberRow and AddTask are public helpers other scene builders can call.
 */
using GPUInstancer;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The level scenes 1 to 5, on one base: a walled floor with a lawn and a pond at the south end, the
/// match's managers (game, tasks, start and end, single player, escape menu, HUD health bars, sounds,
/// colliders, clock), start and reset points, then the items of the level (LevelItems) and each
/// level's own controllers.
/// </summary>
public static class LevelScene
{
    /// <summary>
    /// With Size 40 the walls sit at plus and minus 20 on x and z. The floor is Size - 4 = 36 deep,
    /// centred at z 2, so it spans z -16 to 20, and the lawn fills z -20 to -16.
    /// </summary>
    public const float Size = 40f;
    /// <summary>
    /// Built once in Register and shared by every level build afterwards.
    /// </summary>
    static GameObject audioSourcePrefab;

    public static void Register()
    {
        // The flag is set only while the pooled source is made and is cleared right after, so the
        // level builds run with it off.
        EngineLoop.BuildingPrefabs = true;
        audioSourcePrefab = Make.Object("PooledAudioSource");
        Make.Add<AudioSource>(audioSourcePrefab);
        EngineLoop.BuildingPrefabs = false;
        for (int level = 1; level <= 5; level++)
        {
            // A for loop shares one variable across all iterations. Without this copy, every
            // lambda would see the final value 6 instead of its own level.
            int index = level;
            SceneManager.AddScene(index, "Level" + index, () => Build(index));
        }
    }

    static GameObject Networked(string name, Transform parent = null)
    {
        GameObject go = Make.Object(name, parent);
        Make.Add<NetworkIdentity>(go);
        return go;
    }

    static void Build(int level)
    {
        // A box 1 high centred at y -0.5 puts the floor's top face at y 0, the height all spawn
        // points below are measured from.
        GameObject floor = Make.Box("Floor", null, new Vector3(0, -0.5f, 2), new Vector3(Size, 1, Size - 4), Layers.Ground);
        floor.tag = "Wood";
        // The garden at the south end, level with the floor, and its pond: a player who walks or falls
        // in is sent to the nearest reset point.
        Make.Box("Lawn", null, new Vector3(0, -0.5f, -18), new Vector3(Size, 1, 4), Layers.Ground).tag = "Grass";
        // The pond box spans y 0 to 2, x 6.5 to 9.5 and z -19.5 to -17.5, on the lawn. The
        // IgnoreRaycast layer keeps it from blocking raycasts.
        GameObject pond = Make.Box("Pond", null, new Vector3(8, 1, -18.5f), new Vector3(3, 2, 2), Layers.IgnoreRaycast);
        // As a trigger the pond lets players pass into it, raising trigger events instead of
        // colliding.
        pond.GetComponent<BoxCollider>().isTrigger = true;
        Make.Add<ResetOnPlayerEnter>(pond);
        // Each wall is 4 high, centred at y 2 so it stands on the floor top. The north and south
        // walls are 40 long at z plus and minus 20, the east and west walls 40 deep at x plus and
        // minus 20, so they overlap at the corners.
        Make.Box("WallNorth", null, new Vector3(0, 2, Size / 2), new Vector3(Size, 4, 1));
        Make.Box("WallSouth", null, new Vector3(0, 2, -Size / 2), new Vector3(Size, 4, 1));
        Make.Box("WallEast", null, new Vector3(Size / 2, 2, 0), new Vector3(1, 4, Size));
        Make.Box("WallWest", null, new Vector3(-Size / 2, 2, 0), new Vector3(1, 4, Size));
        // The pathfinding and GPU instancing managers are added with their default settings.
        Make.Add<AstarPath>(Make.Object("A*"));
        Make.Add<GPUInstancerPrefabManager>(Make.Object("GPUI Prefab Manager"));
        Make.Add<GPUInstancerDetailManager>(Make.Object("GPUI Detail Manager"));

        // Only GameManager here is networked; ColliderManager and TextManager get no
        // NetworkIdentity.
        Make.Add<GameManager>(Networked("GameManager"));
        Make.Add<ColliderManager>(Make.Object("ColliderManager"));
        Make.Add<TextManager>(Make.Object("TextManager"));
        BuildAudio();
        BuildStartPositions();
        BuildStart();
        BuildEnd();
        BuildHealthBars();
        BuildEscapeMenu();
        BuildClock();
        // The task manager is built after the other managers, and its return value is handed to
        // LevelItems and to the level builders below.
        TaskManager tasks = BuildTasks(level);

        GameObject single = Networked("SinglePlayerManager");
        Make.Add<SinglePlayerManager>(single, s => s.granny = PlayerPrefabs.Granny);
        Transform grid = Make.Object("Grid", single.transform).transform;
        Transform obstacles = Make.Object("Obstacles", single.transform).transform;
        // The four grid cells sit 10 apart on x, at -15, -5, 5 and 15, across the 40-wide floor;
        // one obstacle stands at z 10.
        for (int i = 0; i < 4; i++)
        {
            Make.Add<MeshRenderer>(Make.Object("GridCell" + i, grid, new Vector3(i * 10 - 15, 0, 0)));
        }
        Make.Add<MeshRenderer>(Make.Object("Obstacle", obstacles, new Vector3(0, 0, 10)));

        // Items are built before the level's own controllers. Levels 1 and 2 have no builder of
        // their own.
        LevelItems.Build(level, tasks);
        if (level == 3)
        {
            Level3Scene.Build(tasks);
        }
        else if (level == 4)
        {
            Level4Scene.Build(tasks);
        }
        else if (level == 5)
        {
            Level5Scene.Build(tasks);
        }
    }

    /// <summary>
    /// Fills every public field of a fresh AudioObject by reflection, chosen by field type. Floats
    /// become 1, an AudioClip becomes a clip named after the field, and an AudioClip[] becomes two
    /// clips with suffixes 1 and 2. For example, a clip-array field X gets X1 and X2. Fields of any
    /// other type keep their default.
    /// </summary>
    static void BuildAudio()
    {
        AudioObject sounds = ScriptableObject.CreateInstance<AudioObject>();
        foreach (System.Reflection.FieldInfo f in typeof(AudioObject).GetFields())
        {
            if (f.FieldType == typeof(float))
            {
                f.SetValue(sounds, 1f);
            }
            else if (f.FieldType == typeof(AudioClip))
            {
                f.SetValue(sounds, Make.Clip(f.Name));
            }
            else if (f.FieldType == typeof(AudioClip[]))
            {
                f.SetValue(sounds, new[] { Make.Clip(f.Name + "1"), Make.Clip(f.Name + "2") });
            }
        }
        GameObject player = Make.Object("GenericAudioPlayer");
        // The source loops, and its clip is assigned below only after the GenericAudioPlayer
        // exists, since backgroundMusic is set inside that component's callback.
        Make.Add<AudioSource>(player, a => a.loop = true);
        Make.Add<GenericAudioPlayer>(player, g =>
        {
            g.audioObject = sounds;
            g.backgroundMusic = Make.Clip("BackgroundMusic", 120f);
            g.poolAmount = 8;
            // The pool uses the single audioSourcePrefab made in Register.
            g.audioSourcePrefab = audioSourcePrefab;
        });
        // This line reads the clip back from the component, so the AudioSource plays the same clip
        // that GenericAudioPlayer holds.
        player.GetComponent<AudioSource>().clip = player.GetComponent<GenericAudioPlayer>().backgroundMusic;
    }

    static void BuildStartPositions()
    {
        Transform start = Make.Object("StartPositions").transform;
        Transform toddlers = Make.Object("ToddlerSpawnPoints", start).transform;
        Transform grannies = Make.Object("GrannySpawnPoints", start).transform;
        // The four toddler points run along z -14 (south) and the four granny points along z 14
        // (north), both at x -12, -10, -8 and -6.
        for (int i = 0; i < 4; i++)
        {
            Make.Object("ToddlerSpawnPoint" + i, toddlers, new Vector3(-12 + i * 2, 0.05f, -14));
            Make.Object("GrannySpawnPoint" + i, grannies, new Vector3(-12 + i * 2, 0.05f, 14));
        }
        Transform resets = Make.Object("CharacterResetPoints").transform;
        // Reset points stand in the four corners at plus and minus 14, each with a MeshRenderer.
        foreach (Vector3 p in new[] { new Vector3(-14, 0.05f, -14), new Vector3(14, 0.05f, -14), new Vector3(14, 0.05f, 14), new Vector3(-14, 0.05f, 14) })
        {
            Make.Add<MeshRenderer>(Make.Object("ResetPoint", resets, p));
        }
    }

    /// <summary>A lobby-member row, as the start screen and the lobby screen show them.</summary>
    public static void MemberRow(string name, Transform parent)
    {
        // The row is a text named name, holding a BlackDot image and two holders, ReadyImage and
        // NotReadyImage, each with Left and Right images.
        Transform row = Make.Text(name, parent).transform;
        Make.Image("BlackDot", row);
        foreach (string holder in new[] { "ReadyImage", "NotReadyImage" })
        {
            Transform t = Make.Ui(holder, row).transform;
            Make.Image("Left", t);
            Make.Image("Right", t);
        }
    }

    static void BuildStart()
    {
        GameObject go = Networked("GameStartManager");
        Transform canvas = Make.Add<Canvas>(Make.Ui("StartCanvas", go.transform)).transform;
        GameObject waiting = Make.Text("WaitingText", canvas, "Waiting for players to connect").gameObject;
        // The eight rows are children of the waiting text, so they are hidden whenever the text
        // object is hidden.
        Transform rows = Make.Ui("PlayerRows", waiting.transform).transform;
        for (int i = 0; i < 8; i++)
        {
            MemberRow("Row" + i, rows);
        }
        GameStartManager start = Make.Add<GameStartManager>(go);
        start.fadeScreen = Make.Image("FadeScreen", canvas);
        start.waitingText = waiting;
        // The button's target is start, so it is made after GameStartManager is added; the method
        // is named as a string and must match the component's method name.
        start.endGameButton = Make.Button("EndGameButton", canvas, start, "_OnEndGameButton").gameObject;
        start.fadeTimer = 3f;
        // The events are created here, so neither field is null when listeners are added or the
        // events are invoked.
        start.onGameStarted = new UnityEngine.Events.UnityEvent();
        start.onPlayersUnFrozen = new UnityEngine.Events.UnityEvent();
    }

    static void BuildEnd()
    {
        GameObject go = Networked("GameEndManager");
        GameEndManager end = Make.Add<GameEndManager>(go);
        GameObject canvas = Make.Add<Canvas>(Make.Ui("EndCanvas", go.transform)).gameObject;
        end.canvas = canvas;
        end.whoWonText = Make.Text("WhoWonText", canvas.transform);
        // Both buttons name their GameEndManager methods by string, so renaming those methods
        // breaks the link without a compile error.
        Make.Button("ReplayButton", canvas.transform, end, "OnReplayLevel");
        Make.Button("ExitButton", canvas.transform, end, "OnExitButton");
        // The end canvas starts inactive, while the GameEndManager on go stays active.
        canvas.SetActive(false);
    }

    static void BuildHealthBars()
    {
        GameObject menu = Make.Object("MenuManager");
        Make.Add<MenuManager>(menu);
        Transform holder = Make.Ui("HealthBarHolder", menu.transform).transform;
        // There are four bars, each with title and health texts (the latter showing 100) and green
        // and red images under an inner Bar. All start inactive.
        for (int i = 0; i < 4; i++)
        {
            GameObject bar = Make.Ui("HealthBar" + i, holder);
            Transform inner = Make.Ui("Bar", bar.transform).transform;
            Make.Text("HealthTitleText", inner);
            Make.Text("HealthText", inner, "100");
            Make.Image("GreenHealthBar", inner);
            Make.Image("RedHealthBar", inner);
            bar.SetActive(false);
        }
    }

    static void BuildEscapeMenu()
    {
        GameObject go = Networked("EscapeMenu");
        EscapeMenu menu = Make.Add<EscapeMenu>(go);
        GameObject holder = Make.Ui("EscapeMenuHolder", go.transform);
        Make.Image("BackgroundImage", holder.transform);
        Make.Button("CloseMenuButton", holder.transform, menu, "DisableEscapeMenu");

        Transform mouse = Make.Ui("MouseSettingsHolder", holder.transform).transform;
        Transform invert = Make.Text("InvertMouseText", mouse, "Invert mouse").transform;
        Toggle x = Make.Add<Toggle>(Make.Ui("ToggleX", invert));
        Toggle y = Make.Add<Toggle>(Make.Ui("ToggleY", invert));
        // Each toggle and the slider pass themselves as the argument to their menu method;
        // SetToDefault passes the slider instead.
        x.onValueChanged.AddPersistentListener(menu, "SetMouseX", x);
        y.onValueChanged.AddPersistentListener(menu, "SetMouseY", y);
        Transform sensitivity = Make.Ui("MouseSensitivitySlider", mouse).transform;
        // The sensitivity slider runs up to 5.
        Slider slider = Make.Add<Slider>(Make.Ui("Slider", sensitivity), s => s.maxValue = 5f);
        slider.onValueChanged.AddPersistentListener(menu, "MouseSensitivitySlider", slider);
        Toggle setDefault = Make.Add<Toggle>(Make.Ui("SetToDefault", sensitivity));
        setDefault.onValueChanged.AddPersistentListener(menu, "SetMouseSensitivityToDefault", slider);
        Toggle language = Make.Add<Toggle>(Make.Ui("LanguageToggle", mouse));
        language.onValueChanged.AddPersistentListener(menu, "SetLanguageFilter");

        Transform buttons = Make.Ui("ButtonHolder", holder.transform).transform;
        Make.Button("ResumeButton", buttons, menu, "DisableEscapeMenu");
        // The settings button only activates the mouse settings holder; nothing built here
        // deactivates it again.
        Make.Button("SettingsButton", buttons, mouse.gameObject, "SetActive", true);
        Make.Button("KeyBindingsButton", buttons, null, null);
        // The exit button has no target here; its click is wired afterwards to show the
        // confirmation text, whose Yes button calls QuitGame.
        Transform exit = Make.Button("ExitGameButton", buttons, null, null).transform;
        GameObject sure = Make.Text("AreYouSureText", exit, "Are you sure?").gameObject;
        exit.GetComponent<Button>().onClick.AddPersistentListener(sure, "SetActive", true);
        Make.Button("YesButton", sure.transform, menu, "QuitGame");
        // The music and master sliders are both named Slider but sit under different holders.
        menu.musicAudioSlider = Make.Add<Slider>(Make.Ui("Slider", Make.Ui("MusicAudio", buttons).transform));
        menu.musicAudioSlider.onValueChanged.AddPersistentListener(menu, "SetBackgroundMusicVolumeLevel");
        menu.masterAudioSlider = Make.Add<Slider>(Make.Ui("Slider", Make.Ui("MasterAudioHolder", buttons).transform));
        menu.masterAudioSlider.onValueChanged.AddPersistentListener(menu, "SetMasterVolumeLevel");

        GameObject bindings = Make.Ui("KeyBindingsHolder", holder.transform);
        // The key-bindings button was made without a listener because the bindings holder did not
        // exist yet. It is found again by name among the direct children of buttons, so renaming
        // it breaks this lookup.
        buttons.Find("KeyBindingsButton").GetComponent<Button>().onClick.AddPersistentListener(bindings, "SetActive", true);
        KeyboardEventSystem keyboard = Make.Add<KeyboardEventSystem>(Make.Ui("KeyBindings", bindings.transform));
        Transform category = Make.Ui("Controls", keyboard.transform).transform;
        // Each button's text shows its default key, as typed in the scene.
        foreach ((string key, string text) in new[] { ("InteractKey", "E"), ("ThrowKey", "Mouse0"), ("CancelThrowKey", "Mouse1"),
                     ("AimWeaponKey", "Mouse1"), ("KickGrandsonKey", "E"), ("ForwardKey", "W"), ("BackwardsKey", "S"), ("LeftKey", "A"),
                     ("RightKey", "D"), ("CrouchKey", "C"), ("JumpKey", "Space"), ("SprintKey", "LeftShift"), ("ReloadKey", "R") })
        {
            // Each mapping object is named after its key, with a button named key plus Button. The
            // button passes itself to SetNewKeyBinding, and its label is a legacy UI Text child
            // rather than a TextMeshPro text.
            Transform mapping = Make.Ui(key, category).transform;
            Button bind = Make.Button(key + "Button", mapping, null, null);
            bind.onClick.AddPersistentListener(keyboard, "SetNewKeyBinding", bind);
            Make.Add<Text>(Make.Ui("Text", bind.transform), t => t.text = text);
        }
        Make.Button("ResetKeyBindingsButton", bindings.transform, keyboard, "ResetKeyBindings");
        // Only the holder is hidden; the EscapeMenu component on go stays active.
        holder.SetActive(false);
    }

    static void BuildClock()
    {
        GameObject go = Make.Object("TimeManager");
        Canvas canvas = Make.Add<Canvas>(Make.Ui("ClockCanvas", go.transform));
        // The clock canvas is built disabled.
        canvas.enabled = false;
        Make.Add<TimeManager>(go, t =>
        {
            t.hours = 8;
            t.minutes = 0;
            t.AMPM = "pm";
            t.multiplier = 60f;
            // The starting text matches the hours, minutes and AMPM values set above.
            t.timeText = Make.Text("TimeText", canvas.transform, "8:00 pm");
        });
    }

    static TaskManager BuildTasks(int level)
    {
        GameObject go = Networked("TaskManager");
        TaskManager manager = Make.Add<TaskManager>(go, t =>
        {
            // Level 2's granny tasks come in a random order: the lantern she fetches stays in her hand
            // for any task left. The later levels' scripts follow her tasks by number.
            t.isRandomTask = level == 2;
            t.onGrannyCompletedTask = new UnityEngine.Events.UnityEvent();
            t.onToddlerCompletedTask = new UnityEngine.Events.UnityEvent();
        });
        // These two holders must exist before AddTask is called, because AddTask finds them by
        // name.
        Make.Object("GrannysTasks", go.transform);
        Make.Object("ToddlersTasks", go.transform);
        Transform debug = Make.Object("DebugLocations", go.transform).transform;
        Make.Object("Marker", Make.Object("DebugLocation", debug, new Vector3(0, 0.5f, -8)).transform);
        Transform dementia = Make.Object("DementiaSpawnPoints", go.transform).transform;
        // The three dementia points stand at x -6, 0 and 6, at z 6.
        for (int i = 0; i < 3; i++)
        {
            Make.Object("Marker", Make.Object("DementiaSpawnPoint" + i, dementia, new Vector3(-6 + i * 6, 0.5f, 6)).transform);
        }
        manager.dementiaSpawnPoints = dementia;
        manager.dementiaBottle = ItemPrefabs.DementiaBottle;
        // The toddler tasks are the same on every level; only the granny tasks change with level
        // 2.
        AddTask(manager, TaskType.Toddler, "Find grandma's hidden things", 2,
            new[] { new Vector3(-8, 0.5f, -4), new Vector3(8, 0.5f, -4) }, ItemPrefabs.TimedToddlerTask);
        AddTask(manager, TaskType.Toddler, "Grab the door key", 1, new[] { new Vector3(0, 0.5f, 4) }, ItemPrefabs.OneTimeToddlerTask);
        if (level == 2)
        {
            // Three candle points with a spawnAmount of 2, so the points outnumber the amount.
            AddTask(manager, TaskType.Granny, "Light the candles", 2,
                new[] { new Vector3(-8, 0.5f, 8), new Vector3(8, 0.5f, 8), new Vector3(0, 0.5f, 12) }, ItemPrefabs.Candle);
            AddTask(manager, TaskType.Granny, "Fetch your lantern", 1, new[] { new Vector3(12, 0.5f, 4) }, ItemPrefabs.Lantern);
        }
        else
        {
            AddTask(manager, TaskType.Granny, "Tidy up the house", 2,
                new[] { new Vector3(-8, 0.5f, 8), new Vector3(8, 0.5f, 8) }, ItemPrefabs.TimedGrannyTask);
            AddTask(manager, TaskType.Granny, "Take your pills", 1, new[] { new Vector3(0, 0.5f, 12) }, ItemPrefabs.OneTimeGrannyTask);
        }
        return manager;
    }

    /// <summary>Adds a task of the given side with its spawn points (each with a marker child).</summary>
    public static Task AddTask(TaskManager manager, TaskType side, string description, int spawnAmount, Vector3[] points, params GameObject[] prefabs)
    {
        // If the holder cannot be found, parent is null and the next line throws at
        // parent.childCount.
        Transform parent = manager.transform.Find(side == TaskType.Toddler ? "ToddlersTasks" : "GrannysTasks");
        // The name counts the holder's existing children, so the first task is Task (0) and the
        // second Task (1).
        GameObject go = Make.Object("Task (" + parent.childCount + ")", parent);
        Task task = Make.Add<Task>(go, t =>
        {
            t.taskPrefabs = prefabs;
            t.spawnAmount = spawnAmount;
            t.taskDescription = description;
            t.isRandomSpawn = false;
        });
        // TaskType is set through Make.Serialized under that name rather than in the callback.
        Make.Serialized(task, "TaskType", side);
        for (int i = 0; i < points.Length; i++)
        {
            // The points are named SpawnPoint0 upward in argument order, each with a Marker child.
            Make.Object("Marker", Make.Object("SpawnPoint" + i, go.transform, points[i]).transform);
        }
        return task;
    }
}
