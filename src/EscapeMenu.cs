/*
 * Runs the in-game pause menu as a single instance: Escape toggles it, opening it freezes the
 * local player and frees the cursor, and closing it restores movement, the camera and the cursor
 * lock. The settings controls write mouse inversion, sensitivity, volumes and the language filter
 * to PlayerPrefs and save at once. Start loads those values back into the sliders, toggles and
 * audio, defaulting to sensitivity 1, music 0.15 and master 0.5. Quitting goes through a server
 * command that broadcasts an RPC, so every client leaves the lobby, clears the player list, stops
 * hosting or its client, and reloads scene 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Steamworks;
using Mirror;

public class EscapeMenu : NetworkBehaviour
{
    /// <summary>
    /// The first instance wins in Awake; any later copy destroys its whole GameObject.
    /// </summary>
    public static EscapeMenu instance;
    GameObject escapeMenuHolder; // For ease
    public Slider masterAudioSlider;
    public Slider musicAudioSlider;
    public static bool isEscapeEnabled = false;

    /// <summary>
    /// Set only on the client whose QuitGame began the shutdown, so that client skips the
    /// "PlayerLeftScreen" in RpcLeaveGame.
    /// </summary>
    bool playerThatLeft; // Continue Button

    public Player localPlayer // No error checking and the such for this since we should always have a local player while this is called
    {
        get{ return GameManager.GetLocalPlayer(); }
    }

    #region Mouse

        public void SetMouseX(Toggle toggle)// This toggle is flipped, so when true mouse is inverted. Dont want to change the names of the PlayerPrefs :(
        {
            // Stores 1 when the toggle is on and 0 otherwise; SetMouseButtonToggles reads back any
            // nonzero value as on.
            if (toggle.isOn) { PlayerPrefs.SetInt("MouseX", 1); }
            else { PlayerPrefs.SetInt("MouseX", 0); }

            PlayerPrefs.Save();
        }
        public void SetMouseY(Toggle toggle)
        {
            if (toggle.isOn) { PlayerPrefs.SetInt("MouseY", 1); }
            else { PlayerPrefs.SetInt("MouseY", 0); }
            PlayerPrefs.Save();
        }

        public void MouseSensitivitySlider(Slider slider)
        {
            PlayerPrefs.SetFloat("MouseSensitivity", slider.value);

            // Moving the slider away from 1 unticks the sibling SetToDefault toggle, found by name
            // under the slider's parent.
            if(slider.value != 1)
            {
                slider.transform.parent.Find("SetToDefault").GetComponent<Toggle>().isOn = false;

            }
            PlayerPrefs.Save();
        }

        public void SetMouseSensitivityToDefault(Slider slider)
        {
            slider.value = 1;
            PlayerPrefs.SetFloat("MouseSensitivity", 1);
           
            PlayerPrefs.Save();
        }

    #endregion

    #region Audio

        public void SetMasterVolumeLevel()
        {
            AudioListener.volume = masterAudioSlider.value;
            PlayerPrefs.SetFloat("MasterVolume", masterAudioSlider.value);
            PlayerPrefs.Save();
        }
        public void SetBackgroundMusicVolumeLevel()
        {
            // Music volume is set on the AudioSource of GenericAudioPlayer.instance, while master
            // volume goes through AudioListener.volume, which scales all audio.
            GenericAudioPlayer.instance.GetComponent<AudioSource>().volume = musicAudioSlider.value;
            PlayerPrefs.SetFloat("BackgroundMusicVolume", musicAudioSlider.value);
            PlayerPrefs.Save();
        }
       
    #endregion

    private void Awake()
    {
        if (instance == null) { instance = this; }
        else { Destroy(gameObject); }
    }

    void Start()
    {
        // Update and both enable and disable methods use this holder, so they depend on Start
        // having found it by name.
        escapeMenuHolder = transform.Find("EscapeMenuHolder").gameObject ;

        if (PlayerPrefs.HasKey("MouseSensitivity") == false)
        {
            // Written before SetMouseButtonToggles so the sensitivity slider shows 1 on first
            // launch; it is saved at the end of SetVolumeLevel.
            PlayerPrefs.SetFloat("MouseSensitivity", 1f);
        }

        SetMouseButtonToggles();
        SetVolumeLevel();

        // Hooks the game-start event so every new round begins with the menu closed.
        GameStartManager.instance.onGameStarted.AddListener(OnGameReplay);
    }

    void OnGameReplay()
    {
        DisableEscapeMenu();
    }

    void SetMouseButtonToggles()
    {
        Transform togX = transform.GetChild(0).Find("MouseSettingsHolder").Find("InvertMouseText").Find("ToggleX");
        Transform togY = transform.GetChild(0).Find("MouseSettingsHolder").Find("InvertMouseText").Find("ToggleY");
        // The slider path uses child indices 0 and 2, so reordering the menu hierarchy changes
        // what is found.
        transform.GetChild(0).GetChild(2).Find("MouseSensitivitySlider").Find("Slider").GetComponent<Slider>().value = PlayerPrefs.GetFloat("MouseSensitivity");

        if (PlayerPrefs.GetInt("MouseX") == 0) { togX.GetComponent<Toggle>().isOn = false; }
        else { togX.GetComponent<Toggle>().isOn = true; }

        if (PlayerPrefs.GetInt("MouseY") == 0) { togY.GetComponent<Toggle>().isOn = false; }
        else { togY.GetComponent<Toggle>().isOn = true; }
    }

    void SetVolumeLevel()
    {

        AudioSource musicAudioSource = GenericAudioPlayer.instance.GetComponent<AudioSource>();

        if(PlayerPrefs.HasKey("BackgroundMusicVolume"))
        {
            musicAudioSource.volume = PlayerPrefs.GetFloat("BackgroundMusicVolume");
        }
        else if(!PlayerPrefs.HasKey("BackgroundMusicVolume"))
        {
            musicAudioSource.volume = 0.15f;
        }

        if (PlayerPrefs.HasKey("MasterVolume")) 
        {
            AudioListener.volume = PlayerPrefs.GetFloat("MasterVolume");
        }
        else
        {
            AudioListener.volume = 0.50f;
        }

        // The sliders take the values just applied, so they show the defaults when no preference
        // is stored.
        transform.GetChild(0).Find("ButtonHolder").Find("MusicAudio").Find("Slider").GetComponent<Slider>().value = musicAudioSource.volume;
        transform.GetChild(0).Find("ButtonHolder").Find("MasterAudioHolder").Find("Slider").GetComponent<Slider>().value = AudioListener.volume;

        PlayerPrefs.Save();

    }

    void Update()
    {
        // On the end screen the menu is forced shut, the cursor is freed, and Escape is ignored.
        if(GameEndManager.instance.isOnEndScreen)
        {
            if (escapeMenuHolder.activeInHierarchy)
            {
                escapeMenuHolder.SetActive(false);
                EnableCursor();
            }

            return;
        }

        // Any Escape release frees the cursor, but the menu only toggles once at least one player
        // is listed.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            EnableCursor();
        }

        if (GameManager.playersList.Count <= 0) { return; }

        if (Input.GetKeyUp(KeyCode.Escape))
        {   
            if (!escapeMenuHolder.activeInHierarchy)
            {
                EnableEscapeMenu();
            }
            else
            {                             
                DisableEscapeMenu();
            }
        }
    }

    public void SetLanguageFilter()
    {
        // Flips the filter and stores the new state as 1 for on and 0 for off.
        if(TextManager.LanguageFilter == true)
        {
            PlayerPrefs.SetInt("LanguageFilter", 0);
            TextManager.LanguageFilter = false;
        }
        else if (TextManager.LanguageFilter == false)
        {
            PlayerPrefs.SetInt("LanguageFilter", 1);
            TextManager.LanguageFilter = true;
        }

        PlayerPrefs.Save();
    }

    public void EnableEscapeMenu()
    {
        // The static flag changes even without a local player, though the panel opens only when
        // one exists.
        isEscapeEnabled = true;

        if (localPlayer != null)
        {
            escapeMenuHolder.SetActive(true);

            // Every child is hidden first and then only the background, close button and button
            // holder are shown, which resets any sub-panel or exit confirmation left open last
            // time.
            for (int i = 0; i < escapeMenuHolder.transform.childCount; i++)
            {
                escapeMenuHolder.transform.GetChild(i).gameObject.SetActive(false);
            }

            escapeMenuHolder.transform.Find("BackgroundImage").gameObject.SetActive(true);
            escapeMenuHolder.transform.Find("CloseMenuButton").gameObject.SetActive(true);
            escapeMenuHolder.transform.Find("ButtonHolder").gameObject.SetActive(true);
            escapeMenuHolder.transform.Find("ButtonHolder").Find("ExitGameButton").Find("AreYouSureText").gameObject.SetActive(false);
            DisablePlayerBehaviours();
            EnableCursor();
        }
    }

    public void DisableEscapeMenu()
    {
        isEscapeEnabled = false;

        if (localPlayer != null)
        {
            escapeMenuHolder.SetActive(false);
            EnablePlayerBehaviours();
            DisableCursor();
        }
    }

    void DisablePlayerBehaviours()
    {
        // Before everyone has loaded, the camera controller is left alone and only the player is
        // frozen and the cursor freed.
        if (GSimSteamLobby.instance.HasEveryoneLoadedIn)
        {
            localPlayer.FreezePlayer();
            localPlayer.cameraController.enabled = false;
            localPlayer.cameraController.lockCursor = false;
        }
        else
        {
            localPlayer.FreezePlayer();     
            EnableCursor();
        }
    }

    void EnablePlayerBehaviours()
    {
        localPlayer.ResetMovement();
        localPlayer.cameraController.enabled = true;
        localPlayer.cameraController.lockCursor = true;
    }

    void EnableCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void DisableCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    public void QuitGame()
    {
            
        playerThatLeft = true;
        CmdLeaveGame();
    }

    /// <summary>
    /// requiresAuthority = false lets any client send the leave request to the server, not only the
    /// object's owner.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdLeaveGame()
    {
        RpcLeaveGame();
    }

    [ClientRpc]
    void RpcLeaveGame()
    {
        if(playerThatLeft == false)
        {
            GSimMainMenu.instance.SetMenuActive("PlayerLeftScreen");  
        }

        playerThatLeft = false;

        GSimSteamLobby.instance.LeaveLobby();
        GameManager.playersList.Clear();
        GameManager.OnGameReplay();

        // The host stops both server and client; other clients only disconnect, and every client
        // then loads scene 0.
        if (isServer == true)
        {
            GSimNetworkManager.instance.StopHost();
        }
        else
        {
            GSimNetworkManager.instance.StopClient();
        }

        SceneManager.LoadScene(0);
    }
}
