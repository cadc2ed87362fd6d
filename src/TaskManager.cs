/*
 * Coordinates the Granny and Toddler task sequences over the network as a single-instance Mirror
 * NetworkBehaviour. On game start the server optionally shuffles the Granny tasks, spawns every
 * task's objects and, if enabled, the dementia bottles after half a second, then enables the first
 * task of each sequence after one second so the objects already exist. When a task finishes,
 * EnableNextGrannyTask or EnableNextToddlerTask advances the index, enables the next task or ends
 * the game, and syncs both indices to clients. Commands marked requiresAuthority = false let any
 * client call them; each relays to a ClientRpc, where every client filters the UI by its local
 * player's type. With dementia enabled, a dementia step is inserted between consecutive Granny
 * tasks.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class TaskManager : NetworkBehaviour
{
    public bool IsPlayerTesting;
    /// <summary>
    /// Set by the first TaskManager to wake; Task components rely on it being set before their
    /// Start runs.
    /// </summary>
    public static TaskManager instance;
    public bool isRandomTask;

    [Header("Dementia")]
    public bool isDementiaTask;
    public int dementiaAmount;
    public GameObject dementiaBottle;
    public Transform dementiaSpawnPoints;

    public Task CurrentGrannyTask
    {
        get
        {
            // Reads the child at the current index, so after RandomizeTasks index 0 means the
            // first task in the shuffled order.
            return GrannyTaskParent.GetChild(GrannyTaskIndex).GetComponent<Task>();
        }
    }

    public int GrannyTaskAmount
    {
        get
        {
            return transform.Find("GrannysTasks").childCount;
        }
    }
    /// <summary>
    /// Advanced locally on the caller and overwritten on every client by RpcUpdateTaskIndex.
    /// </summary>
    public int GrannyTaskIndex { get; private set; }
    public Transform GrannyTaskParent
    {
        get
        {
            return transform.Find("GrannysTasks");
        }
    }

    public int ToddlerTaskAmount
    {
        get
        {
            return transform.Find("ToddlersTasks").childCount;
        }
    }
    public int ToddlerTaskIndex { get; private set; }
    public Transform ToddlerTaskParent
    {
        get
        {
            return transform.Find("ToddlersTasks");
        }
    }

    [field: SerializeField] public bool DementiaEnabled { get; set; }

    int connectionAttempts;


    #region Start + Awake
    void Awake()
    {
        // Only the first instance is kept; any later one destroys its whole GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        if (isServer)
        {
            // Only the server listens for game start, so spawning and scheduling never run on pure
            // clients.
            GameStartManager.instance.onGameStarted.AddListener(OnGameStarted);
        }

    }

    public void OnGameStarted()
    {
        GrannyTaskIndex = 0;
        ToddlerTaskIndex = 0;
        if (IsPlayerTesting)
        {
            // In testing mode every dementia spawn point receives a bottle.
            dementiaAmount = dementiaSpawnPoints.childCount;
        }
        if (isServer)
        {
            if (isRandomTask)
            {
                RandomizeTasks();
            }
            // Cancelling before each Invoke keeps a repeated game start from scheduling the same
            // spawn twice.
            CancelInvoke("SpawnToddlersTasks");
            Invoke("SpawnToddlersTasks", 0.5f);
            CancelInvoke("SpawnGrannysTasks");
            Invoke("SpawnGrannysTasks", 0.5f);

            if (DementiaEnabled)
            {
                Debug.Log("Dementia");
                CancelInvoke("SpawnDementiaTaskObjects");
                Invoke("SpawnDementiaTaskObjects", 0.5f);
            }

            CancelInvoke("EnableFirstTask");
            // The one-second delay comes after the half-second spawns, so the objects are spawned
            // before EnableTasks looks them up by name.
            Invoke("EnableFirstTask", 1f);
        }

    }

    void RandomizeTasks()
    {
        Transform tasksTransform = GrannyTaskParent;
        int numberOfTasksForGranny = GrannyTaskParent.childCount;
        if (isRandomTask)
        {
            // Moves child i to a random position, which shifts the other children, so a task can
            // be moved more than once. Only the Granny order is shuffled; the Toddler order stays
            // as authored.
            for (int i = 0; i < numberOfTasksForGranny; i++)
            {
                int randomTaskIndex = UnityEngine.Random.Range(0, numberOfTasksForGranny);
                tasksTransform.GetChild(i).SetSiblingIndex(randomTaskIndex);
            }
        }

    }

    void EnableFirstTask()
    {
        if (DementiaEnabled)
        {
            // Hides every dementia object at the start, before any dementia step is active.
            CmdSetDementiaTaskState(false);
        }

        GrannyTaskParent.GetChild(GrannyTaskIndex).GetComponent<Task>().EnableTasks();
        ToddlerTaskParent.GetChild(ToddlerTaskIndex).GetComponent<Task>().EnableTasks();
    }

    void SpawnToddlersTasks()
    {
        // Collects Task components in hierarchy order, including nested children, and every task
        // spawns its objects up front even though only one is enabled at a time.
        Task[] tasks = transform.Find("ToddlersTasks").GetComponentsInChildren<Task>();
        foreach (Task item in tasks)
        {
            item.SpawnTaskObjects();
        }
    }

    void SpawnGrannysTasks()
    {
        Task[] tasks = transform.Find("GrannysTasks").GetComponentsInChildren<Task>();
        foreach (Task item in tasks)
        {
            item.SpawnTaskObjects();
        }
    }
    #endregion

    #region Task Complete
    public void EnableNextGrannyTask()
    {
        if (DementiaEnabled)
        {
            // isDementiaTask flips on each call: finishing a Granny task starts a dementia step
            // without advancing, and CompleteDementiaTask calls back here to flip it off and
            // advance. With 3 tasks, finishing task 2 gives (2+1) >= 3, which forces false, so the
            // last task ends the game with no dementia step.
            isDementiaTask = !isDementiaTask;
            if ((GrannyTaskIndex + 1) >= GrannyTaskAmount)
            {
                isDementiaTask = false;
            }
        }
        else
        {
            GrannyTaskIndex++;
            if (GrannyTaskIndex >= GrannyTaskAmount)
            {
                GameEndManager.instance.CmdOnGameEnded(TaskType.Granny);
            }
            else
            {
                GrannyTaskParent.GetChild(GrannyTaskIndex).GetComponent<Task>().EnableTasks();
            }
            onGrannyCompletedTask.Invoke();
            CmdUpdateTaskIndex(GrannyTaskIndex, ToddlerTaskIndex);
            return;
        }

        // The dementia step leaves GrannyTaskIndex unchanged, does not invoke
        // onGrannyCompletedTask and sends no index update.
        if (isDementiaTask)
        {
            Player player = GameManager.GetLocalPlayer();
            if (player != null && player.PlayerType == TaskType.Granny && !SinglePlayerManager.instance.IsSinglePlayer)
                player.UIHandler.ShowCurrentTaskText(TextManager.DementiaTaskText);

            CmdSetDementiaTaskState(true);
        }
        else
        {
            GrannyTaskIndex++;
            // An index past the last child ends the game for Granny; otherwise the next task shows
            // its tracker and enables its objects.
            if (GrannyTaskIndex >= GrannyTaskAmount)
            {
                GameEndManager.instance.CmdOnGameEnded(TaskType.Granny);
            }
            else
            {
                GrannyTaskParent.GetChild(GrannyTaskIndex).GetComponent<Task>().EnableTasks();
            }
            CmdUpdateTaskIndex(GrannyTaskIndex, ToddlerTaskIndex);
            onGrannyCompletedTask.Invoke();
        }
    }

    /// <summary>
    /// Lets any client trigger the sync; the server relays both indices to all clients, the host
    /// included.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdUpdateTaskIndex(int gInt, int tInt)
    {
        RpcUpdateTaskIndex(gInt, tInt);
    }
    [ClientRpc]
    void RpcUpdateTaskIndex(int gInt, int tInt)
    {
        GrannyTaskIndex = gInt;
        ToddlerTaskIndex = tInt;
    }

    public void EnableNextToddlerTask()
    {
        // Next toddler task
        ToddlerTaskIndex++;
        if (ToddlerTaskIndex >= ToddlerTaskAmount)
        {
            // Reaching the end of the toddler list ends the game for Toddler; the event and index
            // sync still run afterward.
            GameEndManager.instance.CmdOnGameEnded(TaskType.Toddler);
        }
        else
        {
            ToddlerTaskParent.GetChild(ToddlerTaskIndex).GetComponent<Task>().EnableTasks();
        }
        onToddlerCompletedTask.Invoke();
        CmdUpdateTaskIndex(GrannyTaskIndex, ToddlerTaskIndex);
    }
    #endregion

    #region Spawn Task Item
    List<GameObject> genericList = new List<GameObject>();


    public void SpawnTaskObjects(GameObject taskObjs)
    {
        // NetworkServer.Spawn can only succeed on the server, which matches spawning being started
        // only there.
        NetworkServer.Spawn(taskObjs);
    }
    [Command(requiresAuthority = false)]
    public void CmdEnableTasks(string itemID, string _taskDescription)
    {
        RpcEnableTasks(itemID, _taskDescription);
    }

    [ClientRpc]
    void RpcEnableTasks(string itemID, string _taskDescription)
    {
        // A client that has not registered the named object yet skips it entirely, showing no text
        // and enabling nothing.
        ITaskObject taskObject = GameManager.GetTaskObject(itemID);
        if (taskObject == null)
        {
            return;
        }
        Player player = GameManager.GetLocalPlayer();
        // Toddler players see text only for Toddler tasks, while Granny players see it only
        // outside single player; either way, the object is enabled on every client.
        if(player != null && player.PlayerType == TaskType.Toddler)
        {
            if(player.PlayerType == taskObject.TaskType)
            {
                player.UIHandler.ShowCurrentTaskText(_taskDescription);
            }
            taskObject.OnEnableTaskObject();
        }
        else
        {
            if (player != null && !SinglePlayerManager.instance.IsSinglePlayer && player.PlayerType == taskObject.TaskType)
            {
                player.UIHandler.ShowCurrentTaskText(_taskDescription);
            }
            taskObject.OnEnableTaskObject();
        }
    }
    #endregion

    #region Spawn Dementia Bottles
    public void CompleteDementiaTask()
    {
        // EnableNextGrannyTask flips isDementiaTask back off and advances to the next task before
        // the bottles are hidden.
        EnableNextGrannyTask();
        CmdSetDementiaTaskState(false);
    }
    [Command(requiresAuthority = false)]
    void CmdSetDementiaTaskState(bool state)
    {
        RpcSetDementiaTaskState(state);
    }
    [ClientRpc]
    void RpcSetDementiaTaskState(bool state)
    {
        Player localPlayer = GameManager.GetLocalPlayer();
        if (localPlayer == null)
        {
            return;
        }
        if (localPlayer.PlayerType == TaskType.Granny)
        {
            // The dementia step shows as a tracker of 0 out of 1 for the Granny player in
            // multiplayer only.
            if (state && !SinglePlayerManager.instance.IsSinglePlayer)
            {
                localPlayer.UIHandler.ShowCurrentTaskText(TextManager.DementiaTaskText);
                localPlayer.UIHandler.UpdateTaskTracker(0, 1);
            }
        }
        // Every registered dementia object is switched together, whichever player owns it.
        foreach (var item in GameManager.taskObjects)
        {
            if (item.Value != null && item.Value.IsDementia)
            {
                if (state)
                {
                    item.Value.OnEnableTaskObject();
                }
                else
                {
                    item.Value.OnDisableTaskObject();
                }
                
            }
        }
    }
    
    public void SpawnDementiaTaskObjects()
    {
        if (!DementiaEnabled)
        {
            return;
        }
        genericList = GetNewList();
        if (genericList == null)
        {
            return;
        }

        // Each chosen point is removed from genericList, so each bottle gets a different point.
        for (int i = 0; i < dementiaAmount; i++)
        {
            int randomIndex = UnityEngine.Random.Range(0, genericList.Count);
            Transform trans = genericList[randomIndex].transform;
            trans.transform.GetChild(0).gameObject.SetActive(false);
            // Instantiates locally, then spawns the bottle so clients also receive it.
            NetworkServer.Spawn(Instantiate(dementiaBottle, trans.position, trans.rotation));
            genericList.Remove(trans.gameObject);
            RemoveNullObjectsFromList(genericList);
        }
    }

    List<GameObject> GetNewList()
    {
        List<GameObject> newList = new List<GameObject>();

        foreach (Transform trans in dementiaSpawnPoints)
        {
            newList.Add(trans.gameObject);
            trans.transform.GetChild(0).gameObject.SetActive(false);
        }
        return newList;
    }

    void RemoveNullObjectsFromList(List<GameObject> objectList)
    {
        List<GameObject> newList = new List<GameObject>();
        foreach (var item in objectList)
        {
            newList.Add(item);
        }
        objectList = newList;
    }
    #endregion

    #region Update Task UI
    [Command(requiresAuthority = false)]
    public void CmdUpdateTaskUITracker(int current, int max, TaskType t)
    {
        RpcUpdateTaskUITracker(current, max, t);
    }
    [ClientRpc]
    public void RpcUpdateTaskUITracker(int current, int max, TaskType t)
    {
        Player player = GameManager.GetLocalPlayer();
        if (player == null)
        {
            return;
        }
        if (t == player.PlayerType)
        {
            player.UIHandler.UpdateTaskTracker(current, max);
        }
    }
    #endregion

    #region Events
    /// <summary>
    /// Invoked on the calling instance after each finished Granny or Toddler task.
    /// </summary>
    public UnityEvent onGrannyCompletedTask;
    public UnityEvent onToddlerCompletedTask;
    #endregion
}
