/*
 * Drives the main menu screens and the Steam lobby flow. Screens are switched by name through
 * SetScreenState. Hosting goes through SteamLobby after the player picks a public or friends-only
 * lobby. Browsing sends a filtered lobby-list request, and its result arrives in
 * OnLobbyMatchList_t, which builds pages of up to ten lobby entries under friendsLobbyHolder.
 * NextPage, PreviousPage and UpdatePages show one page at a time using currentPageIndex, and
 * joining parses the lobby ID stored in an entry's object name.
 */
using UnityEngine;
using Steamworks;
using TMPro;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    public Transform screensHolder;
    /// <summary>
    /// Found in Start; ReadyUp, hosting and LeaveLobby all go through it, so a SteamLobby must be
    /// in the scene.
    /// </summary>
    SteamLobby steamLobby;
    /// <summary>
    /// Created in Start and bound to each new lobby-list request, so that OnLobbyMatchList_t runs
    /// when Steam delivers the result.
    /// </summary>
    protected CallResult<LobbyMatchList_t> lobbyMatchList;

    public GameObject joinableGamePrefab;
    public GameObject lobbyPage;
    public Transform friendsLobbyHolder;
    public GameObject searchingForPlayersScreen;

    public GameObject noMatchesFoundScreen;

    public GameObject onJoinFailedScreen;

    /// <summary>
    /// Index into friendsLobbyHolder's children, where each child is one page; reset to 0 on each
    /// new search.
    /// </summary>
    public int currentPageIndex;

    public TextMeshProUGUI currentPageText;

    private void Start() {

        steamLobby = FindObjectOfType<SteamLobby>();
        lobbyMatchList = CallResult<LobbyMatchList_t>.Create(OnLobbyMatchList_t);
    }

    public void ReadyUp() {
        steamLobby.ReadyUp();
    }

    public void EnableInviteScreen() {
        SteamFriends.ActivateGameOverlay("Friends");
     }


    public void OnGameStarted() {
        
        // An empty name matches no screen group, so every group's children are hidden once the
        // game starts.
        SetScreenState("");
    }

    public void HostGameButton() {
        SetScreenState("ChooseLobbyType");
    }

    public void SetLobbyType(int value) {

        // If the Steam API cannot start, the menu falls back to the main buttons and shows the
        // must-be-connected notice.
        if(!SteamAPI.Init()) {
            ResetMainMenu();
            GameObject.Find("MustBeConnectedToSteamHolder").transform.GetChild(0).gameObject.SetActive(true);
            return;
        }

        // A value of 0 picks a public lobby; any other value picks friends-only.
        if(value == 0) {
            steamLobby.lobbyType = ELobbyType.k_ELobbyTypePublic;
        } else {
            steamLobby.lobbyType = ELobbyType.k_ELobbyTypeFriendsOnly;
        }

        steamLobby.HostLobby();

        

        // Checked after HostLobby. When not logged on, the not-connected screen shows and the menu
        // resets after six seconds; CancelInvoke first keeps repeated clicks from stacking several
        // resets.
        if(!SteamUser.BLoggedOn()) {
            SetScreenState("NotConnectedToSteamServers");

            CancelInvoke("ResetMainMenu");
            Invoke("ResetMainMenu", 6);
        }


    }

    public void JoinLobby() {
        currentPageIndex = 0;

        // Clears every page left from a previous search.
        foreach (Transform child in friendsLobbyHolder.transform) {
            Destroy(child.gameObject);
        }

        onJoinFailedScreen.gameObject.SetActive(false);

        noMatchesFoundScreen.SetActive(false);

        if (!SteamAPI.Init()) {

            ResetMainMenu();
            SearchingForLobbies(false);

            GameObject.Find("MustBeConnectedToSteamHolder").transform.GetChild(0).gameObject.SetActive(true);

            Debug.LogError(123);
            SetScreenState("NotConnectedToSteamServers");

            CancelInvoke("ResetMainMenu");
            Invoke("ResetMainMenu", 6);

            return;
        }


        GameObject.Find("MustBeConnectedToSteamHolder").transform.GetChild(0).gameObject.SetActive(false);

        SearchingForLobbies(true);

        GameObject.Find("MustBeConnectedToSteamHolder").transform.GetChild(0).gameObject.SetActive(false);

        // Steam applies list filters only to the next RequestLobbyList call, so the filter is
        // added before each request; only lobbies whose game key equals this value come back.
        SteamMatchmaking.AddRequestLobbyListStringFilter("game", "Monke", ELobbyComparison.k_ELobbyComparisonEqual);
        SteamAPICall_t c = SteamMatchmaking.RequestLobbyList();
        lobbyMatchList.Set(c, OnLobbyMatchList_t);
    }

    public void JoinLobby(TextMeshProUGUI text) {
        ResetMainMenu();
        

        // The entry's object name holds the lobby's numeric Steam ID, set in OnLobbyMatchList_t;
        // ulong.Parse throws FormatException if the name is not a number.
        ulong lobbyID = ulong.Parse(text.gameObject.name);

        SteamMatchmaking.JoinLobby(new CSteamID(lobbyID));
    }

    public void Settings() {

    }

    public void CheckExitGame() {
        SetScreenState("AreYouSureScreen");
    }

    public void ResetMainMenu() {
        SetScreenState("MainButtonsHolder");
    }

    public void CloseApplication() {
        Application.Quit();
    }
   
    public void SetScreenState(string enableScreenName) {
        foreach (Transform screenTransform in screensHolder) {
            // Only holder children that have children count as screens, and childless ones are
            // left untouched. For example, "AreYouSureScreen" activates that group's children and
            // deactivates the children of every other group.
            if (screenTransform.childCount > 0) {

                bool state = screenTransform.name == enableScreenName ? true : false;

                foreach (Transform childTr in screenTransform) {
                    childTr.gameObject.SetActive(state);
                }

            }
        }
    }

    public void SearchingForLobbies(bool value) {
        // Starting or stopping a search always hides the must-be-connected notice.
        GameObject.Find("MustBeConnectedToSteamHolder").transform.GetChild(0).gameObject.SetActive(false);
        searchingForPlayersScreen.SetActive(value);
    }

    //Callback for lobby matchmaking
    public void OnLobbyMatchList_t(LobbyMatchList_t callback, bool bIOFailure) {
        // For example, 23 valid lobbies give three pages of 10, 10 and 3 entries, and the label
        // reads 1/3.
        uint matches = callback.m_nLobbiesMatching;
        int maxPerPage = 10;

        int currentPageAmount = 0;

        GameObject cPage = null;

        for (int i = 0; i < matches; i++) {
            // Invalid IDs are skipped and do not count toward a page's ten entries.
            if (SteamMatchmaking.GetLobbyByIndex(i).IsValid()) {

                // A new hidden page starts whenever the count is back at 0, which happens at the
                // first valid lobby and after every tenth.
                if (currentPageAmount == 0) {
                    cPage = Instantiate(lobbyPage, friendsLobbyHolder);
                    cPage.gameObject.SetActive(false);
                }

                CSteamID lobbyID = SteamMatchmaking.GetLobbyByIndex(i);

                GameObject lobby = Instantiate(joinableGamePrefab, cPage.transform);
                lobby.gameObject.SetActive(true);

                CSteamID owner = SteamMatchmaking.GetLobbyOwner(lobbyID);

                // The lobby ID is stored in the name so that JoinLobby(TextMeshProUGUI) can parse
                // it back.
                lobby.name = lobbyID.m_SteamID.ToString();

                // Shows the lobby's LobbyName data; a lobby without that key shows an empty
                // string.
                lobby.GetComponent<TextMeshProUGUI>().text = SteamMatchmaking.GetLobbyData(lobbyID, "LobbyName");

                currentPageAmount++;
                if(currentPageAmount >= maxPerPage) {
                    currentPageAmount = 0;
                }
            }
        }

        
        // With no valid lobbies, the no-matches screen shows with the label 1/1, unless the
        // join-failed screen is already up.
        if (friendsLobbyHolder.childCount == 0) {

            if(!onJoinFailedScreen.activeInHierarchy) {
                noMatchesFoundScreen.SetActive(true);
                searchingForPlayersScreen.SetActive(false);

                currentPageText.text = currentPageIndex + 1 + "/" + 1;
            }


        } else {
            searchingForPlayersScreen.SetActive(false);           
            noMatchesFoundScreen.SetActive(false);
            // Only the page at currentPageIndex is shown, which is 0 after a fresh search; the
            // other pages stay hidden as created.
            friendsLobbyHolder.GetChild(currentPageIndex).gameObject.SetActive(true);

            // The integer addition runs before the string concatenation, so index 0 with 3 pages
            // gives "1/3".
            currentPageText.text = currentPageIndex + 1 + "/" + friendsLobbyHolder.childCount;
        }


    }

    /// <summary>
    /// Repeats the parameterless JoinLobby: clear the pages, check Steam, then request a filtered
    /// lobby list.
    /// </summary>
    public void UpdateFriendsLobbies() {
        currentPageIndex = 0;

        foreach (Transform child in friendsLobbyHolder.transform) {
            Destroy(child.gameObject);
        }

        onJoinFailedScreen.gameObject.SetActive(false);

        noMatchesFoundScreen.SetActive(false);

        if (!SteamAPI.Init()) {

            ResetMainMenu();
            SearchingForLobbies(false);

            GameObject.Find("MustBeConnectedToSteamHolder").transform.GetChild(0).gameObject.SetActive(true);

            Debug.LogError(123);
            SetScreenState("NotConnectedToSteamServers");

            CancelInvoke("ResetMainMenu");
            Invoke("ResetMainMenu", 6);

            return;
        }


        GameObject.Find("MustBeConnectedToSteamHolder").transform.GetChild(0).gameObject.SetActive(false);

        SearchingForLobbies(true);

        GameObject.Find("MustBeConnectedToSteamHolder").transform.GetChild(0).gameObject.SetActive(false);

        SteamMatchmaking.AddRequestLobbyListStringFilter("game", "Monke", ELobbyComparison.k_ELobbyComparisonEqual);
        SteamAPICall_t c = SteamMatchmaking.RequestLobbyList();
        lobbyMatchList.Set(c, OnLobbyMatchList_t);
    }

    public void NextPage() {
        currentPageIndex++;

        // Wraps past the last page; with 3 pages, index 2 goes to 0.
        if (currentPageIndex >= friendsLobbyHolder.childCount) {
            currentPageIndex = 0;
        }

        UpdatePages();

    }

    public void PreviousPage() {
        currentPageIndex--;

        // Wraps below zero; with 3 pages, index 0 goes to 2.
        if (currentPageIndex < 0) {
            currentPageIndex = friendsLobbyHolder.childCount - 1;
        }

        UpdatePages();
    }

    public void UpdatePages() {
        // With no pages there is nothing to show, and GetChild would throw.
        if (friendsLobbyHolder.childCount == 0)
            return;

        foreach (Transform child in friendsLobbyHolder.transform) {
            child.gameObject.SetActive(false);
        }
        
        currentPageText.text = currentPageIndex + 1 + "/" + friendsLobbyHolder.childCount;

        friendsLobbyHolder.GetChild(currentPageIndex).gameObject.SetActive(true);
    }

    private void OnApplicationQuit() {
        // Leaves the current Steam lobby, the one held in steamLobby.LobbyID, when the application
        // quits.
        LeaveLobby();
    }

    public void LeaveLobby() {
        SteamMatchmaking.LeaveLobby(steamLobby.LobbyID);
        ResetMainMenu();
    }
}
