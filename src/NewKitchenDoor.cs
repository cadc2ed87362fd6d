/*
 * A door that opens and closes by flipping the animator's Open flag; opening refreshes the grid
 * through UpdateGraph first, then plays the open clip.
 */
using UnityEngine;

public class NewKitchenDoor : Chest
{
    public bool newKitchen;

    protected override void Start()
    {
        
        base.Start();
    }

    public override void UseOpenable() {
        if (!animator.GetBool("Open")) {
            Open();
        }
        else {
            Close();
        }
    }

    public override void Open() {
        GetComponent<UpdateGraph>().UpdateGrid();

        animator.SetBool("Open", true);

        if (!firstTimeOpened) {
            firstTimeOpened = true;
        }

        audioSource.PlayOneShot(openClip);
    }

}
