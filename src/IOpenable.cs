/*
 * Contract for an object with an ID and a Transform that can be opened or used.
 */
using UnityEngine;

public interface IOpenable
{
    string ItemID { get; }
    Transform Tr { get; }

    void UseOpenable();
}
