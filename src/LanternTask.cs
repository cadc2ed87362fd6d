/*
 * Makes a lantern that a player picks up by interacting with it. The interacting client hides the
 * object and disables its collider at once, then sends a command with its own name. The server
 * looks up the player and the task object, completes the parent task and broadcasts to all
 * clients. Every client then attaches the lantern to that player's hand at the configured offset,
 * plays its sound and sets the holding animation.
 */
using Mirror;
using UnityEngine;

public class LanternTask : TaskObject
{
    /// <summary>
    /// Local position and Euler rotation given to the lantern once it is reparented under the
    /// player's hand.
    /// </summary>
    public Vector3 handPosition;
    public Vector3 handRotation;

    public override void OnInteract(string playerID)
    {
        // Interaction does nothing unless OneTimeUse is set.
        if (OneTimeUse)
        {
            GetComponent<Collider>().enabled = false;
            Tr.gameObject.SetActive(false);
            CmdOnInteract(playerID, name);
        }
    }

    /// <summary>
    /// requiresAuthority is false so that any client can send this command, even without owning
    /// this object.
    /// </summary>
    [Command(requiresAuthority = false)]
    protected override void CmdOnInteract(string playerID, string itemID)
    {
        Player p = GameManager.GetPlayer(playerID);
        var taskObject = GameManager.GetTaskObject(itemID);
        if (taskObject == null || p == null)
            return;

        // Completion goes through the TaskObject on the looked-up object's Tr, not through this
        // instance.
        taskObject.Tr.GetComponent<TaskObject>().TaskParent.CompleteTask();
        
        // Runs only after the task completes on the server, so every client attaches the lantern
        // for the same player.
        RpcEnableLanternForGranny(playerID, itemID);
    }
    public override void OnEnableTaskObject()
    {
    }

    [ClientRpc]
    private void RpcEnableLanternForGranny(string playerID, string itemID)
    {
        Player p = GameManager.GetPlayer(playerID);
        var taskObject = GameManager.GetTaskObject(itemID);
        if (taskObject == null || p == null)
            return;
        
        taskObject.Tr.GetComponent<BoxCollider>().enabled = false;

        taskObject.Tr.GetComponent<AudioSource>().Play();

        Tr.gameObject.SetActive(false);
        // The lantern is parented to the parent of the left hand rather than to the hand itself,
        // and the local offsets below are relative to it.
        taskObject.Tr.SetParent(p.HoldableItemManager.leftHand.parent);
        
        taskObject.Tr.localPosition = handPosition;
        taskObject.Tr.localEulerAngles = handRotation;

        p.animator.SetBool("IsHoldingLantern", true);
        
        // Cancelling first means a repeated call restarts the one-second timer instead of queuing
        // a second ResetGO.
        CancelInvoke(nameof(ResetGO));
        Invoke(nameof(ResetGO), 1.0f);
    }
    
    void ResetGO()
    {
        Tr.gameObject.SetActive(true);
    }
}
