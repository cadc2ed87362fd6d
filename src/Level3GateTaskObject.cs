/*
 * Opens a gate once a player interacts with it. The client sends a command to the server, which
 * looks up the player and the task object by ID, completes the parent task and then broadcasts an
 * RPC. Every client then opens the gate animation, plays audio, tells the scene controller, hides
 * the icon and switches off the colliders. EnableGate shows the icon and collider again.
 */
using UnityEngine;
using Mirror;

public class Level3GateTaskObject : TaskObject
{
    /// <summary>
    /// Activates the gate
    /// </summary>
    public override void OnInteract(string playerID) //client
    {
        // Objects that are not one-time-use ignore the interaction entirely.
        if (OneTimeUse)
        {
            GetComponent<Collider>().enabled = false;
            //Send information to server that they started the task on this object
            CmdOnInteract(playerID, name);
        } 
    }

    [Command(requiresAuthority = false)] //server
    protected override void CmdOnInteract(string playerID, string itemID)
    {
        //Null checks
        Player player = GameManager.GetPlayer(playerID);
        ITaskObject taskObject = GameManager.GetTaskObject(itemID);
        // If either lookup fails, the task is not completed and no client is told to open the
        // gate.
        if (taskObject == null || player == null) { return; }

        //Complete the task
        taskObject.Tr.GetComponent<TaskObject>().TaskParent.CompleteTask();
        // This runs only after the task is completed, so clients open the gate only for a
        // completed task.
        RpcDisableTaskObject(itemID);
    }

    [ClientRpc] //Client
    protected override void RpcDisableTaskObject(string itemID)
    {
        //Null checks
        ITaskObject taskObject = GameManager.GetTaskObject(itemID);
        if (taskObject == null) { return; }

        //Open the gate
        Animator anim = taskObject.Tr.GetComponent<Animator>();
        anim.SetBool("Open", true);

        //Play sound
        taskObject.Tr.GetComponent<AudioSource>().Play();

        //Notify the scene that the gate is open
        FindObjectOfType<InsanitySceneController>().OnGateOpened();

        //Remove icon & disable collider
        taskObject.Tr.GetComponent<TaskObject>().p.gameObject.SetActive(false);
        taskObject.Tr.Find("Collider").GetComponent<Collider>().enabled = false;
        taskObject.Tr.GetComponent<BoxCollider>().enabled = false;

        //Play Sound
        taskObject.Tr.GetComponent<AudioSource>().Play();
    }

    public override void OnEnableTaskObject() { }

    public void EnableGate()
    {
        // Unity's overloaded equality makes this true for a destroyed object, so a late call
        // returns early.
        if(this == null) 
        { 
            return; 
        }

        Debug.Log("Enable Gate ");

        Collider col = GetComponent<Collider>();

        //Show icon
        if (p != null)
        {
            p.gameObject.SetActive(true);
        }

        //Enable Collider
        if (col != null)
        {
            col.enabled = true;
        }
    }
}
