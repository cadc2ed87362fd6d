/*
 * Drives the late stages of a networked match from task progress: toddler and granny task counters
 * start a cop countdown, turn grannys insane, and start a bleed-out timer that ends the match.
 * Task events come in through listeners registered in Start. Each resulting change is sent as a
 * Command that the server passes on as a ClientRpc, so every client sets the same flags. Update
 * then checks those flags every frame to dim lights, crossfade music, tick timers and refresh
 * text, and on the server only it enables the gate and spawns police. OnGameReplay returns every
 * flag, timer, light and audio setting to its starting value.
 */
using System;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class InsanitySceneController : NetworkBehaviour
{
    public GameObject policePrefab;

    public Transform spawnPoint1;

    public Transform spawnPoint2;

    public List<Light> lights = new List<Light>();

    public AudioClip scaryAudio;

    /// <summary>
    /// Added to light intensity in UpdateLights, so it is the intensity the lights end at when
    /// insanity is at its maximum.
    /// </summary>
    public float minLightLevel;

    public bool HasInsanityStarted { get; private set; }

    private float insanityLevel = 0f;

    /// <summary>
    /// Number of seconds insanityLevel takes to reach its cap, since it grows by Time.deltaTime. At
    /// 0, the music switches to the scary clip at once.
    /// </summary>
    public float maxInsanityLevel = 0f;

    /// <summary>
    /// Music volume saved by StartInsanity and restored on replay; it stays 0 until StartInsanity
    /// runs.
    /// </summary>
    private float currentPlayerSetVolume;

    /// <summary>
    /// Ensures the scary clip is assigned and played once, because calling Play every frame would
    /// keep restarting it.
    /// </summary>
    private bool switchAudio;

    /// <summary>
    /// Multiplies Time.deltaTime in the fade-out lerp of ControlMood; larger values silence the old
    /// music faster.
    /// </summary>
    public float slowlySiwtchSongsLerp;

    /// <summary>
    /// Cops spawn only after this is true; it is set by toddler task index 4 or by OnGateOpened.
    /// </summary>
    private bool isGateOpened;

    private bool haveCopsBeenCalled;

    private bool hasSpawnedCops;

    public float currentCopCountDown;

    public float copsETA;

    /// <summary>
    /// Copied from copsETA in Start so replay can restore the countdown after it has run down.
    /// </summary>
    private float defaultCopEta;

    private bool isBleedingOut;

    public float bleedOutTimer;

    /// <summary>
    /// Copied from bleedOutTimer in Start for the same reason.
    /// </summary>
    private float deaultBleedOutTimer;

    /// <summary>
    /// Set once the crouch key is held; OnGameReplay does not clear it, so the hint stays hidden
    /// after a replay.
    /// </summary>
    private bool hasCrouched;

    public TextMeshProUGUI copETAText;

    public TextMeshProUGUI bloodLossText;

    public TextMeshProUGUI crouchText;

    public GameObject canvas;

    /// <summary>
    /// Police spawned by CmdSpawnCops on the server, kept so replay can destroy them.
    /// </summary>
    private List<GameObject> police = new List<GameObject>();



    /// <summary>
    /// Set directly in HandleCops on the server and again by RpcEnableGate on every client.
    /// </summary>
    private bool isGateEnabled;

    private void Start()
    {
        // Defaults are copied before any listener is registered, so they hold the Inspector values
        // and not values changed by play.
        deaultBleedOutTimer = bleedOutTimer;
        currentCopCountDown = copsETA;
        defaultCopEta = copsETA;
        TaskManager.instance.onToddlerCompletedTask.AddListener(OnToddlerCompletedTask);
        TaskManager.instance.onGrannyCompletedTask.AddListener(OnGrannyCompletedTask);
        GameStartManager.instance.onPlayersUnFrozen.AddListener(OnGameStarted);
        GameEndManager.instance.onGameReplay.AddListener(OnGameReplay);
    }

    /// <summary>
    /// Shows the canvas but keeps both timers hidden until their events fire. Only a granny hides
    /// the crouch hint; if there is no local player yet, the hint stays visible.
    /// </summary>
    public void OnGameStarted()
    {
        canvas.SetActive(value: true);
        copETAText.gameObject.SetActive(value: false);
        bloodLossText.gameObject.SetActive(value: false);
        Player localPlayer = GameManager.GetLocalPlayer();
        if (localPlayer != null && localPlayer.PlayerType == TaskType.Granny)
        {
            crouchText.gameObject.SetActive(value: false);
        }
    }

    public void OnGameReplay()
    {
        isGateEnabled = false;
        isGateOpened = false;
        HasInsanityStarted = false;
        insanityLevel = 0f;
        switchAudio = false;
        currentCopCountDown = defaultCopEta;
        haveCopsBeenCalled = false;
        hasSpawnedCops = false;
        isBleedingOut = false;
        bleedOutTimer = deaultBleedOutTimer;
        // Passing false relays to all clients, which disable the cannibal controller and re-enable
        // kicking on every granny.
        CmdStartInsanityForGrannys(value: false);
        canvas.SetActive(value: true);
        copETAText.gameObject.SetActive(value: false);
        bloodLossText.gameObject.SetActive(value: false);

        foreach (Light light in lights)
        {
            // Lights go back to full intensity 1, not to whatever they were set to in the scene.
            light.intensity = 1f;
        }

        GenericAudioPlayer.instance.transform.GetComponent<AudioSource>().volume = currentPlayerSetVolume;
        GenericAudioPlayer.instance.transform.GetComponent<AudioSource>().clip = GenericAudioPlayer.instance.backgroundMusic;
        GenericAudioPlayer.instance.transform.GetComponent<AudioSource>().Play();

        foreach (KeyValuePair<string, Player> players in GameManager.playersList)
        {
            if (players.Value.PlayerType == TaskType.Granny)
            {
                players.Value.GetComponent<GrannyCannibleController>().EndInsanity();
            }
            else if (players.Value.PlayerType == TaskType.Toddler)
            {
                players.Value.skinnedMeshController.ResetSkin();
            }
        }

        // NetworkServer.Destroy belongs to the server, so only the server removes police. Null
        // entries are skipped in case a police object was already destroyed.
        if (isServer)
        {
            foreach (GameObject item in police)
            {
                if (item != null)
                {
                    NetworkServer.Destroy(item);
                }
            }
            police.Clear();
            police = new List<GameObject>();
        }
    }



    /// <summary>
    /// Index 2 sets the flag locally at once and through the Rpc on all clients. Index 4 marks the
    /// gate opened on this client only.
    /// </summary>
    public void OnToddlerCompletedTask()
    {
        if (TaskManager.instance.ToddlerTaskIndex == 2)
        {
            haveCopsBeenCalled = true;
            CmdCallCopsInsanity();
        }
        if (TaskManager.instance.ToddlerTaskIndex == 4)
        {
            isGateOpened = true;
        }
    }

    /// <summary>
    /// Index 2 starts insanity for every granny, and index 3 starts the shared bleed-out timer.
    /// </summary>
    public void OnGrannyCompletedTask()
    {
        if (TaskManager.instance.GrannyTaskIndex == 2)
        {
            CmdStartInsanityForGrannys(value: true);
        }
        if (TaskManager.instance.GrannyTaskIndex == 3)
        {
            CmdOnBleedOut();
        }
    }

    /// <summary>
    /// requiresAuthority false lets any client call commands on this scene object even though that
    /// client does not own it.
    /// </summary>
    [Command(requiresAuthority = false)]

    private void CmdStartInsanityForGrannys(bool value)
    {
        RpcStartInsanityForGrannys(value);
    }

    [ClientRpc]
    private void RpcStartInsanityForGrannys(bool isInsane)
    {
        foreach (KeyValuePair<string, Player> players in GameManager.playersList)
        {
            if (players.Value != null && players.Value.PlayerType == TaskType.Granny)
            {
                if (isInsane)
                {
                    players.Value.GetComponent<GrannyCannibleController>().enabled = true;
                    players.Value.GetComponent<GrannyCannibleController>().StartInsanity();
                    players.Value.GetComponent<GrannyKickingScript>().enabled = false;
                }
                else
                {
                    players.Value.GetComponent<GrannyCannibleController>().enabled = false;
                    players.Value.GetComponent<GrannyKickingScript>().enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Within this class, this is the only place that sets HasInsanityStarted to true; ControlMood
    /// does nothing until then.
    /// </summary>
    public void StartInsanity()
    {
        HasInsanityStarted = true;
        currentPlayerSetVolume = GenericAudioPlayer.instance.transform.GetComponent<AudioSource>().volume;
    }

    private void Update()
    {
        // Each client runs its own countdown, and the countdown is clamped at 0 so the ETA text
        // never shows a negative value.
        if (haveCopsBeenCalled)
        {
            currentCopCountDown -= Time.deltaTime;
            if(currentCopCountDown <= 0)
            {
                currentCopCountDown = 0;
            }
        }

        ControlMood();
        HandleCops();
        UpdateCopTimer();
        UpdateBloodLoss();
        CrouchText();
    }

    /// <summary>
    /// Example with maxInsanityLevel 60: the level rises by 1 per second, and the lights dim over
    /// 60 s. For the first 30 s the volume eases toward 0. At 30 the scary clip starts, and the
    /// volume then eases back toward the saved music preference.
    /// </summary>
    public void ControlMood()
    {
        if (!HasInsanityStarted)
        {
            return;
        }
        if (insanityLevel < maxInsanityLevel)
        {
            insanityLevel += Time.deltaTime;
            UpdateLights();
            if (insanityLevel >= maxInsanityLevel)
            {
                insanityLevel = maxInsanityLevel;
            }
        }
        float halfMaxInsanityLevel = maxInsanityLevel / 2f;
        float volume = GenericAudioPlayer.instance.transform.GetComponent<AudioSource>().volume;
        if (insanityLevel < halfMaxInsanityLevel)
        {
            GenericAudioPlayer.instance.transform.GetComponent<AudioSource>().volume = Mathf.Lerp(volume, 0f, Time.deltaTime * slowlySiwtchSongsLerp);
            return;
        }
        if (!switchAudio)
        {
            GenericAudioPlayer.instance.transform.GetComponent<AudioSource>().clip = scaryAudio;
            GenericAudioPlayer.instance.transform.GetComponent<AudioSource>().Play();
            switchAudio = true;
        }
        // PlayerPrefs.GetFloat returns 0 when the key is absent, and in that case the volume fades
        // to silence.
        GenericAudioPlayer.instance.transform.GetComponent<AudioSource>().volume = Mathf.Lerp(volume, PlayerPrefs.GetFloat("BackgroundMusicVolume"), Time.deltaTime);
    }

    private void UpdateLights()
    {
        foreach (Light light in lights)
        {
            // Example with max 60 and minLightLevel 0.2: level 0 gives 1.2, which is capped to 1;
            // level 30 gives 0.7; level 60 gives 0.2.
            float intensity = 1f - insanityLevel / maxInsanityLevel + minLightLevel;
            if (intensity > 1f)
            {
                intensity = 1f;
            }
            light.intensity = intensity;
        }
    }

    private void UpdateCopTimer()
    {
        if (!haveCopsBeenCalled)
        {
            return;
        }
        if (!copETAText.gameObject.activeInHierarchy)
        {
            copETAText.gameObject.SetActive(value: true);
        }
        // Math.Round to two places shows 12.3456 as 12.35.
        copETAText.text = "Cops ETA: " + Math.Round(currentCopCountDown, 2).ToString();
    }

    /// <summary>
    /// Runs on the server only. Once the countdown reaches 0, it waits until the toddler task index
    /// is above 2 and then enables the gate once. It spawns police once the gate is opened, and
    /// hasSpawnedCops stops any second spawn.
    /// </summary>
    private void HandleCops()
    {
        if (!isServer)
        {
            return;
        }
        if (hasSpawnedCops)
        {
            return;
        }
        if (!haveCopsBeenCalled)
        {
            return;
        }
        if (currentCopCountDown <= 0f)
        {
            if (!isGateEnabled)
            {
                if (TaskManager.instance.ToddlerTaskIndex <= 2)
                {
                    return;
                }
                CmdEnableGate();
                // Set here at once because the Rpc arrives later; without it the server would send
                // CmdEnableGate again every frame.
                isGateEnabled = true;
            }
            currentCopCountDown = 0f;
            if (isGateOpened)
            {
                hasSpawnedCops = true;
                CmdSpawnCops();
            }
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdEnableGate()
    {
        RpcEnableGate();
    }

    /// <summary>
    /// Enables every toddler task object that has a Level3GateTaskObject.
    /// </summary>
    [ClientRpc]
    private void RpcEnableGate()
    {
        isGateEnabled = true;
        foreach (KeyValuePair<string, ITaskObject> taskObject in GameManager.taskObjects)
        {
            if (taskObject.Value.TaskType == TaskType.Toddler && taskObject.Value.Tr.GetComponent<Level3GateTaskObject>() != null)
            {
                taskObject.Value.Tr.GetComponent<Level3GateTaskObject>().EnableGate();
            }
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdCallCopsInsanity()
    {
        RpcOnCallCopsInsanity();
    }

    [ClientRpc]
    private void RpcOnCallCopsInsanity()
    {
        haveCopsBeenCalled = true;
    }

    /// <summary>
    /// Creates one police object at each spawn point and replicates both to clients, keeping them
    /// for cleanup on replay.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdSpawnCops()
    {
        GameObject go = UnityEngine.Object.Instantiate(policePrefab, spawnPoint1.position, spawnPoint1.rotation);
        GameObject go2 = UnityEngine.Object.Instantiate(policePrefab, spawnPoint2.position, spawnPoint2.rotation);
        NetworkServer.Spawn(go);
        NetworkServer.Spawn(go2);
        police.Add(go);
        police.Add(go2);
    }

    [Command(requiresAuthority = false)]
    private void CmdOnBleedOut()
    {
        RpcOnBleedOut();
    }

    [ClientRpc]
    private void RpcOnBleedOut()
    {
        isBleedingOut = true;
    }

    /// <summary>
    /// Runs on every client that received RpcOnBleedOut. At 0 each such client sends the granny-win
    /// end command and the kill command, then hides the canvas; isBleedingOut is cleared so this
    /// happens once per client.
    /// </summary>
    private void UpdateBloodLoss()
    {
        if (!isBleedingOut)
        {
            return;
        }
        if (!bloodLossText.gameObject.activeInHierarchy)
        {
            bloodLossText.gameObject.SetActive(value: true);
        }
        bleedOutTimer -= Time.deltaTime;
        bloodLossText.text = "Bleed out: " + Math.Round(bleedOutTimer, 2);
        if (bleedOutTimer <= 0f)
        {
            bleedOutTimer = 0f;
            isBleedingOut = false;          
            GameEndManager.instance.CmdOnGameEnded(TaskType.Granny);
            CmdKillAllToddlers();            
            canvas.SetActive(value: false);
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdKillAllToddlers()
    {
        RpcKillAllToddlers();
    }

    /// <summary>
    /// Marks every toddler's puppet as Dead on each client.
    /// </summary>
    [ClientRpc]
    private void RpcKillAllToddlers()
    {
        foreach (KeyValuePair<string, Player> pair in GameManager.playersList)
        {
            if (pair.Value != null && pair.Value.PlayerType == TaskType.Toddler)
            {
                pair.Value.PM.state = RootMotion.Dynamics.PuppetMaster.State.Dead;
            }
        }
    }
    /// <summary>
    /// The text is rebuilt every frame so a changed crouch binding shows up; holding the key
    /// dismisses the hint for good.
    /// </summary>
    private void CrouchText()
    {
        if(hasCrouched)
        {
            return;
        }
        crouchText.text = "Press \"" + KeyBindings.CrouchKey +"\" to crouch into small spaces";
        if (Input.GetKey(KeyBindings.CrouchKey))
        {
            hasCrouched = true;
            crouchText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Marks the gate opened without toddler task index 4.
    /// </summary>
    public void OnGateOpened()
    {
        isGateOpened = true;
    }
}
