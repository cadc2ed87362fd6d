/*
 * Relays calls, such as animation events, from a character's model object to gameplay scripts on
 * the character's root or parents. The Player on the root is looked up once in Start. Most relays
 * act only when that player is a Granny and then call the matching grab, steroid or eating
 * handler. Footsteps fall back to a sibling's audio controller when there is no Player.
 */
using UnityEngine;
using Mirror;

public class AnimationEventListener : MonoBehaviour
{
    private Player player;
    void Start()
    {
        // This stays null when the root object has no Player component.
        player = transform.root.GetComponent<Player>();
    }

    public void OnSteroidThrow()
    {
        if (player != null)
            if (player.PlayerType == TaskType.Granny)
            {
                player.GetComponent<SteroidHandler>().OnThrow();
            }
    }


    /// <summary>
    /// Without a Player, the step sound goes to the first FootStepAudioController found under this
    /// object's parent.
    /// </summary>
    public void OnStep() {
        if (player != null)
            player.footStepAudioController.Step();
        else if (transform.parent.GetComponentInChildren<FootStepAudioController>() != null)
        {
            transform.parent.GetComponentInChildren<FootStepAudioController>().Step();
        }
    }

    public void AddKickingForceToToddler() {
        if (player == null)
            return;
        if (player.GetComponent<GrannyKickingScript>() != null)
            player.GetComponent<GrannyKickingScript>().AddKickingForceToToddler();
    }

    public void OnGrab() {
        // Non-Granny players ignore the call, so the Granny-only controller is never looked up for
        // them.
        if(player.PlayerType == TaskType.Granny)
            player.GetComponent<GrannyCannibleController>().OnGrab();
    }

    public void OnRelease() {
        if(player.PlayerType == TaskType.Granny)
            player.GetComponent<GrannyCannibleController>().OnRelease();
    }

    public void Chomp() {
        if (player.PlayerType == TaskType.Granny)
            player.GetComponent<GrannyCannibleController>().Chomp();
    }

    public void BoneCrack() {
        if (player.PlayerType == TaskType.Granny)
            player.GetComponent<GrannyCannibleController>().BoneCrack();
    }

    /// <summary>
    /// The DemonAI is searched for on this object and its ancestors at each call, not cached.
    /// </summary>
    public void OnDemonAttack()
    {
        GetComponentInParent<DemonAI>().OnDemonAttack();
    }

    public void OnShoot()
    {
        // The PoliceAI is taken from the root object at each shot.
        transform.root.GetComponent<PoliceAI>().OnShoot();
    }

    public void OnSteroidGrab()
    {
        if(player.PlayerType == TaskType.Granny)
            player.GetComponent<SteroidHandler>().OnSteroidGrab();
    }

    public void AddSteroidThrowForceToToddler()
    {
        if(player.PlayerType == TaskType.Granny)
            player.GetComponent<SteroidHandler>().AddSteroidThrowForceToToddler();
    }

    public void OnSteroidRelease()
    {
        if (player.PlayerType == TaskType.Granny)
            player.GetComponent<SteroidHandler>().OnRelease();
    }
}
