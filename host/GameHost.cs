using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Unity's part of the game, and no more: a fresh start of the player (static state as a new domain
/// has it), the scenes and prefabs registered, frames at a fixed step with Steam's callbacks run each
/// frame, and the typed commands that stand for a player at the keyboard.
/// </summary>
public static class GameHost
{
    static Dictionary<FieldInfo, object> initialStatics;
    static bool hooked;
    static readonly SortedDictionary<string, int> soundsPlayed = new SortedDictionary<string, int>();

    public static TextWriter Out { get; set; } = Console.Out;
    public static bool HasQuit { get; private set; }

    /// <summary>Starts the game at the menu, with PlayerPrefs kept in the given file.</summary>
    public static void Start(string playerPrefsPath)
    {
        EngineLoop.Reset();
        SteamStandIn.Reset();
        LobbyMembers.Reset();
        NetworkServer.Shutdown();
        NetworkClient.Shutdown();
        ResetStatics();
        PlayerPrefs.FilePath = playerPrefsPath;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        AudioListener.volume = 1f;
        HasQuit = false;
        soundsPlayed.Clear();
        if (!hooked)
        {
            hooked = true;
            Application.logMessageReceived += (condition, stackTrace, type) =>
                Out.WriteLine((type == LogType.Log ? "[log] " : "[" + type.ToString().ToLowerInvariant() + "] ") + condition +
                    (type == LogType.Exception ? " " + Where(stackTrace) : ""));
            Application.urlOpened += url => Out.WriteLine("[url] " + url);
            Application.quitting += () => HasQuit = true;
            SteamFriends.OverlayActivated += dialog => Out.WriteLine("[steam overlay] " + dialog);
            AudioSource.played += clip => soundsPlayed[clip.name] = soundsPlayed.TryGetValue(clip.name, out int n) ? n + 1 : 1;
            SceneManager.sceneLoaded += LobbyMembers.OnSceneLoaded;
        }
        GamePrefabs.Build();
        MenuScene.Register();
        LevelScene.Register();
        SceneManager.LoadScene(0);
        Frame();
        Frame();
    }

    /// <summary>The first place in the game's scripts that a stack trace names.</summary>
    static string Where(string stackTrace)
    {
        string[] lines = stackTrace.Split('\n');
        return (lines.FirstOrDefault(l => l.Contains("/src/")) ?? lines[0]).Trim();
    }

    public static void Stop()
    {
        PlayerPrefs.Save();
    }

    /// <summary>A new domain: every static field of the game's scripts back to its first value, and
    /// collections empty again.</summary>
    static void ResetStatics()
    {
        Assembly game = typeof(GameManager).Assembly;
        if (initialStatics == null)
        {
            initialStatics = new Dictionary<FieldInfo, object>();
            foreach (Type type in game.GetTypes())
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral && !f.IsInitOnly && !type.ContainsGenericParameters)
                    {
                        initialStatics[f] = f.GetValue(null);
                    }
                }
            }
        }
        foreach (KeyValuePair<FieldInfo, object> pair in initialStatics)
        {
            object value = pair.Value;
            if (value is UnityEngine.Object)
            {
                value = null;
            }
            else if (value != null && !(value is string) && !value.GetType().IsValueType && !(value is Delegate))
            {
                value = Activator.CreateInstance(value.GetType());
            }
            pair.Key.SetValue(null, value);
        }
    }

    public static void Frame()
    {
        SteamAPI.RunCallbacks();
        EngineLoop.Frame();
    }

    public static void Wait(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Ceiling(seconds / EngineLoop.Step - 0.001f));
        for (int i = 0; i < frames && !HasQuit; i++)
        {
            Frame();
        }
    }

    /// <summary>Runs one typed command; each runs at least one frame.</summary>
    public static void Execute(string line)
    {
        string[] parts = line.Trim().Split(new[] { ' ' }, 2);
        string command = parts[0].ToLowerInvariant();
        string argument = parts.Length > 1 ? parts[1].Trim() : "";
        try
        {
            switch (command)
            {
                case "click":
                    Click(argument);
                    break;
                case "key":
                    Press(ParseKey(argument));
                    break;
                case "down":
                    Down(ParseKey(argument));
                    break;
                case "up":
                    Up(ParseKey(argument));
                    break;
                case "hold":
                    string[] hold = argument.Split(' ');
                    Hold(ParseKey(hold[0]), float.Parse(hold[1], CultureInfo.InvariantCulture));
                    break;
                case "slide":
                    int space = argument.LastIndexOf(' ');
                    Slide(argument.Substring(0, space), float.Parse(argument.Substring(space + 1), CultureInfo.InvariantCulture));
                    break;
                case "type":
                    Type(argument);
                    break;
                case "aim":
                    Aim(argument);
                    break;
                case "goto":
                    GoTo(argument);
                    break;
                case "look":
                    Look();
                    break;
                case "wait":
                    Wait(float.Parse(argument, CultureInfo.InvariantCulture));
                    break;
                case "show":
                    Show();
                    break;
                case "sounds":
                    Sounds();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                case "member":
                    Member(argument);
                    break;
                case "lobby":
                    Lobby(argument);
                    break;
                default:
                    Out.WriteLine("unknown command: " + command);
                    break;
            }
        }
        catch (Exception e)
        {
            Out.WriteLine("[command failed] " + e.Message);
            Frame();
        }
    }

    static KeyCode ParseKey(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

    static GameObject Named(string name) => GameObject.Find(name) ?? throw new ArgumentException("no active object named " + name);

    static Player LocalPlayer => GameManager.GetLocalPlayer() ?? throw new InvalidOperationException("no local player");

    /// <summary>Runs an action in the next frame, after Update, as the UI's event system does.</summary>
    static void InFrame(Action action)
    {
        EngineLoop.Schedule(0f, null, action);
        Frame();
    }

    /// <summary>Presses the Button, or flips the Toggle, on the active object of that name.</summary>
    public static void Click(string name)
    {
        GameObject go = Named(name);
        Button button = go.GetComponent<Button>();
        Toggle toggle = go.GetComponent<Toggle>();
        if (button != null && button.isActiveAndEnabled && button.interactable)
        {
            InFrame(button.onClick.Invoke);
        }
        else if (toggle != null && toggle.isActiveAndEnabled && toggle.interactable)
        {
            InFrame(() => toggle.isOn = !toggle.isOn);
        }
        else
        {
            Out.WriteLine(name + " can't be clicked");
            Frame();
        }
    }

    public static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Frame();
        Input.SetKey(key, false);
        Frame();
    }

    /// <summary>Presses the key and keeps it down.</summary>
    public static void Down(KeyCode key)
    {
        Input.SetKey(key, true);
        Frame();
    }

    public static void Up(KeyCode key)
    {
        Input.SetKey(key, false);
        Frame();
    }

    public static void Hold(KeyCode key, float seconds)
    {
        Input.SetKey(key, true);
        Wait(seconds);
        Input.SetKey(key, false);
        Frame();
    }

    /// <summary>Sets the Slider on (or under) the active object of that name, raising its change event.</summary>
    public static void Slide(string name, float value)
    {
        Slider slider = Named(name).GetComponentInChildren<Slider>();
        if (slider != null && slider.isActiveAndEnabled && slider.interactable)
        {
            InFrame(() => slider.value = value);
        }
        else
        {
            Out.WriteLine(name + " can't be slid");
            Frame();
        }
    }

    /// <summary>Types into the focused input field, then ends the edit.</summary>
    public static void Type(string text)
    {
        TMP_InputField field = UnityEngine.Object.FindObjectsOfType<TMP_InputField>().FirstOrDefault(f => f.isFocused)
            ?? throw new InvalidOperationException("no input field has the focus");
        InFrame(() =>
        {
            field.text = text;
            field.onEndEdit.Invoke(text);
        });
    }

    /// <summary>Turns the local player's camera toward the object.</summary>
    public static void Aim(string name)
    {
        Transform target = Named(name).transform;
        Camera cam = LocalPlayer.cam;
        Collider col = target.GetComponentInChildren<Collider>();
        cam.transform.LookAt(col != null ? col.bounds.center : target.position);
        Frame();
    }

    /// <summary>Puts the local player's character beside the object, facing it, and aims at it.</summary>
    public static void GoTo(string name)
    {
        Player player = LocalPlayer;
        Transform target = Named(name).transform;
        Transform character = player.CharacterMeleeDemo.transform;
        Vector3 away = character.position - target.position;
        away = new Vector3(away.x, 0, away.z);
        away = away.magnitude < 0.01f ? new Vector3(0, 0, -1) : away.normalized;
        Vector3 spot = new Vector3(target.position.x, character.position.y, target.position.z) + away * 1.5f;
        Quaternion facing = Quaternion.LookRotation(-away);
        character.GetComponent<Rigidbody>().velocity = Vector3.zero;
        character.position = spot;
        character.rotation = facing;
        player.PM.Teleport(spot, facing, true);
        Frame();
        Aim(name);
    }

    /// <summary>Prints the objects in the local player's view with nothing in between, nearest first,
    /// each with the object it was instantiated from, if any.</summary>
    public static void Look()
    {
        Player player = LocalPlayer;
        Transform cam = player.cam.transform;
        SortedDictionary<float, string> seen = new SortedDictionary<float, string>();
        foreach (Collider c in UnityEngine.Object.FindObjectsOfType<Collider>())
        {
            if (!c.enabled || c.transform.root == player.transform.root || c.transform.root == player.PM.transform.root)
            {
                continue;
            }
            Vector3 to = c.bounds.center - cam.position;
            if (to.magnitude > 40f || Vector3.Dot(to.normalized, cam.forward) < 0.8f)
            {
                continue;
            }
            if (Physics.Raycast(cam.position, to, out RaycastHit hit, to.magnitude + 1f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore) &&
                hit.collider.transform.root != c.transform.root)
            {
                continue;
            }
            string name = c.transform.root == c.transform ? c.name : c.transform.root.name + "/" + c.name;
            Transform made = c.transform;
            while (made != null && made.gameObject.original == null)
            {
                made = made.parent;
            }
            if (made != null)
            {
                name += " (" + made.gameObject.original.name + ")";
            }
            if (!seen.ContainsValue(name))
            {
                seen[to.magnitude + seen.Count * 1E-05f] = name;
            }
        }
        foreach (KeyValuePair<float, string> pair in seen)
        {
            Out.WriteLine("  " + pair.Value + " " + pair.Key.ToString("F1", CultureInfo.InvariantCulture) + "m");
        }
        Frame();
    }

    /// <summary>Prints every visible text: enabled and active, under no switched-off Canvas.</summary>
    public static void Show()
    {
        foreach (Graphic g in UnityEngine.Object.FindObjectsOfType<Graphic>())
        {
            string text = g is TMP_Text tmp ? tmp.text : g is Text t ? t.text : null;
            if (g.enabled && !string.IsNullOrEmpty(text) && !UnderSwitchedOffCanvas(g.transform))
            {
                Out.WriteLine("  " + g.name + ": " + text);
            }
        }
        Frame();
    }

    /// <summary>Prints the clips played since the last time, each with how often.</summary>
    public static void Sounds()
    {
        foreach (KeyValuePair<string, int> pair in soundsPlayed)
        {
            Out.WriteLine("  " + pair.Key + " x" + pair.Value);
        }
        if (soundsPlayed.Count == 0)
        {
            Out.WriteLine("  no sounds");
        }
        soundsPlayed.Clear();
        Frame();
    }

    static bool UnderSwitchedOffCanvas(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            Canvas canvas = t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>"NAME SIDE [LEVEL]": a stand-in user joins the local user's lobby on that side, voting for
    /// the level if given.</summary>
    public static void Member(string argument)
    {
        string[] words = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        GSimNetworkManager.CharacterType side = Enum.Parse<GSimNetworkManager.CharacterType>(words[1], true);
        int level = words.Length > 2 ? int.Parse(words[2], CultureInfo.InvariantCulture) : 0;
        // A frame first, so that a lobby asked for by the last command has been entered.
        Frame();
        LobbyMembers.Join(words[0], side, level);
        Frame();
    }

    /// <summary>A stand-in user hosts a public lobby of this game, listed in the browser under its id.</summary>
    public static void Lobby(string name)
    {
        Out.WriteLine("[steam lobby] " + LobbyMembers.Host(name) + " hosted by " + name);
        Frame();
    }
}
