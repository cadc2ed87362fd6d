/*
 * Registers scene 0, the main menu. Register builds three throwable prefabs with
 * EngineLoop.BuildingPrefabs set, and a try/finally clears the flag even if building throws. Build
 * then makes the network manager with its transport, the lobby, the menu canvas, the skin preview,
 * the item thrower, the chat and a floor. Buttons call methods on a target by name through
 * Make.Button, with optional arguments. Buttons made without a target are wired afterwards with
 * AddPersistentListener, often passing the button or its text to the handler.
 */
using Mirror.FizzySteam;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Scene 0, the menu: the network manager with its Steam transport, the Steam lobby, the menu canvas
/// (GSimMainMenu; each top-level child is a panel whose child 0 is its content), the skin preview,
/// the item thrower and the chat. The lobby page and entry are inactive templates in the menu, as a
/// scene's buttons can only call scene objects. Buttons carry their label as a text of their own.
/// </summary>
public static class MenuScene
{
    /// <summary>
    /// These are set in Register and read by BuildThrower on each build. If Build ran before
    /// Register, the null array would make AddRange throw.
    /// </summary>
    static GameObject[] throwables;

    public static void Register()
    {
        EngineLoop.BuildingPrefabs = true;
        try
        {
            throwables = new[] { Throwable("Ball", 0.3f), Throwable("Teddy", 0.4f), Throwable("Cup", 0.2f) };
        }
        finally
        {
            EngineLoop.BuildingPrefabs = false;
        }
        SceneManager.AddScene(0, "MainMenu", Build);
    }

    static GameObject Throwable(string name, float size)
    {
        // Each throwable is a cube of the given edge length on the Interactable layer, made
        // dynamic by a Rigidbody.
        GameObject go = Make.Box(name, null, Vector3.zero, Vector3.one * size, Layers.Interactable);
        Make.Add<Rigidbody>(go);
        return go;
    }

    static void Build()
    {
        GameObject net = Make.Object("NetworkManager");
        Make.Add<GSimNetworkManager>(net, m =>
        {
            m.toddler = PlayerPrefabs.Toddler;
            m.granny = PlayerPrefabs.Granny;
            // Eight connections matches the eight player rows and the eight check marks per level
            // button on the lobby screen.
            m.maxConnections = 8;
        });
        Make.Add<FizzySteamworks>(net, t => t.timeout = 5f);

        Make.Add<GSimSteamLobby>(Make.Object("SteamLobby"), l =>
        {
            // These names match the scene names registered here and by LevelScene ("MainMenu" and
            // "Level" plus the level number).
            l.mainMenuScene = "MainMenu";
            l.scene1 = "Level1";
            l.scene2 = "Level2";
            l.scene3 = "Level3";
            l.scene4 = "Level4";
            l.scene5 = "Level5";
        });

        BuildMenu();
        BuildSkinPreview();
        BuildThrower();
        BuildChat();
        // A 30-by-30 floor with its top at y 0, spanning z -10 to 20, under the thrower and the
        // skin preview.
        Make.Box("Floor", null, new Vector3(0, -0.5f, 5), new Vector3(30, 1, 30), Layers.Ground);
    }

    static Button Button(string name, Transform parent, string label, Object target, string method, params object[] args)
    {
        Button b = Make.Button(name, parent, target, method, args);
        // The label is a TextMeshPro text on the button object itself, which the lobby entry below
        // passes to _JoinLobby.
        Make.Add<TextMeshProUGUI>(b.gameObject, t => t.text = label);
        return b;
    }

    /// <summary>
    /// Returns the inner content rather than the panel. The panel object stays active, and the
    /// content is inactive unless active is true, so only the main buttons show at start.
    /// </summary>
    static Transform Panel(Transform menu, string name, string content, bool active = false)
    {
        Transform panel = Make.Ui(name, menu).transform;
        GameObject inner = Make.Ui(content, panel);
        inner.SetActive(active);
        return inner.transform;
    }

    static TextMeshProUGUI Hidden(TextMeshProUGUI text)
    {
        // Only the text component is disabled; its object stays active.
        text.enabled = false;
        return text;
    }

    static void BuildMenu()
    {
        GameObject canvas = Make.Ui("MainMenuCanvas", null);
        Make.Add<Canvas>(canvas);
        // backButton is created here, so it is not null when listeners are added or the event is
        // invoked.
        GSimMainMenu menu = Make.Add<GSimMainMenu>(canvas, m => m.backButton = new UnityEvent());
        Transform root = canvas.transform;

        Transform main = Panel(root, "MainButtonsHolder", "MainButtons", true);
        Make.Text("TitleText", main, "Main menu");
        Button("SinglePlayerButton", main, "Single player", menu, "_SinglePlayerButton");
        // The two host buttons share one method and differ only in the argument: 0 for the public
        // lobby, 1 for friends only.
        Button("HostPublicButton", main, "Host public lobby", menu, "ZSetLobbyType", 0);
        Button("HostFriendsButton", main, "Host friends-only lobby", menu, "ZSetLobbyType", 1);
        Button("JoinLobbyButton", main, "Join lobby", menu, "_JoinLobby");
        Button("SkinsButton", main, "Skins", menu, "_SkinsButton");
        Button("SettingsButton", main, "Settings", menu, "_Settings");
        Button("CreditsButton", main, "Credits", menu, "_Credits");
        Button("ExitButton", main, "Exit", menu, "_ExitGame");

        Transform single = Panel(root, "SinglePlayerHolder", "SinglePlayerLevels");
        for (int n = 1; n <= 5; n++)
        {
            // Each level button passes its number, 1 to 5, to _LoadSinglePlayerLevel.
            Button("Level Button (" + n + ")", single, "Level " + n, menu, "_LoadSinglePlayerLevel", n);
        }
        Button("SinglePlayerBackButton", single, "Back", menu, "_BackButton");

        Transform join = Panel(root, "JoinableLobbies", "JoinableLobbiesPanel");
        menu.LobbyHolder = Make.Ui("LobbyHolder", join).transform;
        menu.currentPageText = Make.Text("PageText", join, "1/1");
        Button("NextPageButton", join, ">", menu, "_NextPage");
        Button("PreviousPageButton", join, "<", menu, "_PreviousPage");
        Button("RefreshLobbiesButton", join, "Refresh", menu, "_RefreshLobbies");
        Button("JoinableLobbiesBackButton", join, "Back", menu, "_BackButton");
        GameObject templates = Make.Ui("LobbyTemplates", join);
        templates.SetActive(false);
        menu.lobbyPagePrefab = Make.Ui("LobbyPage", templates.transform);
        Button entry = Button("JoinableGame", templates.transform, "", null, null);
        // The entry passes its own label to _JoinLobby, so the clicked entry's text is the
        // argument.
        entry.onClick.AddPersistentListener(menu, "_JoinLobby", entry.GetComponent<TextMeshProUGUI>());
        menu.joinableGamePrefab = entry.gameObject;

        BuildLobbyScreen(Panel(root, "LobbyScreen", "LobbyScreenPanel"), menu);

        Transform credits = Panel(root, "Credits", "CreditsPanel");
        Make.Text("CreditsText", credits, "Made by the game's developers; art and sounds by their makers.");
        HyperLink link = Make.Add<HyperLink>(Make.Text("CreditsLink", credits, "https://example.com/credits").gameObject);
        // The button calls OpenLink on the HyperLink attached to the link text.
        Button("CreditsLinkButton", credits, "Open link", link, "OpenLink");
        Button("CreditsBackButton", credits, "Back", menu, "_BackButton");

        Transform settings = Panel(root, "Settings Canvas", "SettingsPanel");
        Make.Text("SettingsTitle", settings, "Settings");
        Button("SettingsBackButton", settings, "Back", menu, "_BackButton");

        Transform skins = Panel(root, "SkinMenu", "SkinMenuPanel");
        // true selects the granny skins and false the toddler skins.
        Button("GrannySkinsButton", skins, "Granny", menu, "_SwitchCharacter", true);
        Button("ToddlerSkinsButton", skins, "Toddler", menu, "_SwitchCharacter", false);
        Button("PreviousSkinButton", skins, "<", menu, "_PreviousSkin");
        Button("NextSkinButton", skins, ">", menu, "_NextSkin");
        Button("SkinBackButton", skins, "Back", menu, "_BackButton");

        Make.Text("LoadingText", Panel(root, "LoadingScreen", "LoadingPanel"), "Loading...");
        Make.Text("NotConnectedText", Panel(root, "NotConnectedToSteamServers", "NotConnectedPanel"), "Not connected to the Steam servers");
        Make.Text("FailedToConnectText", Panel(root, "FailedToConnectScreen", "FailedToConnectPanel"), "Failed to connect to the host");
        Make.Text("NotAllPlayersText", Panel(root, "NotAllPlayersCouldConnect", "NotAllPlayersPanel"), "Not all players could connect");
        Transform left = Panel(root, "PlayerLeftScreen", "PlayerLeftPanel");
        Make.Text("PlayerLeftText", left, "A player left the game");
        Button("PlayerLeftOkButton", left, "OK", menu, "ResetMainMenu");

        // This text sits directly under the canvas root, beside the panels rather than in one.
        Make.Text("BuildVersion", root, "Build 1.0");
    }

    static void BuildLobbyScreen(Transform lobby, GSimMainMenu menu)
    {
        Make.Text("LobbyTitleText", lobby, "Lobby");
        Transform levels = Make.Ui("LevelsHolder", lobby).transform;
        for (int n = 1; n <= 5; n++)
        {
            // Each level button passes its own GameObject to _SetPreferedLevel and holds eight
            // hidden check marks.
            Button level = Button("Level Button (" + n + ")", levels, "Level " + n, null, null);
            level.onClick.AddPersistentListener(menu, "_SetPreferedLevel", level.gameObject);
            for (int v = 1; v <= 8; v++)
            {
                Make.Image("CheckMark (" + v + ")", level.transform).gameObject.SetActive(false);
            }
        }
        Make.Text("CharacterText", lobby, "Choose your character");
        Transform rows = Make.Ui("PlayersHolder", lobby).transform;
        for (int i = 1; i <= 8; i++)
        {
            // All eight rows share the name 1. Their images start with the component disabled, not
            // the object inactive.
            Transform row = Make.Text("1", rows).transform;
            Make.Image("GrannyImage", row).enabled = false;
            Make.Image("ToddlerImage", row).enabled = false;
            Make.Image("BlackDot", row).enabled = false;
            foreach (string state in new[] { "ReadyImage", "NotReadyImage" })
            {
                Transform holder = Make.Ui(state, row).transform;
                Make.Image(state + "Left", holder).enabled = false;
                Make.Image(state + "Right", holder).enabled = false;
            }
        }
        // The three lobby warnings start with their text disabled.
        Hidden(Make.Text("NeedMoreCharactersText", lobby, "You need at least two players to start"));
        Hidden(Make.Text("DiverseCharacterText", lobby, "You need at least one granny and one toddler"));
        Hidden(Make.Text("CanOnlyPlayWithAMaximumOf4GranniesAnd4Toddlers", lobby, "Can only play with a maximum of 4 grannies and 4 toddlers"));
        menu.readyButton = Button("ReadyButton", lobby, "Ready", menu, "_ReadyUp");
        // The granny button passes 0 and the toddler button 1.
        Button("GrannyButton", lobby, "Granny", menu, "_SelectCharacter", 0);
        Button("ToddlerButton", lobby, "Toddler", menu, "_SelectCharacter", 1);
        Button("InviteButton", lobby, "Invite friends", menu, "_EnableInviteScreen");
        Button("LobbyBackButton", lobby, "Leave lobby", menu, "_BackButton");
    }

    static void BuildSkinPreview()
    {
        Transform preview = Make.Object("SkinPreview").transform;
        // Both views look along +z, tilted down by 0.3. The start view stands 3 units in front of
        // the granny model at the same x; the toddler view stands 2 in front of the toddler model.
        Transform start = Make.Object("StartTR", preview, new Vector3(-1, 1.5f, 2)).transform;
        start.rotation = Quaternion.LookRotation(new Vector3(0, -0.3f, 1));
        Transform toddlerView = Make.Object("ToddlerTR", preview, new Vector3(1.5f, 1, 3)).transform;
        toddlerView.rotation = Quaternion.LookRotation(new Vector3(0, -0.3f, 1));

        GameObject camera = Make.Object("Main Camera", preview, start.localPosition);
        camera.tag = "MainCamera";
        // The camera starts at the StartTR pose.
        camera.transform.rotation = start.rotation;
        Camera cam = Make.Add<Camera>(camera);

        Transform granny = Make.Object("GrannyModel", preview, new Vector3(-1, 0, 5)).transform;
        Transform grannySkins = Make.Object("GrannySkinHolder", granny).transform;
        Make.Add<SkinnedMeshRenderer>(Make.Object("DefaultSkin", grannySkins));
        // Only the default granny skin starts active; both pumpkin objects start inactive.
        Make.Add<SkinnedMeshRenderer>(Make.Object("PumkinHead", grannySkins)).gameObject.SetActive(false);
        SkinnedMeshRenderer head = Make.Add<SkinnedMeshRenderer>(Make.Object("GrannyHead", granny, new Vector3(0, 1.6f, 0)));
        GameObject eyes = Make.Object("GrannyEyes", head.transform);
        GameObject pumpkin = Make.Object("PumpkinHeadModel", head.transform);
        Make.Add<MeshRenderer>(pumpkin);
        pumpkin.SetActive(false);

        Transform toddler = Make.Object("ToddlerModel", preview, new Vector3(1.5f, 0, 5)).transform;
        Transform toddlerSkins = Make.Object("ToddlerSkinHolder", toddler).transform;
        foreach (string skin in new[] { "DefaultSkin", "BabyDollSkin", "NinjaSkin", "VenDollSkin" })
        {
            // Of the four toddler skins, only DefaultSkin starts active.
            Make.Add<SkinnedMeshRenderer>(Make.Object(skin, toddlerSkins)).gameObject.SetActive(skin == "DefaultSkin");
        }

        GameObject canvas = Make.Ui("SkinLockCanvas", preview);
        Make.Add<Canvas>(canvas);
        GameObject grannyLock = Make.Image("GrannyLock", canvas.transform).gameObject;
        grannyLock.SetActive(false);
        GameObject toddlerLock = Make.Image("ToddlerLock", canvas.transform).gameObject;
        toddlerLock.SetActive(false);
        TextMeshProUGUI grannyLockText = Make.Text("GrannyLockText", canvas.transform);
        TextMeshProUGUI toddlerLockText = Make.Text("ToddlerLockText", canvas.transform);

        Make.Add<SkinController>(preview.gameObject, s =>
        {
            s.cam = cam;
            s.startTR = start;
            s.toddlerTR = toddlerView;
            s.lerpSpeed = 4f;
            s.rotLerpSpeed = 4f;
            s.grannySkinHolder = grannySkins;
            s.toddlerSkinHolder = toddlerSkins;
            s.grannyLock = grannyLock;
            s.toddlerLock = toddlerLock;
            s.grannyLockText = grannyLockText;
            s.toddlerLockText = toddlerLockText;
            s.grannyHead = head;
            s.pumkinHead = pumpkin;
            s.grannyEyes = eyes;
            s.grannySkin = new Material("GrannySkin");
            s.grannyInvisibleSkin = new Material("GrannyInvisibleSkin");
        });
    }

    static void BuildThrower()
    {
        Transform thrower = Make.Object("MainMenuItemThrower").transform;
        Transform target = Make.Object("ThrowTarget", thrower, new Vector3(0, 1, 4)).transform;
        Make.Add<MainMenuItemThrower>(thrower.gameObject, t =>
        {
            t.items.AddRange(throwables);
            for (int i = 0; i < 3; i++)
            {
                // The three throw points stand at x -5, 0 and 5, at z 12 and height 2, all aimed
                // at the target at (0, 1, 4).
                t.throwPoints.Add(Make.Object("ThrowPoint (" + (i + 1) + ")", thrower, new Vector3(-5 + 5 * i, 2, 12)).transform);
            }
            t.target = target;
            t.throwPower = 12f;
        });
    }

    static void BuildChat()
    {
        GameObject chatObject = Make.Object("Chat");
        GameObject canvas = Make.Ui("ChatCanvas", chatObject.transform);
        Make.Add<Canvas>(canvas);
        Image panel = Make.Image("ChatPanel", canvas.transform);
        Transform holder = Make.Ui("ChatTextHolder", canvas.transform).transform;
        TMP_InputField input = Make.Add<TMP_InputField>(Make.Ui("ChatInputField", canvas.transform));
        // The chat line template is an inactive child of the chat object, outside the canvas,
        // which itself starts inactive.
        GameObject line = Make.Text("ChatLine", chatObject.transform).gameObject;
        line.SetActive(false);
        canvas.SetActive(false);
        Chat chat = Make.Add<Chat>(chatObject, c =>
        {
            c.canvas = canvas;
            c.panel = panel;
            c.textHolder = holder;
            c.inputfield = input;
            c.textPrefab = line;
        });
        // The listener is added after Chat exists, because it needs the component as its target.
        input.onEndEdit.AddPersistentListener(chat, "OnEndEdit");
    }
}
