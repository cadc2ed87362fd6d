/*
 * Runs the main menu as a single persistent object whose child panels are switched by name: each
 * panel is a direct child, and its first child is what gets shown or hidden. The Steam lobby
 * browser clears LobbyHolder, requests a lobby list filtered to this game, then builds hidden
 * pages of up to ten entries that the page buttons cycle through. A cancelled connection is
 * detected from Unity's error log and retried; after repeated failures the lobby is flagged and
 * the menu returns to the main buttons. The other buttons forward to GSimSteamLobby,
 * GSimNetworkManager or SkinController, and single player starts a host three seconds after
 * throwing a menu item.
 */
using UnityEngine;
using Mirror;
using TMPro;
using Steamworks;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GSimMainMenu : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later copies destroy themselves, so other scripts reach the
    /// surviving menu through this field.
    /// </summary>
    public static GSimMainMenu instance;

    public int SelectedCharacter { get; private set; } = 0;

    /// <summary>
    /// Created in Start and bound to each lobby list request, so OnLobbyMatchList_t runs when Steam
    /// answers; _JoinLobby and _RefreshLobbies call Set on it, so it must exist before they do.
    /// </summary>
    protected CallResult<LobbyMatchList_t> lobbyMatchList;


    /// <summary>
    /// Toggled by _ReadyUp and cleared by ResetMainMenu.
    /// </summary>
    bool isReady = false;


    void Awake()
    {
        // A second copy destroys itself and returns before DontDestroyOnLoad, so only the first
        // menu survives scene loads.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        lobbyMatchList = CallResult<LobbyMatchList_t>.Create(OnLobbyMatchList_t);
    }

    /// <summary>
    /// Scene index 0 is the menu: the player list is cleared, the replay hook runs, the panels are
    /// reset and chat is hidden. Any other scene passes an empty name, which matches no panel and
    /// hides them all.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        if (level == 0)
        {
            GameManager.playersList.Clear();
            GameManager.OnGameReplay();

            ResetMainMenu();
            Chat.instance.canvas.SetActive(false);
        }
        else
        {
            SetMenuActive("");
        }
    }

    void OnEnable()
    {
        // The log hook is only attached while this object is enabled, so the retry logic only runs
        // then.
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    /// <summary>
    /// Only an error whose text exactly matches the cancelled-connection message schedules a retry.
    /// CancelInvoke before Invoke keeps a single pending retry, one second out, even if the message
    /// repeats.
    /// </summary>
    void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Error)
        {
            if (logString == "The connection attempt was cancelled.")
            {
                CancelInvoke("TryAgain");
                Invoke("TryAgain", 1f);
            }
        }
    }


    /// <summary>
    /// Counts consecutive retries; reset on giving up and by ResetMainMenu.
    /// </summary>
    int failedToLoadAmount = 0;

    /// <summary>
    /// Calls 1 to 4 restart the client. The fifth call resets the counter and gives up, so a fifth
    /// cancelled connection in a row ends the retries.
    /// </summary>
    void TryAgain()
    {
        failedToLoadAmount += 1;

        Debug.LogError("Try again");
        if (failedToLoadAmount < 5)
        {
            GSimNetworkManager.instance.StartClient();
        }
        else
        {
            failedToLoadAmount = 0;
            _OnCancelConenctionAttempt();
        }
    }

    void ShowFailedToConnectText()
    {
        transform.Find("FailedToConnectScreen").GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs one second after the failure text appears; _BackButton also leaves the Steam lobby
    /// before the client is stopped.
    /// </summary>
    void DisableFailedToLoadText()
    {
        transform.Find("FailedToConnectScreen").GetChild(0).gameObject.SetActive(false);

        _BackButton();

        GSimNetworkManager.instance.StopClient();
    }

    public void _OnCancelConenctionAttempt()
    {
        // Writes "failedLoad" = "true" into the current lobby's data so other members can read it,
        // then shows the failure text.
        SteamMatchmaking.SetLobbyData(GSimSteamLobby.instance.LobbyID, "failedLoad", "true");

        ShowFailedToConnectText();

        CancelInvoke("DisableFailedToLoadText");
        Invoke("DisableFailedToLoadText", 1f);
    }

    public void PlayerFailedToConnect()
    {
        transform.Find("NotAllPlayersCouldConnect").GetChild(0).gameObject.SetActive(true);
        // No CancelInvoke here, so each call schedules its own hide three seconds later.
        Invoke("ResetPlayerFailedToConnect", 3f);
    }

    public void ResetPlayerFailedToConnect()
    {
        transform.Find("NotAllPlayersCouldConnect").GetChild(0).gameObject.SetActive(false);
    }

    public GameObject lobbyPagePrefab;
    public GameObject joinableGamePrefab;
    /// <summary>
    /// Each child is one page of lobby entries.
    /// </summary>
    public Transform LobbyHolder;

    /// <summary>
    /// bIOFailure is not checked. Invalid IDs are skipped. A new hidden page is created whenever
    /// the counter is 0, and the counter wraps at ten, so 23 valid lobbies give pages of 10, 10 and
    /// 3. Each entry is named with its lobby ID, which _JoinLobby(TextMeshProUGUI) parses back, and
    /// shows the lobby's "LobbyName" data.
    /// </summary>
    public void OnLobbyMatchList_t(LobbyMatchList_t callback, bool bIOFailure)
    {
        if (!SteamAPI.Init())
        {
            Debug.LogError("Need to be connected to steam");
            return;
        }

        uint LobbyAmount = callback.m_nLobbiesMatching;
        int maxLobbiesPerPage = 10;

        int currentLobbies = 0;

        GameObject currentPage = null;

        for (int i = 0; i < LobbyAmount; i++)
        {
            if (SteamMatchmaking.GetLobbyByIndex(i).IsValid())
            {
                if (currentLobbies == 0)
                {
                    currentPage = Instantiate(lobbyPagePrefab, LobbyHolder);
                    currentPage.gameObject.SetActive(false);
                }

                CSteamID id = SteamMatchmaking.GetLobbyByIndex(i);
                GameObject lob = Instantiate(joinableGamePrefab, currentPage.transform);
                lob.gameObject.SetActive(true);
                CSteamID host = SteamMatchmaking.GetLobbyOwner(id);
                lob.name = id.ToString();
                lob.GetComponent<TextMeshProUGUI>().text = SteamMatchmaking.GetLobbyData(id, "LobbyName");

                currentLobbies += 1;
                if (currentLobbies >= maxLobbiesPerPage)
                {
                    currentLobbies = 0;
                }
            }
        }

        // Keeps the saved page if it still exists, otherwise the first page. With no pages the
        // label reads "1/1", without the "Page:" prefix.
        if (currentPageIndex >= LobbyHolder.childCount) currentPageIndex = 0;
        if (LobbyHolder.childCount == 0)
        {
            currentPageText.text = (currentPageIndex + 1).ToString() + "/" + 1.ToString();
        }
        else
        {
            // Only the current page is activated; the others stay hidden.
            LobbyHolder.GetChild(currentPageIndex).gameObject.SetActive(true);
            currentPageText.text = "Page: " + (currentPageIndex + 1).ToString() + "/" + LobbyHolder.childCount.ToString();
        }
    }

    public void _SwitchCharacter(bool value)
    {
        // Each skin button acts on the first SkinController found in the loaded scenes.
        FindObjectOfType<SkinController>().SwitchCharacters(value);
    }

    public void _PreviousSkin()
    {
        FindObjectOfType<SkinController>().PreviousSkin();
    }

    public void _NextSkin()
    {
        FindObjectOfType<SkinController>().NextSkin();
    }

    public TextMeshProUGUI currentPageText;
    /// <summary>
    /// Zero-based index of the visible page, kept between refreshes.
    /// </summary>
    int currentPageIndex = 0;

    /// <summary>
    /// Hides every page, then advances and wraps: with 3 pages, index 2 becomes 3, wraps to 0, and
    /// the label reads "Page: 1/3". Does nothing when there are no pages.
    /// </summary>
    public void _NextPage()
    {
        if (LobbyHolder.childCount == 0) return;
        foreach (Transform t in LobbyHolder)
        {
            t.gameObject.SetActive(false);
        }

        currentPageIndex += 1;
        if (currentPageIndex >= LobbyHolder.childCount)
        {
            currentPageIndex = 0;
        }

        LobbyHolder.GetChild(currentPageIndex).gameObject.SetActive(true);
        currentPageText.text = "Page: " + (currentPageIndex + 1).ToString() + "/" + LobbyHolder.childCount.ToString();
    }

    /// <summary>
    /// Mirror of _NextPage: with 3 pages, index 0 becomes -1, wraps to 2, and the label reads
    /// "Page: 3/3".
    /// </summary>
    public void _PreviousPage()
    {
        if (LobbyHolder.childCount == 0) return;
        foreach (Transform t in LobbyHolder)
        {
            t.gameObject.SetActive(false);
        }

        currentPageIndex -= 1;
        if (currentPageIndex < 0)
        {
            currentPageIndex = LobbyHolder.childCount - 1;
        }

        LobbyHolder.GetChild(currentPageIndex).gameObject.SetActive(true);
        currentPageText.text = "Page: " + (currentPageIndex + 1).ToString() + "/" + LobbyHolder.childCount.ToString();
    }

    public void _RefreshLobbies()
    {
        foreach (Transform a in LobbyHolder.transform)
        {
            Destroy(a.gameObject);
        }


        // Steam applies list filters only to the next RequestLobbyList, so the filter has to be
        // added before each request. It keeps only lobbies whose "game" data equals
        // "GrannySimulator".
        SteamMatchmaking.AddRequestLobbyListStringFilter("game", "GrannySimulator", ELobbyComparison.k_ELobbyComparisonEqual);
        SteamAPICall_t LobbyMatchList = SteamMatchmaking.RequestLobbyList();
        lobbyMatchList.Set(LobbyMatchList, OnLobbyMatchList_t);

    }

    /// <summary>
    /// Extra listeners run after the back button has shown the main buttons and left the lobby.
    /// </summary>
    public UnityEvent backButton;

    public void _JoinLobby()
    {
        SetMenuActive("JoinableLobbies");

        foreach (Transform a in LobbyHolder.transform)
        {
            Destroy(a.gameObject);
        }


        if (SteamAPI.Init())
        {
            SteamMatchmaking.AddRequestLobbyListStringFilter("game", "GrannySimulator", ELobbyComparison.k_ELobbyComparisonEqual);
            SteamAPICall_t LobbyMatchList = SteamMatchmaking.RequestLobbyList();
            lobbyMatchList.Set(LobbyMatchList, OnLobbyMatchList_t);
        }
        else
        {
            // If Steam cannot initialise, the main menu is shown at once and reset again six
            // seconds later.
            ResetMainMenu();
            Debug.LogError(123);
            CancelInvoke("ResetMainMenu");
            Invoke("ResetMainMenu", 6f);
        }

    }

    public void _JoinLobby(TextMeshProUGUI text)
    {
        ResetMainMenu();


        // The entry's name holds the lobby ID set in OnLobbyMatchList_t; Parse throws if it is not
        // a number.
        ulong id = System.UInt64.Parse(text.gameObject.name);
        SteamMatchmaking.JoinLobby(new CSteamID(id));
    }

    public void _Credits()
    {
        SetMenuActive("Credits");
    }

    public void _Settings()
    {
        SetMenuActive("Settings Canvas");
    }

    public void _BackButton()
    {
        SetMenuActive("MainButtonsHolder");
        GSimSteamLobby.instance.LeaveLobby();
        backButton.Invoke();
    }

    public void _SinglePlayerButton()
    {
        // Single player always uses the toddler.
        GSimNetworkManager.instance.characterType = GSimNetworkManager.CharacterType.Toddler;

        SetMenuActive("SinglePlayerHolder");
    }

    public void _SkinsButton()
    {
        SetMenuActive("SkinMenu");
    }

    /// <summary>
    /// Values 1 to 5 pick the matching scene; any other value leaves the scene as it was but still
    /// starts the game. CancelInvoke keeps repeated clicks to a single start three seconds later.
    /// </summary>
    public void _LoadSinglePlayerLevel(int index)
    {
        if (index == 1)
        {
            GSimSteamLobby.instance.SetSceneLevel(GSimSteamLobby.instance.scene1);
        }
        else if (index == 2)
        {
            GSimSteamLobby.instance.SetSceneLevel(GSimSteamLobby.instance.scene2);
        }
        else if (index == 3)
        {
            GSimSteamLobby.instance.SetSceneLevel(GSimSteamLobby.instance.scene3);
        }
        else if (index == 4)
        {
            GSimSteamLobby.instance.SetSceneLevel(GSimSteamLobby.instance.scene4);
        }
        else if (index == 5)
        {
            GSimSteamLobby.instance.SetSceneLevel(GSimSteamLobby.instance.scene5);
        }

        SetMenuActive("");

        FindAnyObjectByType<MainMenuItemThrower>().ThrowItem();
        CancelInvoke("DelaySinglePlayerStart");
        Invoke("DelaySinglePlayerStart", 3f);
    }

    void DelaySinglePlayerStart()
    {
        // The flag is set before StartHost.
        GSimNetworkManager.instance.IsSinglePlayer = true;

        GSimNetworkManager.instance.StartHost();
        OnGameStarted();
    }

    public void _EnableInviteScreen()
    {
        SteamFriends.ActivateGameOverlay("Friends");
    }

    public void _SelectCharacter(int index)
    {
        SelectedCharacter = index;

        GSimSteamLobby.instance.SelectCharacter(index);
    }

    public void _SetPreferedLevel(GameObject value)
    {
        GSimSteamLobby.instance.SetPreferedLevel(value.name);
    }

    public Button readyButton;
    /// <summary>
    /// Toggles ready and pushes it to the lobby. The button is disabled for two seconds so clicks
    /// can't toggle it back and forth quickly.
    /// </summary>
    public void _ReadyUp()
    {
        isReady = !isReady;

        GSimSteamLobby.instance.SetReadyStatus(isReady);

        readyButton.interactable = false;

        CancelInvoke("ResetReadyButton");
        Invoke("ResetReadyButton", 2f);
    }

    void ResetReadyButton()
    {
        readyButton.interactable = true;
    }

    public void _ExitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// 0 hosts a public lobby and any other value a friends-only one. If the user is not logged on
    /// to Steam after hosting, a notice panel shows for six seconds before the menu resets.
    /// </summary>
    public void ZSetLobbyType(int value)
    {
        if (SteamAPI.Init())
        {
            if (value == 0)
            {
                GSimSteamLobby.instance.lobbyType = ELobbyType.k_ELobbyTypePublic;
            }
            else
            {
                GSimSteamLobby.instance.lobbyType = ELobbyType.k_ELobbyTypeFriendsOnly;
            }

            GSimSteamLobby.instance.HostLobby();

            if (!SteamUser.BLoggedOn())
            {
                SetMenuActive("NotConnectedToSteamServers");
                CancelInvoke("ResetMainMenu");
                Invoke("ResetMainMenu", 6f);
            }
        }
        else
        {
            ResetMainMenu();
        }

    }

    public void OnGameStarted()
    {
        SetMenuActive("LoadingScreen");
    }

    /// <summary>
    /// Restores a free, visible cursor, clears the retry count and the ready flag, then shows only
    /// the first child of "MainButtonsHolder". "BuildVersion" and children without children are
    /// left as they are.
    /// </summary>
    public void ResetMainMenu()
    {
        failedToLoadAmount = 0;

        isReady = false;

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        foreach (Transform child in transform)
        {
            if (child.childCount > 0 && child.name != "BuildVersion")
            {
                child.GetChild(0).gameObject.SetActive(false);
                if (child.name == "MainButtonsHolder")
                {
                    child.GetChild(0).gameObject.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// Shows the first child of the panel named menuName and hides the rest. An empty or unknown
    /// name hides every panel.
    /// </summary>
    public void SetMenuActive(string menuName)
    {
        foreach (Transform child in transform)
        {
            if (child.childCount > 0 && child.name != "BuildVersion")
            {
                if (child.name == menuName)
                {
                    child.GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    child.GetChild(0).gameObject.SetActive(false);
                }
            }
        }
    }
}
