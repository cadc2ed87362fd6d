/*
 * Interacting starts insanity on the player's GrannyCannibleController and then runs the base task
 * handling. Unknown player IDs are ignored.
 */
using UnityEngine;

public class InsanityMedication : TaskObject
{
    public override void OnInteract(string playerID)
    {
        Player player = GameManager.GetPlayer(playerID);
        if (player == null)
            return;

        player.GetComponent<GrannyCannibleController>().StartInsanity();

        base.OnInteract(playerID);
    }

}
