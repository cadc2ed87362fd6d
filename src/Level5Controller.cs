/*
 * Runs a networked level with Mirror. The server spawns cars and windows at marked transforms,
 * reacts to task completions from TaskManager, and relays level events to clients through
 * Command/ClientRpc pairs. Breaking an object starts the store alarm and a cop countdown that each
 * instance ticks down in Update; when it reaches zero the server spawns three cops and opens the
 * gate. Granny task indices 1 to 3 unlock steroids, toddler tasks and throwables, and toddler task
 * 5 opens the steroid door. On replay the server destroys and respawns its objects, and each
 * subscribed instance resets timers, animations, alarms and ragdolls.
 */
using System;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class Level5Controller : NetworkBehaviour
{
    /// <summary>
    /// One window is spawned at each transform's position and rotation; an empty list spawns none.
    /// </summary>
    public List<Transform> windowTRs = new List<Transform>();
    /// <summary>
    /// Server-side record of spawned cars and windows, so OnReplay can destroy them before spawning
    /// fresh ones.
    /// </summary>
    private List<GameObject> spawnedObjects = new List<GameObject>();
    /// <summary>
    /// Cops spawned by CmdOpenGate, destroyed and cleared on replay.
    /// </summary>
    private List<GameObject> police = new List<GameObject>();

    public static Level5Controller instance;
    public GameObject redCar;
    public GameObject greyCar;
    public GameObject window;

    public Transform redCarTR;
    public Transform greyCarTR;
    public GameObject steroidDoor;
    public UnityEvent onActivateBreakables;
    public GameObject store;
    public GameObject playerBlocker;
    public Transform copSpawnPoint1;
    public Transform copSpawnPoint2;
    public Transform copSpawnPoint3;

    /// <summary>
    /// Stops Update from spawning cops more than once per round; OnReplay clears it.
    /// </summary>
    private bool hasSpawnedCops = false;

    public GameObject copPrefab;
    /// <summary>
    /// Replay guard: DealyEndGame clears it and SetReplay sets it again.
    /// </summary>
    private bool replay = true;
    public GameObject gate;

    public GameObject canvas;

    /// <summary>
    /// Seconds until cops arrive. Starts at copsDefaultResponseTime, drops by 20 for each alarm
    /// trigger, and is held at 0 by Update.
    /// </summary>
    public float copsETA;
    public float copsDefaultResponseTime;

    public TextMeshProUGUI etaText;

    public bool copsAreResponding = false;

    public GameObject PlayerCatcher;

    /// <summary>
    /// The first instance becomes the singleton; any later one destroys its own GameObject.
    /// </summary>
    private void Awake()
    {
        if(instance == null)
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
        copsETA = copsDefaultResponseTime;
        // Only the server listens for task completions and spawns task objects; every instance
        // hides the ETA canvas and subscribes to replay and unfreeze.
        if (isServer)
        {
            TaskManager.instance.onGrannyCompletedTask.AddListener(OnGrannyCompletedTask);
            TaskManager.instance.onToddlerCompletedTask.AddListener(OnToddlerCompletedTask);
            SpawnTaskObjects();
        }
        canvas.SetActive(false);
        GameEndManager.instance.onGameReplay.AddListener(OnReplay);
        GameStartManager.instance.onPlayersUnFrozen.AddListener(CheckIfDementia);
    }

    public void CheckIfDementia()
    {
        // Once players unfreeze, a set dementia flag moves granny straight to the next task.
        if (TaskManager.instance.isDementiaTask)
        {
            TaskManager.instance.EnableNextGrannyTask();
            Debug.LogError("?????????????????????????");
        }
    }

    void OnReplay()
    {
        PlayerCatcher.gameObject.SetActive(true);

        if (isServer)
        {
            foreach (var po in police)
            {
                if (po != null)
                {
                    NetworkServer.Destroy(po);
                }
            }

            police.Clear();

            police = new List<GameObject>();
            foreach (var go in spawnedObjects)
            {
                if (go != null)
                {
                    NetworkServer.Destroy(go);
                }
               
            }

            spawnedObjects.Clear();

            // Respawning after the destroy loops gives the round a fresh set of cars and windows.
            SpawnTaskObjects();

            // DealyEndGame clears replay before pressing replay, so if that press leads back into
            // OnReplay this block is skipped until SetReplay sets it again 5 s later. The
            // CancelInvoke calls leave only one pending call of each.
            if (replay)
            {
                CancelInvoke(nameof(DealyEndGame));
                Invoke(nameof(DealyEndGame), 1);
                CancelInvoke(nameof(SetReplay));
                Invoke(nameof(SetReplay), 5);
            }
        }

        foreach (var alarm in FindObjectsOfType<AlarmTaskObject>())
        {
            if (alarm != null && alarm.GetComponent<AudioSource>() != null)
            {
                alarm.GetComponent<AudioSource>().Stop();
            }
        }

        copsAreResponding = false;
        canvas.gameObject.SetActive(false);
        copsETA = copsDefaultResponseTime;
        hasSpawnedCops = false;
        steroidDoor.GetComponent<Animation>().Play("Level5SteroidDoorClose");
        gate.GetComponent<Animation>().Play("Level5GateClose");

        // Sends the ragdoll reset to all clients; each then runs EnforceRagDolls from Update for its
        // own player.
        CmdSetRagDolls();

        // Stops the store alarm audio on every client.
        CmdStoreAlarm(false);
    }

    [Command(requiresAuthority = false)]
    public void CmdSetRagDolls()
    {
        RpcSetRagDolls();
    }

    [ClientRpc]
    void RpcSetRagDolls()
    {
        setRagDoll = true;
        ragDollCD = 2;
    }

    /// <summary>
    /// RpcSetRagDolls sets ragDollCD to 2, which is past updateCD (0.5), so the first reset goes
    /// out on the very next frame.
    /// </summary>
    private bool setRagDoll = false;
    private float ragDollCD = 0;
    private float updateCD = 0.5f;

    private float updateAmount = 0;

    private void EnforceRagDolls()
    {
        // Example: resets are sent on the first frame and then roughly every 0.5 s, four in all;
        // the next call sees updateAmount 4 and stops enforcement.
        if (updateAmount >= 4)
        {
            setRagDoll = false;
            updateAmount = 0;
            return;
        }

        ragDollCD += Time.deltaTime;

        if (ragDollCD >= updateCD)
        {
            ragDollCD = 0;
            updateAmount += 1;

            foreach (var p in GameManager.playersList)
            {
                if (p.Value != null)
                {
                    if (p.Value.isLocalPlayer)
                    {
                        // Runs only for the player that is local to this instance: each client
                        // resets its own player, the server the host's.
                        p.Value.ragDollEnforcer.CmdHardReset(p.Key,p.Value.StartPos);
                    }
                }
            }
        }
    }

    private void DealyEndGame()
    {
        replay = false;
        GameEndManager.instance.CmdReplayButtonPressed();
    }

    void SetReplay()
    {
        replay = true;
    }

    private void Update()
    {
        if (setRagDoll)
        {
            EnforceRagDolls();
        }

        // The countdown runs locally on each instance while cops respond, but only the server
        // spawns cops.
        if (copsAreResponding)
        {
            canvas.gameObject.SetActive(true);

            // The zero check comes before the decrement, so cops spawn on the frame after the
            // countdown reaches zero.
            if (copsETA <= 0)
            {
                copsETA = 0;

                if (!hasSpawnedCops)
                {
                    if (isServer)
                    {
                        CmdOpenGate();
                        hasSpawnedCops = true;
                    }
                }
            }
            copsETA -= Time.deltaTime;

            if (copsETA <= 0)
            {
                copsETA = 0;
            }

            // Example: an ETA of 12.3456 shows as "Cops ETA: 12.35".
            etaText.text = "Cops ETA: " + Math.Round(copsETA,2);
        }
    }

    [Command(requiresAuthority = false)]
    public void CmdOpenGate()
    {
        // Spawns one cop at each of the three spawn points.
        var cop1 = Instantiate(copPrefab, copSpawnPoint1.position, copSpawnPoint1.rotation);
        var cop2 = Instantiate(copPrefab, copSpawnPoint2.position, copSpawnPoint2.rotation);
        var cop3 = Instantiate(copPrefab, copSpawnPoint3.position, copSpawnPoint3.rotation);
        // Each cop's "Character Controller" capsule ignores playerBlocker's collider on the
        // server, so cops pass the blocker.
        Physics.IgnoreCollision(cop1.transform.Find("Character Controller").GetComponent<CapsuleCollider>(), playerBlocker.GetComponent<Collider>());
        Physics.IgnoreCollision(cop2.transform.Find("Character Controller").GetComponent<CapsuleCollider>(), playerBlocker.GetComponent<Collider>());
        Physics.IgnoreCollision(cop3.transform.Find("Character Controller").GetComponent<CapsuleCollider>(), playerBlocker.GetComponent<Collider>());
        NetworkServer.Spawn(cop1);
        NetworkServer.Spawn(cop2);
        NetworkServer.Spawn(cop3);

        // Tracked so OnReplay can destroy the cops.
        police.Add(cop1);
        police.Add(cop2);
        police.Add(cop3);
        RpcOpenGate();
    }

    [ClientRpc]
    private void RpcOpenGate()
    {
        gate.GetComponent<Animation>().Play("Level5GateOpen");
    }

    void SpawnTaskObjects()
    {
        // Windows are added to spawnedObjects as they spawn, and the cars after the loop; the
        // order has no effect on cleanup.
        if (isServer)
        {
            var car1 = Instantiate(redCar);
            car1.transform.position = redCarTR.position;
            car1.transform.rotation = redCarTR.rotation;
            NetworkServer.Spawn(car1);
            var car2 = Instantiate(greyCar);
            car2.transform.position = greyCarTR.position;
            car2.transform.rotation = greyCarTR.rotation;
            NetworkServer.Spawn(car2);

            foreach (var win in windowTRs)
            {
                var window = Instantiate(this.window);
                window.transform.position = win.position;
                window.transform.rotation = win.rotation;
                spawnedObjects.Add(window);
                NetworkServer.Spawn(window);
            }

            spawnedObjects.Add(car1);
            spawnedObjects.Add(car2);
        }
    }

    /// <summary>
    /// Triggering the alarm also takes 20 s off the ETA on each client, then the countdown starts.
    /// </summary>
    public void OnBreakObject()
    {
        CmdStoreAlarm(true);

        CmdCopsRespond();
    }

    public void OnGrannyCompletedTask()
    {
        // These are independent checks on the index after completion. At 1 grannies get steroids,
        // at 3 throwables are enabled, and each case advances the toddler task.
        if (TaskManager.instance.GrannyTaskIndex == 1)
        {
            CmdStartRoidRage();
            TaskManager.instance.EnableNextToddlerTask();
        }

        if (TaskManager.instance.GrannyTaskIndex == 2)
        {
            TaskManager.instance.EnableNextToddlerTask();
        }

        if (TaskManager.instance.GrannyTaskIndex == 3)
        {
            TaskManager.instance.EnableNextToddlerTask();
            CmdEnableThrowableObjects();
        }
    }

    public void OnGrannyGrabbedToddler(string toddlersID)
    {
        // Only the server advances the toddler from task 1 while granny is on task 3.
        if (isServer)
        {
            if (TaskManager.instance.GrannyTaskIndex == 3)
            {
                if (TaskManager.instance.ToddlerTaskIndex == 1)
                {
                    TaskManager.instance.EnableNextToddlerTask();
                }
            }
        }

        // An unknown ID returns here, so no damage is dealt.
        var toddler = GameManager.GetPlayer(toddlersID);

        if (toddler == null)
        {
            return;
        }

        // From granny task 3 onward, each grab deals 25 damage on the instance that handles it.
        if (TaskManager.instance.GrannyTaskIndex >= 3)
        {
            toddler.health.TakeDamage("",25,"","");
        }
    }

    public void OnToddlerCompletedTask()
    {
        // The server opens the door for everyone, while each instance reaching this point raises
        // onActivateBreakables itself.
        if (TaskManager.instance.ToddlerTaskIndex >= 5)
        {
            if (isServer)
            {
                CmdOpenDoor();
            }

            onActivateBreakables.Invoke();
        }
    }

    [Command(requiresAuthority = false)]
    void CmdOpenDoor()
    {
        RpcOpenDoor();
    }

    [ClientRpc]
    void RpcOpenDoor()
    {
        // Hides PlayerCatcher, turns on every alarm's particle object and plays the door-open
        // animation on each client.
        PlayerCatcher.gameObject.SetActive(false);

        foreach (var alarm in FindObjectsOfType<AlarmTaskObject>())
        {
            if (alarm.GetComponent<AlarmTaskObject>() != null)
            {
                alarm.GetComponent<AlarmTaskObject>().particle.SetActive(true);
            }
        }
        
        Debug.LogError("123");

        steroidDoor.GetComponent<Animation>().Play("Level5SteroidDoorOpen");

    }

    [Command(requiresAuthority = false)]
    void CmdEnableThrowableObjects()
    {
        RpcEnableThrowableObjects();
    }

    [ClientRpc]
    void RpcEnableThrowableObjects()
    {
        // The local player's SteroidHandler engages roid rage. A toddler returns before the
        // throwable loop, so only other clients, or a client with no local player yet, enable
        // BigThrowable objects.
        var player = GameManager.GetLocalPlayer();
        if (player != null)
        {
            if (player.GetComponent<SteroidHandler>() != null)
            {
                player.GetComponent<SteroidHandler>().EngageRoidRage();
            }

            if (player.PlayerType == TaskType.Toddler)
            {
                return;
            }
        }

        // Enables every registered holdable whose transform carries a BigThrowable.
        foreach (var holdable in GameManager.holdables)
        {
            if (holdable.Value != null)
            {
                if (holdable.Value.Tr != null)
                {
                   var bt = holdable.Value.Tr.GetComponent<BigThrowable>();
                   if (bt != null)
                   {
                       bt.EnableObject();
                   }
                }
            }
        }
    }

    [Command(requiresAuthority = false)]
    void CmdStartRoidRage()
    {
        RpcStartRoidRage();
    }

    [ClientRpc]
    void RpcStartRoidRage()
    {
        // Each client turns on steroids for every granny in its player list.
        foreach (var play in GameManager.playersList)
        {
            if (play.Value != null)
            {
                if (play.Value.PlayerType == TaskType.Granny)
                {
                    play.Value.GetComponent<SteroidHandler>().OnEnableSteroids();
                }
            }
        }
    }

    [Command(requiresAuthority = false)]
    public void CmdStoreAlarm(bool state)
    {
        RpcStoreAlarm(state);
    }

    [ClientRpc]
    void RpcStoreAlarm(bool state)
    {
        if (state)
        {
            // Example: ETA 30 becomes 10. A second trigger gives -10, which Update clamps to 0
            // while cops respond.
            copsETA -= 20f;
            // Playing only when silent keeps repeated triggers from restarting the alarm clip.
            if (!store.GetComponent<AudioSource>().isPlaying)
            {
                store.GetComponent<AudioSource>().Play();
            }
        }
        else
        {
            store.GetComponent<AudioSource>().Stop();
        }
    }

    [Command(requiresAuthority = false)]
    public void CmdCopsRespond()
    {
        RpcCopsRespond();
    }

    [ClientRpc]
    void RpcCopsRespond()
    {
        copsAreResponding = true;
    }

    /// <summary>
    /// Sends the server's copsETA to all clients, overwriting their local countdowns so they match.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdUpdateTimer()
    {
        RpcUpdateTimer(copsETA);
    }

    [ClientRpc]
    void RpcUpdateTimer(float timer)
    {
        copsETA = timer;
    }
}
