/*
 * Holds every player frozen behind an opaque fade screen until the host sees that all Steam lobby
 * members have loaded in, then fades the screen out and unfreezes everyone on each client. Start
 * publishes the local "loadedIn" lobby flag and schedules DelayedStart, which on the server polls
 * the lobby about once a second by invoking Start again, and offers an end-game button after 30
 * failed checks. Freezing and starting go through server commands that are relayed to all clients
 * as RPCs. A Steam lobby callback redraws the waiting list, and the replay event runs the whole
 * sequence again.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Steamworks;
using TMPro;

public class GameStartManager : NetworkBehaviour
{
    /// <summary>
    /// Steam handle that keeps OnLobbyDataUpdate_t receiving lobby data changes; OnDestroy
    /// unregisters it.
    /// </summary>
    protected Callback<LobbyDataUpdate_t> lobbyDataUpdate_t;

    public static GameStartManager instance;

    /// <summary>
    /// Counts failed server checks for loaded players since the last replay; at 30 the end-game
    /// button appears.
    /// </summary>
    private int connectionAttempts = 0;

    /// <summary>
    /// Seconds the fade coroutine waits before unfreezing; it is counted down to zero and set back
    /// to 3 only by OnGameReplay.
    /// </summary>
    public float fadeTimer = 3f;
    public Image fadeScreen;
    public UnityEvent onGameStarted;
    public UnityEvent onPlayersUnFrozen;

    public GameObject waitingText;

    /// <summary>
    /// Start runs again on replay and on every polling retry, so this guard keeps the replay
    /// listener, the Steam callback and the lobby flag from being set up more than once.
    /// </summary>
    bool listenOnce = false;

    public GameObject endGameButton;

    #region Startup

    /// <summary>
    /// The first instance becomes the static instance; any later one destroys its own game object.
    /// </summary>
    void Awake()
	{
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
	}

    void Start()
    {
        endGameButton.SetActive(false);
        fadeScreen.gameObject.SetActive(true);
        SetPlayersUIState(false);
        // Each client sends this request and the server relays it as an RPC, so every client
        // freezes every player.
        CmdSetPlayersState(false);

        CancelInvoke("DelayedStart");
        // The loaded-players check runs 0.01 seconds later in DelayedStart; cancelling first
        // leaves only one pending call.
        Invoke("DelayedStart", 0.01f);

        if(!listenOnce)
        {
            listenOnce = true;
            GameEndManager.instance.onGameReplay.AddListener(OnGameReplay);

            lobbyDataUpdate_t = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate_t);

            // UpdateLoadedPlayers reads this key to choose between the ready and not-ready icons
            // for this member.
            SteamMatchmaking.SetLobbyMemberData(GSimSteamLobby.instance.LobbyID, "loadedIn", "true");
        }

        UpdateText();
    }

    /// <summary>
    /// Cycles the waiting text through zero to three trailing dots once a second, so "connect.."
    /// becomes "connect..." and then "connect". Any other text is left as it is, but the timer
    /// keeps running. Rescheduling stops once the waiting text is hidden, which BeginFading does.
    /// </summary>
    void UpdateText()
    {
        if(waitingText.gameObject.activeInHierarchy)
        {
            var text = waitingText.GetComponent<TextMeshProUGUI>();
            if (text.text == "Waiting for players to connect")
            {
                text.text = "Waiting for players to connect.";
            }
            else if (text.text == "Waiting for players to connect.")
            {
                text.text = "Waiting for players to connect..";
            }
            else if (text.text == "Waiting for players to connect..")
            {
                text.text = "Waiting for players to connect...";
            }
            else if (text.text == "Waiting for players to connect...")
            {
                text.text = "Waiting for players to connect";
            }
            CancelInvoke("UpdateText");
            Invoke("UpdateText", 1f);
        }
        
    }

    /// <summary>
    /// Leaves the match from either side: clears the shared player list, stops the host or the
    /// client, leaves the Steam lobby and loads scene 0. RpcFailSafe also invokes it on the host 5
    /// seconds after a missing player is found.
    /// </summary>
    public void _OnEndGameButton()
	{
        GameManager.playersList.Clear();
        GameManager.OnGameReplay();
        if (isServer)
        {
            GSimNetworkManager.instance.StopHost();
        }
        else
        {
            GSimNetworkManager.instance.StopClient();
            
        }
        GSimSteamLobby.instance.LeaveLobby();
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
	}

    void OnLobbyDataUpdate_t(LobbyDataUpdate_t callback)
    {
        UpdateLoadedPlayers();
    }

    /// <summary>
    /// First blanks every row under the first child of waitingText, then fills row i for lobby
    /// member i with a name and icons. There must be at least as many rows as lobby members, or
    /// GetChild throws.
    /// </summary>
    void UpdateLoadedPlayers()
    {
        var children = waitingText.transform.GetChild(0);
        foreach(Transform x in children)
        {
            x.GetComponent<TextMeshProUGUI>().text = "";
            x.Find("BlackDot").GetComponent<Image>().enabled = false;
            x.Find("ReadyImage").GetChild(0).GetComponent<Image>().enabled = false;
            x.Find("ReadyImage").GetChild(1).GetComponent<Image>().enabled = false;
            x.Find("NotReadyImage").GetChild(0).GetComponent<Image>().enabled = false;
            x.Find("NotReadyImage").GetChild(1).GetComponent<Image>().enabled = false;
        }

        var lobbyID = GSimSteamLobby.instance.LobbyID;
        int amount = SteamMatchmaking.GetNumLobbyMembers(lobbyID);
        for (int i = 0; i < amount; i++)
        {
            CSteamID player = SteamMatchmaking.GetLobbyMemberByIndex(lobbyID, i);
            string loadedIn = SteamMatchmaking.GetLobbyMemberData(lobbyID, player, "loadedIn");

            
            var ch = children.GetChild(i);
            ch.Find("BlackDot").GetComponent<Image>().enabled = true;
            string playerName = "";
            // The local user's name comes from GetPersonaName; every other member's name comes
            // from GetFriendPersonaName.
            if(player == GSimSteamLobby.instance.SteamID)
            {
                playerName = SteamFriends.GetPersonaName();
            }
            else
            {
                playerName = SteamFriends.GetFriendPersonaName(player);
            }
            ch.GetComponent<TextMeshProUGUI>().text = playerName;
            // Only the exact string "true" counts as loaded, so a member with no data yet shows
            // the not-ready icons.
            if (loadedIn == "true")
            {
                ch.Find("ReadyImage").GetChild(0).GetComponent<Image>().enabled = true;
                ch.Find("ReadyImage").GetChild(1).GetComponent<Image>().enabled = true;
                ch.Find("NotReadyImage").GetChild(0).GetComponent<Image>().enabled = false;
                ch.Find("NotReadyImage").GetChild(1).GetComponent<Image>().enabled = false;
            }
            else
            {
                ch.Find("ReadyImage").GetChild(0).GetComponent<Image>().enabled = false;
                ch.Find("ReadyImage").GetChild(1).GetComponent<Image>().enabled = false;
                ch.Find("NotReadyImage").GetChild(0).GetComponent<Image>().enabled = true;
                ch.Find("NotReadyImage").GetChild(1).GetComponent<Image>().enabled = true;
            }
        }

    }

    /// <summary>
    /// Returns to the frozen state with an opaque screen and resets the attempt counter and fade
    /// timer. Start is then called 3 seconds later to run the loading sequence again.
    /// </summary>
    void OnGameReplay()
    {
        fadeTimer = 3f;
        connectionAttempts = 0;
        // A duration of zero makes the fade screen fully opaque at once.
        fadeScreen.CrossFadeAlpha(1f, 0f, true);
        fadeScreen.gameObject.SetActive(true);
        SetPlayersUIState(false);
        CmdSetPlayersState(false);
        CancelInvoke("Start");
        Invoke("Start", 3f);
    }

    /// <summary>
    /// Re-applies the frozen state on every call. Only the server goes on to check the lobby;
    /// clients just wait for RpcStartGame.
    /// </summary>
    void DelayedStart()
    {
        fadeScreen.CrossFadeAlpha(1f, 0f, true);
        fadeScreen.gameObject.SetActive(true);
        SetPlayersUIState(false);
        CmdSetPlayersState(false);

        if (isServer)
        {
            // Each retry waits 1 second plus the 0.01 second delay in Start, so 30 retries take
            // about 30 seconds. After that the host gets the end-game button, a free cursor and no
            // camera control, while polling continues.
            if(connectionAttempts >= 30)
            {
                endGameButton.SetActive(true);
                var lPlayer = GameManager.GetLocalPlayer();
                if(lPlayer != null)
                {
                    lPlayer.cameraController.enabled = false;
                }
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }


            if (!GSimSteamLobby.instance.HasEveryoneLoadedIn)
            {
                // Retries by running Start again, which schedules DelayedStart once more.
                CancelInvoke("Start");
                Invoke("Start", 1.0f);
                connectionAttempts++;
                return;
            }
            CmdStartGame();
        }
    }

    /// <summary>
    /// With requiresAuthority false, any client may call this; the server only relays the state to
    /// all clients.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdSetPlayersState(bool state)
	{
        RpcSetPlayersState(state);
	}

    [ClientRpc]
    void RpcSetPlayersState(bool state)
    {
        SetPlayersState(state);
    }

    /// <summary>
    /// Given true, a player's rigidbody stops being kinematic, its movement is reset and the puppet
    /// goes active. Given false, the player is frozen and both the rigidbody and the puppet become
    /// kinematic. Null entries are skipped.
    /// </summary>
    void SetPlayersState(bool state)
    {
        foreach (var x in GameManager.playersList)
        {
            if (x.Value != null)
            {
                x.Value.CharacterMeleeDemo.GetComponent<Rigidbody>().isKinematic = !state;
                if (state)
                {
                    x.Value.ResetMovement();
                    x.Value.PM.SwitchToActiveMode();
                    x.Value.PM.mode = RootMotion.Dynamics.PuppetMaster.Mode.Active;
                }
                else
                {
                    x.Value.FreezePlayer();
                    x.Value.PM.SwitchToKinematicMode();
                    x.Value.PM.mode = RootMotion.Dynamics.PuppetMaster.Mode.Kinematic;
                }
            }


        }
    }

    #endregion

    [Command(requiresAuthority = false)]
    void CmdStartGame()
    {
        RpcStartGame();
    }

    [ClientRpc]
    void RpcStartGame()
    {
        BeginFading();
        onGameStarted.Invoke();
    }

    protected void BeginFading()
    {
        Cursor.lockState = CursorLockMode.Confined;
        // fadeScreen converts to a bool through Unity's object check, so the cursor is visible
        // while the Image exists.
        Cursor.visible = fadeScreen;
        endGameButton.SetActive(false);
        // Hiding the waiting text also ends the UpdateText loop.
        waitingText.gameObject.SetActive(false);
        StartCoroutine("FadeToGameScreen");
    }

    protected IEnumerator FadeToGameScreen()
    {
        // CrossFadeAlpha starts one 3 second fade to clear. fadeTimer only decides when the loop
        // ends, which is after about 3 seconds, when the fade is done.
        fadeScreen.CrossFadeAlpha(0.0f, 3f, false);
        while (fadeTimer > 0.0f)
        {
            fadeTimer -= Time.deltaTime;
            yield return null;
        }

        // Each client unfreezes everyone locally once its own fade ends, without going through the
        // command.
        fadeScreen.gameObject.SetActive(false);
        SetPlayersState(true);
        SetPlayersUIState(true);
        onPlayersUnFrozen.Invoke();
        
        // Every client that finishes the fade sends this, so each client receives RpcFailSafe once
        // per such client.
        CmdFailSafe();

        yield return null;
    }

    void SetPlayersUIState(bool state)
	{
        var lPlayer = GameManager.GetLocalPlayer();
        if (lPlayer != null)
        {
            var canvas = lPlayer.GetComponentInChildren<Canvas>();
            if (canvas != null)
            {
                canvas.enabled = state;
            }
        }
    }

    [Command(requiresAuthority = false)]
    void CmdFailSafe()
    {
        RpcFailSafe();
    }

    [ClientRpc]
    void RpcFailSafe()
	{
        //Yes its called twice and yes its stupid. BUT it fixes the bug where other players were still frozen if the connection was super slow!
        onPlayersUnFrozen.Invoke();

        // Only the host in a multiplayer game compares the current lobby size with the size at
        // game start. If it is smaller, the host reports the failure and ends the game 5 seconds
        // later.
        if (!SinglePlayerManager.instance.IsSinglePlayer)
        {
            if (isServer && GSimSteamLobby.instance.AmountOfPlayers < GSimSteamLobby.instance.numberOfPlayersWeStartedTheGameWith)
            {
                GSimMainMenu.instance.PlayerFailedToConnect();
                Invoke("_OnEndGameButton", 5f);
                Debug.LogError("Not enough players");
            }
        }

    }

    /// <summary>
    /// Unregisters the Steam callback so it no longer calls into this destroyed component.
    /// </summary>
    void OnDestroy()
	{
        if (lobbyDataUpdate_t != null)
        {
            lobbyDataUpdate_t.Unregister();
        }
    }
}
