/*
 * Contract for a TaskType-tagged object that player IDs interact with and that can be switched on
 * or off.
 */
using UnityEngine;

public interface ITaskObject
{
    TaskType TaskType { get; }
    bool OneTimeUse { get; }
    bool IsDementia { get; }
    Transform Tr { get; }

    void OnInteract(string playerID);
    void OnEnableTaskObject();
    void OnDisableTaskObject();
}
