/*
 * Runs a single chat window that survives scene loads. It polls once a second until the local
 * player exists, then hooks that player's lose-balance event so falling closes the chat. Each
 * frame Update decides whether the canvas shows. HandleChat then toggles typing on Return and,
 * while typing, freezes the player. LerpFade fades lines out or snaps them visible. Outgoing text
 * leaves through OnEndEdit to the player's chat command, and incoming text arrives through
 * RecieveText as a new line at the top.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Chat : MonoBehaviour
{
    public static Chat instance;
    Player localPlayer;
    public GameObject canvas;
    public GameObject textPrefab;
    public Transform textHolder;
    public TMP_InputField inputfield;
    public Image panel;
    public bool IsTyping { get; private set; }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // A second copy destroys itself, so the first instance stays the only chat and is the
            // one kept across scenes.
            Destroy(gameObject);
        }

        DontDestroyOnLoad(instance);
    }

    void Start()
    {
        FindPlayer();
    }

    /// <summary>
    /// The instance outlives scenes, so the local player has to be looked up again after every
    /// load.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        FindPlayer();
    }

    #region Chat Functionality
    void FindPlayer()
    {
        localPlayer = GameManager.GetLocalPlayer();
        if (localPlayer != null)
        {
            localPlayer.puppet.onLoseBalance.unityEvent.AddListener(OnLoseBalance);
        }
        else
        {
            // Cancelling first keeps a single retry chain running, even if Start and a scene load
            // both start searching.
            CancelInvoke("FindPlayer");
            Invoke("FindPlayer", 1);
        }
    }

    public void OnLoseBalance()
    {
        DisableChat();
        IsTyping = false;
        inputfield.DeactivateInputField();
    }
    void Update()
    {
        // Order matters: single player and a missing player hide the canvas. The escape menu only
        // drops typing and leaves the canvas as it was. HandleChat and LerpFade run only when all
        // three checks pass.
        if (SinglePlayerManager.instance != null && SinglePlayerManager.instance.IsSinglePlayer)
        {
            canvas.SetActive(false);
            return;
        }
        else if (EscapeMenu.isEscapeEnabled)
        {
            inputfield.DeactivateInputField();
            IsTyping = false;
            return;
        }
        else if (localPlayer == null)
        {
            canvas.SetActive(false);
            return;
        }
        else
        {
            canvas.SetActive(true);
        }

        HandleChat();

        LerpFade();

    }
    void HandleChat()
    {
        // Escape cancels typing without sending anything and hands control back to the player,
        // including a non-kinematic rigidbody.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            SetPlayerState(true);
            inputfield.DeactivateInputField();
            IsTyping = false;

            localPlayer.CharacterMeleeDemo.GetComponent<Rigidbody>().isKinematic = false;

            return;
        }
        if (Input.GetKeyUp(KeyCode.Return))
        {
            // Return starts typing when idle and ends it when typing, restoring control in the
            // second case.
            IsTyping = !IsTyping;
            if (IsTyping)
            {
                EnableChat();
            }
            else
            {
                SetPlayerState(true);
                inputfield.DeactivateInputField();
                localPlayer.CharacterMeleeDemo.GetComponent<Rigidbody>().isKinematic = false;
            }
        }
        if (IsTyping)
        {
            // Reapplied every frame while typing, so movement values set elsewhere during the
            // frame can't move the character.
            localPlayer.CharacterMeleeDemo.GetComponent<Rigidbody>().isKinematic = true;
            localPlayer.UCTP.state.move = Vector3.zero;
            localPlayer.UCTP._v = 0;
            localPlayer.animator.SetFloat("Forward", 0);
        }

    }
    bool recievedText;
    void LerpFade()
    {
        // When idle, lines and panel fade to transparent over 3 seconds. When typing, or on the
        // frame a message arrived, they snap to full alpha with zero duration. That second block
        // runs after the first, so it overrides the fade for that frame.
        if (!IsTyping)
        {
            foreach (Transform item in textHolder)
            {
                if (item != null)
                {
                    TextMeshProUGUI tmp = item.GetComponent<TextMeshProUGUI>();
                    if (tmp != null)
                    {
                        tmp.CrossFadeAlpha(0, 3, false);
                    }
                }
            }
            panel.CrossFadeAlpha(0, 3, false);
        }

        if (IsTyping || recievedText)
        {
            // Cleared at once so a received message shows fully for one frame, and the 3-second
            // fade starts again on the next idle frame.
            recievedText = false;

            foreach (Transform item in textHolder)
            {
                if (item != null)
                {
                    TextMeshProUGUI tmp = item.GetComponent<TextMeshProUGUI>();
                    if (tmp != null)
                    {
                        tmp.CrossFadeAlpha(1, 0, false);
                    }
                }
            }
            panel.CrossFadeAlpha(1, 0, false);

        }
    }
    void EnableChat()
    {
        SetPlayerState(false);
        inputfield.ActivateInputField();
    }

    void DisableChat()
    {
        SetPlayerState(true);
    }

    public void ShowTextBox()
    {
        inputfield.gameObject.SetActive(true);
    }

    /// <summary>
    /// true gives the player control with a locked, hidden cursor. false frees and shows the cursor
    /// and disables movement, melee and camera components. Both zero the Forward animator value.
    /// </summary>
    void SetPlayerState(bool state)
    {
        if (state)
        {
            Cursor.lockState = CursorLockMode.Locked;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;

        }
        if (localPlayer != null)
        {
            localPlayer.UCTP.canMove = state;
            localPlayer.UCTP.enabled = state;

            localPlayer.CharacterMeleeDemo.enabled = state;
            localPlayer.cameraController.enabled = state;
            localPlayer.UCTP._v = 0;
            localPlayer.animator.SetFloat("Forward", 0);

        }
        Cursor.visible = !state;
    }

    public void OnEndEdit()
    {
        // Empty input is never sent, but the field is cleared and deactivated either way.
        if (inputfield.text != "")
        {
            localPlayer.CmdSendChat(GSimSteamLobby.instance.SteamUserName, inputfield.text);
        }

        inputfield.text = "";
        inputfield.DeactivateInputField();
    }

    public void OnDeselect()
    {
        DisableChat();
    }

    public void RecieveText(string senderName, string message)
    {
        inputfield.gameObject.SetActive(false);
        ShowTextBox();

        recievedText = true;

        GameObject gO = Instantiate(textPrefab, textHolder);
        gO.SetActive(true);
        // Index 0 puts the newest line first.
        gO.transform.SetSiblingIndex(0);

        TextMeshProUGUI chatLine = gO.GetComponent<TextMeshProUGUI>();
        chatLine.text = senderName + ": " + message;
        // Example: with six lines, a seventh makes the count 7, and the child at index 6, the
        // oldest, is destroyed, so at most six stay.
        if (textHolder.childCount >= 7)
        {
            Destroy(textHolder.GetChild(6).gameObject);
        }
    }


    #endregion
}
