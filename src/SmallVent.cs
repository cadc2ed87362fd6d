/*
 * A chest variant with no locks that toggles open and closed on use; one second after start it
 * sets its x rotation to -90 degrees.
 */
using UnityEngine;

public class SmallVent : Chest
{
    protected override void Start()
    {
        base.Start();
        CancelInvoke("Delayaa");
        Invoke("Delayaa", 1f);
    }

    void Delayaa()
    {
        Tr.localEulerAngles = new Vector3(-90f, Tr.localEulerAngles.y, Tr.localEulerAngles.z);
    }

    public override void UseOpenable()
    {
        if (!animator.GetBool("Open"))
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    public override void Open()
    {
        animator.SetBool("Open", true);
        audioSource.PlayOneShot(openClip);
    }
}
