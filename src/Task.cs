/*
 * Spawns one gameplay task's objects at randomly chosen child spawn points, tracks how many of
 * them are finished, and hands control back to TaskManager when all are done. TaskManager drives
 * the sequence: on the server it calls SpawnTaskObjects for every task, then calls EnableTasks on
 * the current one, and each finished object is counted through CompleteTask. The spawned list and
 * completion count are per-task state, and OnGameReplay resets them between rounds. Start needs
 * TaskManager.instance and GameEndManager.instance to exist already.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

public class Task : MonoBehaviour
{
    [field: SerializeField] public TaskType TaskType { get; private set; }
    public GameObject[] taskPrefabs;
    /// <summary>
    /// Follows the current sibling order, so it changes when TaskManager shuffles the Granny task
    /// children.
    /// </summary>
    public int TaskIndex { get { return transform.GetSiblingIndex(); } }
    public int spawnAmount;
    List<GameObject> genericList = new List<GameObject>();
    public List<GameObject> spawnedTasks = new List<GameObject>();
    public bool isRandomSpawn = true;
    
    private int completedTasks;
    public string taskDescription;
    private Transform spawnPointHolder;
    private int spawnItemIndex;

    void Start()
    {
        // In testing mode each task spawns just one object and uses the manager's DebugLocations
        // child as its spawn points instead of its own children.
        if (TaskManager.instance.IsPlayerTesting)
        {
            spawnAmount = 1;
            spawnPointHolder = TaskManager.instance.transform.Find("DebugLocations");
        }
        else
        {
            spawnPointHolder = transform;
        }
        GameEndManager.instance.onGameReplay.AddListener(OnGameReplay);
    }

    /// <summary>
    /// spawnItemIndex is not reset here, so ordered spawning continues from where the previous
    /// round stopped.
    /// </summary>
    void OnGameReplay()
    {
        spawnedTasks.Clear();
        completedTasks = 0;
    }

    public void SpawnTaskObjects()
    {
        genericList = GetNewList();
        if(genericList == null)
        {
            return;
        }
        // Each spawn point takes one object, so the task asks for no more objects than it has points.
        spawnAmount = Mathf.Min(spawnAmount, genericList.Count);

        // Each pass removes the chosen point from genericList, so no point is used twice: with 5
        // points and spawnAmount 3, three distinct points are used. The clamp above also lowers
        // the count that CompleteTask compares against, e.g. spawnAmount 8 with 5 points becomes
        // 5.
        for (int i = 0; i < spawnAmount; i++)
        {
            int randomIndex = UnityEngine.Random.Range(0, genericList.Count);
            Transform trans = genericList[randomIndex].transform;
            GameObject _task = null;
            if (isRandomSpawn)
            {
                _task = Instantiate(GetRandomTaskObject(), trans.position, trans.rotation);
            }
            else
            {
                _task = Instantiate(GetOrderedTaskObject(), trans.position, trans.rotation);
            }
            // Instantiate only creates the object locally; the manager's network spawn makes it
            // exist on clients too.
            TaskManager.instance.SpawnTaskObjects(_task);
            genericList.Remove(trans.gameObject);
            RemoveNullObjectsFromList(genericList);
            spawnedTasks.Add(_task);
            _task.GetComponent<TaskObject>().SetTaskParent(this);
        }

    }

    GameObject GetOrderedTaskObject()
    {
        // The index persists between calls and wraps, so 3 prefabs spawned 4 times give prefabs 0,
        // 1, 2, 0.
        if (spawnItemIndex >= taskPrefabs.Length)
        {
            spawnItemIndex = 0;
        }
        GameObject go = taskPrefabs[spawnItemIndex];
        spawnItemIndex++;
        return go;
    }

    GameObject GetRandomTaskObject()
    {
        int randomIndex = UnityEngine.Random.Range(0, taskPrefabs.Length);
        return taskPrefabs[randomIndex];
    }

    List<GameObject> GetNewList()
    {
        List<GameObject> newList = new List<GameObject>();

        foreach (Transform trans in spawnPointHolder)
        {
            newList.Add(trans.gameObject);
            // Turns off the first child of every spawn point, which requires each point to have at
            // least one child.
            trans.transform.GetChild(0).gameObject.SetActive(false);
        }
        return newList;
    }

    /// <summary>
    /// Refilling the same list instance keeps the caller's reference valid instead of replacing it.
    /// </summary>
    void RemoveNullObjectsFromList(List<GameObject> objectList)
    {
        List<GameObject> newList = new List<GameObject>();
        foreach (var item in objectList)
        {
            if (item != null)
            {
                newList.Add(item);
            }
        }
        objectList.Clear();
        objectList.AddRange(newList);
    }

    public void EnableTasks()
    {
        // Sends the current progress before enabling the objects, using the clamped spawnAmount as
        // the total.
        TaskManager.instance.CmdUpdateTaskUITracker(completedTasks, spawnAmount, this.TaskType);
        foreach (GameObject item in spawnedTasks)
        {
            if (item != null)
            {
                // Objects are identified across the network only by name, which clients resolve
                // through GameManager.GetTaskObject.
                TaskManager.instance.CmdEnableTasks(item.name, taskDescription);
            }
        }
    }

    public void CompleteTask()
    {
        completedTasks++;
        // With spawnAmount 3, the first two calls only update the tracker and the third call moves
        // on to the next task without a tracker update.
        if(completedTasks >= spawnAmount)
        {
            AllTasksDone();
        }
        else
        {
            TaskManager.instance.CmdUpdateTaskUITracker(completedTasks, spawnAmount, this.TaskType);
        }
    }

    void AllTasksDone()
    {
        // Any task type other than Granny advances the toddler sequence.
        if(this.TaskType == TaskType.Granny)
        {
            TaskManager.instance.EnableNextGrannyTask();
        }
        else
        {
            TaskManager.instance.EnableNextToddlerTask();
        }
    }
}
