/*
 * Contract for a named, positioned buff that a player ID can check for compatibility and pick up.
 */
using UnityEngine;

public interface IBuffObject
{
    string BuffName { get; }
    Transform Tr { get; }

    bool IsCompatibleBuff(string playerID);
    void TryToPickUpBuffItem(string playerID);
}
