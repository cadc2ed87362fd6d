/*
 * Refreshes the A* pathfinding graph around an object's colliders. UpdateGrid waits two seconds
 * and restarts that delay if called again, while DefaultUpdate updates at once. The flags pick
 * which colliders are used: the two gate doors, a big throwable's child collider, the closet and
 * its two doors, or a cupboard's first child collider. Only big throwables schedule an update on
 * their own in Start.
 */
using UnityEngine;

public class UpdateGraph : MonoBehaviour
{
    public bool isBigThrowable;
    public bool isCupboard;
    public bool isLevel5Gate;

    void Start()
    {
        if(isBigThrowable)
        {
            UpdateGrid();
        }
    }

    public void UpdateGrid()
    {
        CancelInvoke("DelayUpdate");
        Invoke("DelayUpdate", 2f);
    }

    public void DefaultUpdate()
    {
        Pathfinding.GraphUpdateObject guo = new Pathfinding.GraphUpdateObject(GetComponent<Collider>().bounds);
        // updatePhysics makes the graph recheck colliders inside the bounds, so nodes become
        // walkable or blocked to match the object's current state.
        guo.updatePhysics = true;
        AstarPath.active.UpdateGraphs(guo);
    }

    void DelayUpdate()
    {
        if(isLevel5Gate)
        {
            Pathfinding.GraphUpdateObject guo = new Pathfinding.GraphUpdateObject(transform.Find("Door1").GetComponentInChildren<Collider>().bounds);
            guo.updatePhysics = true;
            AstarPath.active.UpdateGraphs(guo);

            Pathfinding.GraphUpdateObject guo2 = new Pathfinding.GraphUpdateObject(transform.Find("Door").GetComponentInChildren<Collider>().bounds);
            guo2.updatePhysics = true;
            AstarPath.active.UpdateGraphs(guo2);

            return;
        }

        if (isBigThrowable)
        {
            Pathfinding.GraphUpdateObject guo = new Pathfinding.GraphUpdateObject(GetComponentInChildren<Collider>().bounds);
            guo.updatePhysics = true;
            AstarPath.active.UpdateGraphs(guo);
            // The graph update is queued first, then the Obstacle child's collider is switched
            // off.
            transform.Find("Obstacle").GetComponent<Collider>().enabled = false;
        }
        else if (!isCupboard)
        {
            // Objects flagged as neither big throwable nor cupboard need ClosetDoor and
            // ClosetDoor.001 children. Find returns null otherwise, and the GetComponent call then
            // throws.
            Pathfinding.GraphUpdateObject guo = new Pathfinding.GraphUpdateObject(GetComponent<Collider>().bounds);
            guo.updatePhysics = true;
            AstarPath.active.UpdateGraphs(guo);

            Pathfinding.GraphUpdateObject guo1 = new Pathfinding.GraphUpdateObject(transform.Find("ClosetDoor").GetComponent<Collider>().bounds);
            guo1.updatePhysics = true;
            AstarPath.active.UpdateGraphs(guo1);

            Pathfinding.GraphUpdateObject guo2 = new Pathfinding.GraphUpdateObject(transform.Find("ClosetDoor.001").GetComponent<Collider>().bounds);
            guo2.updatePhysics = true;
            AstarPath.active.UpdateGraphs(guo2);
        }
        else
        {
            Pathfinding.GraphUpdateObject guo = new Pathfinding.GraphUpdateObject(GetComponentInChildren<Collider>().bounds);
            guo.updatePhysics = true;
            AstarPath.active.UpdateGraphs(guo);
        }
    }
}
