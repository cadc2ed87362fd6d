/*
 * Shows the end-of-round screen and keeps rematch and leave actions in step across all peers. Each
 * Cmd method has requiresAuthority set to false, so any client can call it; the server then relays
 * the call to every client through the matching Rpc method. Update keeps the cursor free while
 * isOnEndScreen is set. The replay RPC clears that flag and hides the canvas.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using PWCommon5;
using UnityEngine.SceneManagement;

public class GameEndManager : NetworkBehaviour
{
    public static GameEndManager instance;
    /// <summary>
    /// Singleton; a second copy destroys only this component, not its GameObject.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
            Destroy(this);
    }

    bool wantsRematch;

    public UnityEvent onGameReplay;
    public UnityEvent onGameEnd;
    public GameObject canvas;
    public bool isOnEndScreen;
    public TextMeshProUGUI whoWonText;

    [Command(requiresAuthority = false)]
    public void CmdOnGameEnded(TaskType winner)
    {
        RpcOnGameEnded(winner);
    }

    [ClientRpc]
    void RpcOnGameEnded(TaskType winner)
    {

        // Any winner other than Toddler falls to the Granny text.
        if (winner == TaskType.Toddler)
        {
            whoWonText.text = "Grandson wins!";
        } else
        {
            whoWonText.text = "Granny wins!";
        }

        // The canvas and isOnEndScreen are set inside the loop, so the screen appears only if at
        // least one non-null player is registered.
        foreach (KeyValuePair<string, Player> playerEntry in GameManager.playersList)
        {
            if (playerEntry.Value != null)
            {
                playerEntry.Value.OnEndGame();
                canvas.gameObject.SetActive(true);
                isOnEndScreen = true;
            }
        }
        onGameEnd.Invoke();

    }

    public void OnReplayLevel()
    {
        // The command is sent on every press whatever wantsRematch now holds, so a single press
        // restarts the round for all clients.
        wantsRematch = !wantsRematch;
        CmdReplayButtonPressed();
    }

    private void Update()
    {
        if (isOnEndScreen)
        {
            // The camera controller is disabled only on a frame when the cursor is hidden; after
            // that the cursor stays visible and this branch is skipped.
            if (Cursor.visible == false)
            {
                GameManager.GetLocalPlayer().cameraController.enabled = false;
                Cursor.visible = true;
            }

            if (Cursor.lockState != CursorLockMode.None)
                Cursor.lockState = CursorLockMode.None;

        }

    }

    [Command(requiresAuthority =false)]
    public void CmdReplayButtonPressed()
    {
        RpcReplayButtonPressed();
    }

    [ClientRpc]
    void RpcReplayButtonPressed()
    {   Chat.instance.OnLoseBalance();
        // Clearing the flag first stops Update from forcing the cursor free once play resumes.
        isOnEndScreen = false;
        GameManager.OnGameReplay();

        onGameReplay.Invoke();
        canvas.gameObject.SetActive(false);
    }

    public void OnExitButton()
    {
        CmdLeaveGame();
    }

    [Command(requiresAuthority = false)]
    void CmdLeaveGame()
    {
        RpcLeaveGame();
    }

    [ClientRpc]
    void RpcLeaveGame()
    {
        // Runs on every client, so the whole session leaves the lobby together.
        GSimSteamLobby.instance.LeaveLobby();

        GameManager.playersList.Clear();
        GameManager.OnGameReplay();

        // On the host isServer is true, so it stops both server and client; plain clients only
        // stop their own connection.
        if (isServer)
        {
            GSimNetworkManager.instance.StopHost();

        }
        else
        {
            GSimNetworkManager.instance.StopClient();

        }



        SceneManager.LoadScene(0);
        Debug.LogError("Shut down");
    }

    public void OnExitGame()
    {

    }


}
