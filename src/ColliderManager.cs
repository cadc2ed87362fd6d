/*
 * Sets Physics.IgnoreCollision between every collider under a player (and under its PM) and every
 * collider under a holdable, either at once or after a delay. Delayed requests go into four
 * parallel static lists, one entry per request, sorted by due time. Each Invoke of Delay uses the
 * entry at currentIndex and moves the index on. ClearLogs, pushed back to 10 seconds after the
 * latest request, empties the lists and resets the index.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColliderManager : MonoBehaviour
{
    public static ColliderManager instance;
    public static List<string> _playerIDs = new List<string>();
    public static List<string> _holdableIDs = new List<string>();
    public static List<bool> _collisionState = new List<bool>();
    public static List<float> _applyTimes = new List<float>();
    public static int currentIndex;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// collisionState is passed as IgnoreCollision's ignore argument: true stops the pairs
    /// colliding and false restores collisions.
    /// </summary>
    public static void SetColliderStateBetweenEntities(string playerID, string holdableID, bool collisionState)
    {
        Player p = GameManager.GetPlayer(playerID);
        IHoldable h = GameManager.GetHoldableItem(holdableID);
        if (p != null && h != null)
        {

            Collider[] playerColliders = p.GetComponentsInChildren<Collider>();

            Collider[] puppetColliders = p.PM.GetComponentsInChildren<Collider>();

            Collider[] holdableColliders = h.Tr.GetComponentsInChildren<Collider>();

            foreach (Collider holdableCollider in holdableColliders)
            {
                foreach (Collider playerCollider in playerColliders)
                {
                    Physics.IgnoreCollision(playerCollider, holdableCollider, collisionState);
                }
                foreach (Collider playerCollider in puppetColliders)
                {
                    Physics.IgnoreCollision(playerCollider, holdableCollider, collisionState);
                }
            }

        }
    }

    #region Coroutine Collider Management
    public void SetColliderStateBetweenEntitiesWithDelay(string playerID, string holdableID, bool collisionState, float delay)
    {
        // Kept in the order the delays run out, which is the order the Delay calls come in.
        int index = _applyTimes.FindLastIndex(t => t <= Time.time + delay) + 1;
        _applyTimes.Insert(index, Time.time + delay);
        _playerIDs.Insert(index, playerID);
        _holdableIDs.Insert(index, holdableID);
        _collisionState.Insert(index, collisionState);
        Invoke("Delay", delay);
        // Each new request moves the clearing 10 seconds further out, so the lists are only reset
        // after requests stop.
        CancelInvoke("ClearLogs");
        Invoke("ClearLogs", 10);
    }
    void Delay()
    {
        Player p = GameManager.GetPlayer(_playerIDs[currentIndex]);
        IHoldable h = GameManager.GetHoldableItem(_holdableIDs[currentIndex]);
        if (p != null && h != null)
        {

            Collider[] playerColliders = p.GetComponentsInChildren<Collider>();

            Collider[] puppetColliders = p.PM.GetComponentsInChildren<Collider>();

            Collider[] holdableColliders = h.Tr.GetComponentsInChildren<Collider>();

            if (holdableColliders.Length > 0)
            {
                foreach (Collider holdableCollider in holdableColliders)
                {
                    foreach (Collider playerCollider in playerColliders)
                    {
                        Physics.IgnoreCollision(playerCollider, holdableCollider, _collisionState[currentIndex]);
                    }
                    foreach (Collider playerCollider in puppetColliders)
                    {
                        Physics.IgnoreCollision(playerCollider, holdableCollider, _collisionState[currentIndex]);
                    }
                }
            }

        }

        // The index advances even when the player or holdable is gone, so later entries still line
        // up with their Delay calls.
        currentIndex++;
    }

    void ClearLogs()
    {
        _playerIDs.Clear();
        _holdableIDs.Clear();
        _collisionState.Clear();
        _applyTimes.Clear();
        // The index is reset together with the lists so a new request's Delay call reads entry 0.
        currentIndex = 0;
    }
    #endregion
}
