using UnityEngine;

public class InsanityMedication : TaskObject
{
    public override void OnInteract(string playerID)
    {
        Player medic = GameManager.GetPlayer(playerID);
        if (medic == null)
            return;

        medic.GetComponent<GrannyCannibleController>().StartInsanity();

        base.OnInteract(playerID);
    }

}
