#region Statistics
//Script is located on object: level controller
#endregion
#region Libraries
using UnityEngine;
using Mirror;
using TMPro;
using System;
#endregion

#region Main
/// <summary>
/// Runs a networked cooking level in which granny task completions drive the scene, and tracks an
/// oven countdown whose overrun spawns a fire. On the server, each granny completion is matched on
/// its index and sends commands that relay as client RPCs. These open the dungeon door and demon
/// gate, turn the oven on or off, enable or disable cookie trays and make granny players drop held
/// trays. Every client counts the oven down in Update, while the server advances the granny task
/// once the bowl is placed and the cookies are done. At game end, the demon's target and a house
/// burn decide which skin flags are stored locally, and replay resets all of this state.
/// </summary>
public class HalloweenLevel4Controller : NetworkBehaviour
{
    #region Variables
    /// <summary>
    /// Moved under the game-end canvas in Start, and shown for 4 seconds the first time any skin
    /// flag below is set.
    /// </summary>
    public GameObject skinUnlockedText;
    #region Oven Timer
    /// <summary>
    /// Set in Awake to the first controller that wakes; any later one removes only its own
    /// component.
    /// </summary>
    public static HalloweenLevel4Controller instance;
    //When timer will reach this value, fire will start
    public float overStartTimer;
    //Oven timer used in single player
      public float singplePlayerOvenTimer;
    //How much time is left
    public float ovenTimer;
    //UI Text for oven timer
    public TextMeshProUGUI ovenText;
    //Is the oven running?
    private bool isOvenOn;
    #endregion Oven Timer
    #region Fire Params
    //has the fire started?
    private bool hasFireStarted;
    public GameObject fireConsequence;
    //Where to instantiate the fire
    public Transform spawnTR;
    #endregion Fire Params
    //has placed bowl?
    private bool hasPlacedBowl;
    //are cookies done?
    private bool cookiesAreDone;
    //has Done task?
    private bool hasEnabledNextTask;
    //Has House Burned?
    private bool hasHouseBurnedDown;
    public Animation door;
    public Animator gate;
    public Transform demonSpawnPoint;
    public GameObject demon;

    /// <summary>
    /// Chosen when granny task 9 completes, from the cookies left on the task 8 tray, then given to
    /// the demon spawned at task 10.
    /// </summary>
    public TaskType DemonTarget;
    /// <summary>
    /// Its first child holds the cookie objects, and RpcSyncCookies shows as many of them as the
    /// synced count.
    /// </summary>
    public Transform endGameCookies;
    #endregion

    #region Unity Func
    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroy(this) removes this component only, so the duplicate's GameObject stays in
            // the scene.
            Destroy(this);
        }
    }
    private void Start()
    {
        // Reparented with its world position kept, placed at sibling index 3 among the canvas
        // children and scaled to three times unit size.
        skinUnlockedText.transform.SetParent(GameEndManager.instance.canvas.transform);
        skinUnlockedText.transform.SetSiblingIndex(3);
        skinUnlockedText.transform.localScale =  Vector3.one * 3f;

        //Setting right value of oven timer, online or offline
        ovenTimer = SinglePlayerManager.instance.IsSinglePlayer ? singplePlayerOvenTimer : overStartTimer;
        // Only the server listens for task completions, so the commands sent from
        // OnGrannyTaskCompleted start on the host.
        if (isServer)
        {
            TaskManager.instance.onGrannyCompletedTask.AddListener(OnGrannyTaskCompleted);
            TaskManager.instance.onToddlerCompletedTask.AddListener(OnToddlerCompleted);
        }
        // Every instance, server or client, listens for replay and game end, so each client sends
        // its own demon target check.
        GameEndManager.instance.onGameReplay.AddListener(OnReplayLevel);
            GameEndManager.instance.onGameEnd.AddListener(DetectDemonTarget);
    }
    private void OnReplayLevel()
    {
        // Server only: closes the gate on all clients, hides the end-game cookies and destroys the
        // root object of every DemonAI across the network.
        if(isServer)
        {

        CmdCloseDemonGate();
             CmdDisableCookies();
        foreach(var demon in FindObjectsOfType<DemonAI>())
        {
          NetworkServer.Destroy(demon.transform.root.gameObject);
        }
        }

        //UI Garbage
        ovenText.color = Color.white;
        //Enable booleans for correct replaying
        hasEnabledNextTask = false;
        hasFireStarted = false;
        hasPlacedBowl = false;
        cookiesAreDone = false;
        isOvenOn = false;
        // Restores the same mode-dependent start value that Start uses, so a replayed oven counts
        // down from full again.
        ovenTimer = SinglePlayerManager.instance.IsSinglePlayer ? singplePlayerOvenTimer : overStartTimer;
        hasHouseBurnedDown = false;

    }
    public void OnHouseBurnedDown()
    {
        // Any client may call this, because the command does not require authority.
        CmdBurnHouseDown();
    }
    [Command(requiresAuthority = false)]
    public void CmdBurnHouseDown()
    {
        // Later burn reports are ignored, so the game ends only once per play, and replay clears
        // the flag.
        if (hasHouseBurnedDown)
            return;
        hasHouseBurnedDown = true;
        // Ends the game, passing TaskType.Toddler to CmdOnGameEnded.
        GameEndManager.instance.CmdOnGameEnded(TaskType.Toddler);
        RpcBurnHouseDown();
    }
    [ClientRpc]
    void RpcBurnHouseDown()
    {
        Player p = GameManager.GetLocalPlayer();

        // Only a local toddler player gets VenDollSkin, and because the stored value stays 1, the
        // notice appears only the first time on that device.
        if (p != null && p.PlayerType == TaskType.Toddler)
        {

            if (PlayerPrefs.GetInt("VenDollSkin") <= 0)
            {
                PlayerPrefs.SetInt("VenDollSkin", 1);
                skinUnlockedText.gameObject.SetActive(true);
                // Cancelling first restarts the 4 second hide, so a hide left pending from an
                // earlier unlock cannot cut the new notice short.
                CancelInvoke("ResetSkinUnlocked");
                Invoke("ResetSkinUnlocked", 4f);
            }
        }
    }
    public void DetectDemonTarget()
    {
        CmdDetectDemonTarget();
    }
    [Command(requiresAuthority = false)]
    public void CmdDetectDemonTarget()
    {
        DemonAI demon = FindAnyObjectByType<DemonAI>();
        // If no demon was ever spawned, for example because granny task 10 was not reached, no RPC
        // is sent and no skin is unlocked.
        if(demon == null) 
        {
            return;
        }
        RpcDetectDemonTarget(demon.TargetType);
    }
    [ClientRpc]
    void RpcDetectDemonTarget(TaskType targetType)
    {
        Player p = GameManager.GetLocalPlayer();
        if(p != null)
        {
            
// Roles cross over: a toddler unlocks BabyDollSkin when the demon targeted Granny, a granny
// unlocks PumkinHead when it targeted Toddler, and a demon aimed at your own role unlocks nothing.
if(p.PlayerType == TaskType.Toddler && targetType == TaskType.Granny)
        {
            if (PlayerPrefs.GetInt("BabyDollSkin") <= 0)
            {
                PlayerPrefs.SetInt("BabyDollSkin", 1);
                skinUnlockedText.gameObject.SetActive(true);
                CancelInvoke("ResetSkinUnlocked");
                Invoke("ResetSkinUnlocked", 4f);
            }
        }    
            if (p.PlayerType == TaskType.Granny && targetType == TaskType.Toddler)
        {
            if (PlayerPrefs.GetInt("PumkinHead") <= 0)
            {
                PlayerPrefs.SetInt("PumkinHead", 1);
                skinUnlockedText.gameObject.SetActive(true);
                CancelInvoke("ResetSkinUnlocked");
                Invoke("ResetSkinUnlocked", 4f);
            }
        }
        }

    }
    private void ResetSkinUnlocked()
    {
        skinUnlockedText.gameObject.SetActive(false);
    }
    public void OnFireExtinguished()
    {
        Debug.LogError("Saved the house");
    }
    /// <summary>
    /// Reads GrannyTaskIndex after the completion has been counted. For example, when it reaches 4,
    /// the oven starts on every client and all granny trays are dropped.
    /// </summary>
    private void OnGrannyTaskCompleted()
    {
        if (isServer)
        {
            // Every granny completion enables the next toddler task, whatever the index.
            TaskManager.instance.EnableNextToddlerTask();
        }
        if (TaskManager.instance.GrannyTaskIndex == 2)
        {
            CmdEnableCookies(TaskManager.instance.GrannyTaskIndex);
        }
        if (TaskManager.instance.GrannyTaskIndex == 4)
        {
            CmdSetOvenState(true);
            CmdDropTrays();
        }

        if (TaskManager.instance.GrannyTaskIndex == 6)
        {
            // Kept on the server only, and together with cookiesAreDone it lets
            // CheckToEnabledNextTask advance the granny task.
            hasPlacedBowl = true;
        }
        if (TaskManager.instance.GrannyTaskIndex == 8)
        {
            // At index 8, trays for both task 7 and task 8 are enabled, the oven is stopped with
            // its text hidden and the dungeon door animation plays.
            CmdEnableCookies(TaskManager.instance.GrannyTaskIndex);
            //TURN OFF OVEN
            CmdSetOvenState(false);
        CmdOpenDungeon();
        }
        if (TaskManager.instance.GrannyTaskIndex == 9)
        {
            CmdDropTrays();
            CmdEnableCookies(TaskManager.instance.GrannyTaskIndex);
            // Reads the first spawned object of the child named "Task (8)" under GrannyTaskParent,
            // and throws if that child, component or spawned entry is missing.
            CookingTray taskParent = TaskManager.instance.GrannyTaskParent.Find("Task (8)").GetComponent<Task>().spawnedTasks[0].GetComponent<CookingTray>();
            CmdSyncCookies(taskParent.amountOfCookies);
            // Integer halving: with 10 starting cookies, 6 left targets Toddler and 5 targets
            // Granny, and with 9 starting cookies the half is 4, so 5 left already targets
            // Toddler.
            if(taskParent.amountOfCookies > taskParent.startingCookies/2)
            {
                DemonTarget = TaskType.Toddler;
            } 
            else
            {
                DemonTarget = TaskType.Granny;            
            }
        }
        if (TaskManager.instance.GrannyTaskIndex == 10)
        {
            // At index 10, the demon is spawned using the DemonTarget set at index 9.
            CmdOpenDemonGate();
        }

    }
    [Command(requiresAuthority = false)]
    void CmdSyncCookies(int amount)
    {
        RpcSyncCookies(amount);
    }
    [ClientRpc]
    void RpcSyncCookies(int amount)
    {
        endGameCookies.gameObject.SetActive(true);
        Transform cookieHolder = endGameCookies.GetChild(0);
        // Clamps the shown count to the holder's children: amount 7 with 5 children shows all 5,
        // and amount 3 shows the first 3 and hides the rest.
        int count = Mathf.Min(amount, cookieHolder.childCount);
        for (int i = 0; i < cookieHolder.childCount; i++)
        {
            cookieHolder.GetChild(i).gameObject.SetActive(i < count);
        }
    }
    [Command(requiresAuthority = false)]
    void CmdDisableCookies()
    {
        RpcDisableCookies();
    }
    [ClientRpc]
    void RpcDisableCookies()
    {
        endGameCookies.gameObject.SetActive(false);
    }
    [Command(requiresAuthority = false)]
    void CmdEnableCookies(int taskIndex)
    {
        // Sends exactly one RPC for every registered task object that has a CookingTray. A tray is
        // enabled when its TaskIndex matches, or when it is 7 and taskIndex is 8, and every other
        // tray is disabled.
        foreach (var item in GameManager.taskObjects)
        {
            if (item.Value != null)
            {
                if (item.Value.Tr.GetComponent<CookingTray>() != null)
                {
                    var taskTrayInScene = item.Value.Tr.GetComponent<CookingTray>();

                    if (taskTrayInScene.TaskParent.TaskIndex == 7 && taskIndex == 8)
                    {
                        RpcEnableCookies(taskTrayInScene.name, true);
                    }
                    else if (taskTrayInScene.TaskParent.TaskIndex == taskIndex)
                    {
                        RpcEnableCookies(taskTrayInScene.name, true);
                    }
                    else
                    {
                        RpcEnableCookies(taskTrayInScene.name, false);

                    }
                }
            }
        }
    }

    [ClientRpc]
    void RpcEnableCookies(string taskToEnableID, bool value)
    {
        // The tray is found on each client by name, and a name that is not registered is ignored.
        ITaskObject taskToEnable = GameManager.GetTaskObject(taskToEnableID);
        if (taskToEnable != null)
        {
            if (taskToEnable.Tr.GetComponent<CookingTray>() != null)
            {
                if(value)
                taskToEnable.Tr.GetComponent<CookingTray>().EnableCookies();
                else
                taskToEnable.Tr.GetComponent<CookingTray>().DisableTray();
            }
        }
    }
    [Command(requiresAuthority = false)]
    void CmdOpenDemonGate()
    {
        // Spawns the demon prefab on the server, sets its target and kill flag, opens the gate and
        // then sets the same values on each client's copy.
        var spawnedDemon = Instantiate(demon.gameObject, demonSpawnPoint.position, Quaternion.identity);
        NetworkServer.Spawn(spawnedDemon);
        spawnedDemon.GetComponentInChildren<DemonAI>().TargetType = DemonTarget;
        spawnedDemon.GetComponentInChildren<DemonAI>().canKill = true;
        RpcOpenDemonGate(true);
        RpcSyncDemon(DemonTarget, true);
    }

    [Command(requiresAuthority = false)]
    void CmdCloseDemonGate()
    {
        RpcOpenDemonGate(false);
    }
    [ClientRpc]
    void RpcOpenDemonGate(bool value)
    {
        gate.SetBool("Open", value);
    }
    [ClientRpc]
    void RpcSyncDemon(TaskType t, bool value)
    {
        // Updates whichever DemonAI it finds first, so this expects a single demon in the scene.
        DemonAI d = FindAnyObjectByType<DemonAI>();
        if(d != null) 
        {
            d.canKill = value;
        d.TargetType = t;
        }


    }
    void OnToddlerCompleted()
    {
        if (TaskManager.instance.ToddlerTaskIndex == 1)
        {
        }
        else if (TaskManager.instance.ToddlerTaskIndex == 2)
        {
        }
        else if (TaskManager.instance.ToddlerTaskIndex == 3)
        {
        }
        else if (TaskManager.instance.ToddlerTaskIndex == 4)
        {
        }
        else if (TaskManager.instance.ToddlerTaskIndex == 5)
        {
        }
    }
    [Command(requiresAuthority = false)]
    void CmdDropTrays()
    {
        RpcDropAllTrays();
    }
    [ClientRpc]
    void RpcDropAllTrays()
    {
        // For every granny player, clears IsHoldingTray and detaches and hides everything held in
        // the left hand.
        foreach (var item in GameManager.playersList)
        {
            if (item.Value.PlayerType == TaskType.Granny)
            {
                item.Value.animator.SetBool("IsHoldingTray", false);

                if (item.Value.HoldableItemManager.leftHand.childCount > 0)
                {
                    while (item.Value.HoldableItemManager.leftHand.childCount > 0)
                    {
                        Transform holdPoint = item.Value.HoldableItemManager.leftHand.GetChild(0);
                        holdPoint.gameObject.SetActive(false);
                        // Unparenting lowers childCount, and the while loop depends on that to
                        // end.
                        holdPoint.SetParent(null);
                    }
                }
            }
        }
    }
    [Command(requiresAuthority = false)]
    void CmdOpenDungeon()
    {
        RpcOpenDungeon();
    }
    [ClientRpc]
    void RpcOpenDungeon()
    {
        // Plays the door's default animation clip.
        door.Play();
    }
    [Command(requiresAuthority = false)]
    void CmdSetOvenState(bool state)
    {
        RpcSetOvenState(state);
    }
    [ClientRpc]
    void RpcSetOvenState(bool state)
    {
        // Set on every client, so each runs its own countdown in UpdateOvenTimer.
        isOvenOn = state;
        ovenText.gameObject.SetActive(state);
    }

    private void Update()
    {
        CheckToEnabledNextTask();
        UpdateOvenTimer();
    }
    #endregion

    #region Methods 
    void CheckToEnabledNextTask()
    {
        if (isServer)
        {

            // hasEnabledNextTask makes this run once per play, and replay clears it.
            if (!hasEnabledNextTask && hasPlacedBowl && cookiesAreDone)
            {
                hasEnabledNextTask = true;
                // In single player, hides the pathfinding target object of any granny whose
                // CharacterMeleeDemo has one.
                if (SinglePlayerManager.instance.IsSinglePlayer)
                {
                    foreach (var item in GameManager.playersList)
                    {
                        if (item.Value.PlayerType == TaskType.Granny && item.Value.CharacterMeleeDemo.GetComponent<Pathfinding.AIDestinationSetter>().target != null)
                        {
                            item.Value.CharacterMeleeDemo.GetComponent<Pathfinding.AIDestinationSetter>().target.gameObject.SetActive(false);
                        }
                    }
                }

                TaskManager.instance.EnableNextGrannyTask();
                // Runs after the next granny task is enabled, so the trays shown are those for the
                // new index.
                CmdEnableCookies(TaskManager.instance.GrannyTaskIndex);
            }
        }
    }

    void UpdateOvenTimer()
    {
        if (isOvenOn)
        {
            // Shows the text again if something hid it while the oven is still on.
            if (!ovenText.gameObject.activeInHierarchy)
            {
                ovenText.gameObject.SetActive(true);
            }

            ovenTimer -= Time.deltaTime;

            ovenText.text = "Oven timer: " + Math.Round(ovenTimer, 2);

            // The colour checks run in order and the last match wins, so at -15 the text goes
            // green, then yellow.
            if (ovenTimer < 0)
            {
                cookiesAreDone = true;
                ovenText.color = Color.green;
            }
            if (ovenTimer < -10f)
            {
                ovenText.color = Color.yellow;
            }
            if (ovenTimer < -20f)
            {
                ovenText.color = Color.red;

            }
            // The fire starts below -30 in multiplayer, but single player returns early until -60.
            // At -45 in single player, nothing happens yet.
            if (ovenTimer < -30)
            {
                //Single player gets extra time before the fire starts
                if (SinglePlayerManager.instance.IsSinglePlayer && ovenTimer > -60f)
                {
                    return;
                }
                // hasFireStarted and turning the oven off make this run once. Every client hides
                // its text, but only the server spawns the fire.
                if (!hasFireStarted)
                {
                    ovenText.gameObject.SetActive(false);
                    isOvenOn = false;
                    hasFireStarted = true;
                    if (isServer)
                    {
                        CmdStartFireConsequence();
                    }
                }
            }
        }
    }
    [Command(requiresAuthority = false)]
    public void CmdStartFireConsequence()
    {
        // The fire is spawned on the server at spawnTR, then every granny client is shown the fire
        // warning.
        GameObject fire = Instantiate(fireConsequence, spawnTR.position, Quaternion.identity);
        NetworkServer.Spawn(fire);
        RpcUpdateAllGrannyFireUI();
    }

    [ClientRpc]
    void RpcUpdateAllGrannyFireUI()
    {
        foreach (var item in GameManager.playersList)
        {
            if (item.Value != null && item.Value.PlayerType == TaskType.Granny)
            {
                // Only the granny controlled on this client changes its own UI text.
                if (item.Value.isLocalPlayer)
                {
                    item.Value.UIHandler.ShowCurrentTaskText("THE OVEN IS ON FIRE! Quick, grab the fire extinguisher from the kitchen!");
                }
            }
        }
    }

    [Command(requiresAuthority = false)]
    public void CmdResetGrannyFireUI()
    {
        // Reads the current granny task description on the server and sends it, so clients can
        // restore their normal task text.
        RpcResetGrannyFireUI(TaskManager.instance.CurrentGrannyTask.taskDescription);
    }

    [ClientRpc]
    void RpcResetGrannyFireUI(string uiText)
    {
        foreach (var item in GameManager.playersList)
        {
            if (item.Value != null && item.Value.PlayerType == TaskType.Granny)
            {
                if (item.Value.isLocalPlayer)
                {
                    item.Value.UIHandler.ShowCurrentTaskText(uiText);
                }
            }
        }
    }
    public void CheckFires()
    {
        // Any fire entry that is not null counts as burning, so an empty list or one with only
        // destroyed entries counts as all extinguished.
        bool allFiresExtinguished = true;
        foreach (var item in FireManager.fireList)
        {

            if (item.Value != null)
            {
                allFiresExtinguished = false;
            }
        }

        if (allFiresExtinguished)
        {
            Debug.LogError("All fires are gone?");

        }
    }

    #endregion
}
#endregion
