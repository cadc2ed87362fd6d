/*
 * Runs a candle task object, switching its collider and the object referenced by p on or off as
 * the task is enabled or disabled. When the task is finished, the client RPC looks the candle up
 * by ID on every client. It plays the sound at the candle, turns off the candle's collider and
 * switches on its light. After 0.1 seconds, ResetGO switches p off and keeps the candle itself
 * active.
 */
using Mirror;
using UnityEngine;

public class CandleTask : TaskObject
{

    public Transform light;
    public override void OnEnableTaskObject()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so calls
        // after destruction stop here.
        if (this == null)
        {
            return;
        }
        Collider col = GetComponent<Collider>();

        if (p != null)
        {
            p.gameObject.SetActive(true);
        }

        if (col != null)
        {
            col.enabled = true;
        }
    }
    [ClientRpc]
    protected override void RpcDisableTaskObject(string itemID)
    {
        ITaskObject t = GameManager.GetTaskObject(itemID);
        if (t == null)
        {
            return;
        }
        if (audioSound != "")
        {
            GenericAudioPlayer.instance.PlayAudioAtPosition(t.Tr.position, audioSound);
        }
        Collider col = t.Tr.GetComponent<Collider>();

        if (col != null)
        {
            col.enabled = false;
        }
        t.Tr.GetComponent<CandleTask>().light.gameObject.SetActive(true);
        // Cancelling first leaves a single pending ResetGO on that candle, even when the RPC
        // arrives twice within 0.1 seconds.
        t.Tr.GetComponent<CandleTask>().CancelInvoke("ResetGO");
        t.Tr.GetComponent<CandleTask>().Invoke("ResetGO", 0.1f);
    }

    void ResetGO()
    {
        p.gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public override void OnDisableTaskObject()
    {
        if (this == null)
        {
            return;
        }
        Collider col = GetComponent<Collider>();

        if (p != null)
        {
            p.gameObject.SetActive(false);
        }

        if (col != null)
        {
            col.enabled = false;
        }
    }
}
