/*
 * Contract for an item that a player ID can pick up, drop, or throw or shoot along a direction. It
 * exposes an ID, a task type, an energy cost and a Rigidbody.
 */
using UnityEngine;

public interface IHoldable
{
    string ItemID { get; }
    TaskType ObjectType { get; }
    float EnergyCost { get; }
    bool CanBePickedUp { get; set; }
    Transform Tr { get; }
    Rigidbody RB { get; }

    void PickUpHoldableItem(string playerID);
    void DropHoldableItem(string playerID);
    void ThrowHoldableItem(string playerID, Vector3 dir);
    void ShootHoldableItem(string playerID, Vector3 dir);
}
