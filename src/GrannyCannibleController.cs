/*
 * Lets a granny in insanity mode grab and eat a nearby toddler, and scales her sprint speed as
 * insanity builds. Update runs only on the owning client. It finds the closest visible toddler
 * and, when the key is released, sends CmdEatPlayer. Every client then runs RpcEatPlayer, which
 * freezes both players, turns them to face each other and starts the grab animation. OnGrab
 * parents the toddler's animator to the granny's hand, and OnRelease puts it back and advances the
 * eaten count and tasks; both read the _granny and _toddler IDs that RpcEatPlayer stored on the
 * same component. If she loses balance during insanity, CmdForceDropToddler undoes the grab on all
 * clients.
 */
using Mirror;
using RootMotion.Dynamics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GrannyCannibleController : NetworkBehaviour
{
    private Player player;

    public float grabRange;

    private Player closestToddler;

    private string _granny;

    private string _toddler;

    public LayerMask visibleLayer;

    private bool isEating = false;

    private Transform hand;

    public Vector3 toddlerPosition;

    public Vector3 toddlerRotation;

    public bool InsanityEnabled { get; set; }

    public float currentInsanity;

    public float maxInsanityTimer;

    private void Start()
    {
        player = GetComponent<Player>();
        hand = player.HoldableItemManager.rightHand;
        // Registered once, so every loss of balance reaches OnLoseBalance; that method checks
        // whether insanity is on.
        player.puppet.onLoseBalance.unityEvent.AddListener(OnLoseBalance);
    }

    public void OnLoseBalance()
    {
        if (!InsanityEnabled) { return; }

        // Sends this player's name so every client can find the granny and, through her stored
        // _toddler, the toddler she holds.
        CmdForceDropToddler(player.name);
 
    }

    /// <summary>
    /// With requiresAuthority off, any client may call this; the server only relays the name to all
    /// clients.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdForceDropToddler(string grannyID)
    {
        RpcForceDropToddler(grannyID);
    }

    [ClientRpc]
    void RpcForceDropToddler(string grannyID)
    {
        Player granny = GameManager.GetPlayer(grannyID);
        // The toddler is found through the granny's own _toddler, which RpcEatPlayer sets and
        // OnRelease empties.
        Player toddler = GameManager.GetPlayer(granny.GetComponent<GrannyCannibleController>()._toddler);

        if (granny != null && toddler != null)
        {
            // Undoes OnGrab. It re-enables the toddler's movement, returns both ragdolls to Active
            // and re-parents the toddler's animator to its own character at zero local rotation.
            toddler.CharacterMeleeDemo.enabled = true;

            // The animation component is turned back on only for the toddler's owner, as in
            // OnRelease.
            if (toddler.isLocalPlayer) { toddler.CharacterAnimationMeleeDemo.enabled = true; }

            granny.GetComponent<GrannyCannibleController>().isEating = false;
            granny.PM.mode = PuppetMaster.Mode.Active;
            toddler.PM.mode = PuppetMaster.Mode.Active;

            toddler.animator.transform.SetParent(toddler.CharacterMeleeDemo.transform);
            toddler.animator.transform.position = toddler.CharacterMeleeDemo.transform.position;
            toddler.animator.transform.localEulerAngles = Vector3.zero;

            toddler.animator.SetBool("IsMaced", false);
        }
    }

    public void StartInsanity()
    {
        CmdEnableInsanity(player.name, true);
    }

    public void EndInsanity()
    {
        CmdEnableInsanity(player.name, false);
    }

    /// <summary>
    /// Unlike the eat and drop commands, this one keeps authority, so only this granny's owner can
    /// switch insanity.
    /// </summary>
    [Command]
    void CmdEnableInsanity(string playerID, bool value)
    {
        RpcEnableInsanity(playerID, value);
    }

    [ClientRpc]
    void RpcEnableInsanity(string playerID, bool value)
    {
        Player player = GameManager.GetPlayer(playerID);

        if (player != null)
        {
            // Only grannies react to this call.
            if (player.PlayerType == TaskType.Granny)
            {
                if(value)
                {
                    player.GetComponent<GrannyCannibleController>().InsanityEnabled = true;
                    player.animator.Play("Head Twitch", 3);
                    // Starts the scene-wide insanity effects on every client.
                    FindObjectOfType<InsanitySceneController>().StartInsanity();
                }
                else
                {
                    // Turning insanity off re-enables kicking, which Update switches off each
                    // frame while insanity is on. It also zeroes the Insanity animator value and
                    // the build-up.
                    player.GetComponent<GrannyKickingScript>().enabled = true;
                    player.GetComponent<GrannyCannibleController>().InsanityEnabled = false;
                    player.animator.SetFloat("Insanity", 0);
                    currentInsanity = 0;
                }
            }
        }    
    }

    void Update()
    {
        if (!isLocalPlayer) { return; }

        if (!InsanityEnabled) { return; }

        // Insanity has no effect until the granny task index is above 1.
        if (TaskManager.instance.GrannyTaskIndex <= 1) { return; }

        // Kicking and eating both use KickGrandsonKey, so the kicking script stays off while this
        // one is active.
        if (GetComponent<GrannyKickingScript>().enabled == true) { GetComponent<GrannyKickingScript>().enabled = false; }

        if (player == null) { return; }

        // While eating, the cooldown, the search and the insanity build-up all pause. isEating is
        // cleared by ResetIsEating after two seconds or by OnRelease.
        if (isEating) { return; }

        if(player.puppet.state != BehaviourPuppet.State.Puppet) { return; }

        // grabCD counts down from 10 after each eat and gates both the search and the key check.
        grabCD -= Time.deltaTime;

        CheckForToddlers();

        CheckToEatPlayer();

        if (InsanityEnabled && currentInsanity < maxInsanityTimer)
        {
            currentInsanity += Time.deltaTime;

            if(currentInsanity >= maxInsanityTimer)
            {
                currentInsanity = maxInsanityTimer;
            }

            float f = 2f;

            // The multiplier never drops below 2 and reaches 2.35 at full insanity. At half
            // insanity, 2.35 × 0.5 = 1.175, which is raised to 2. It only goes above 2 once
            // currentInsanity passes about 85% of maxInsanityTimer.
            float speedMult = 2.35f * currentInsanity / maxInsanityTimer;

            if(speedMult < f) { speedMult = f; }

            GetComponent<GrannySprintingController>().SetSprintMulitplier(speedMult);

            // The animator receives insanity build-up as a fraction from 0 to 1.
            player.animator.SetFloat("Insanity", (currentInsanity / maxInsanityTimer));
        }
    }

    private float grabCD;

    private void CheckForToddlers()
    {
        // During the cooldown closestToddler keeps its last value, but CheckToEatPlayer also
        // returns while grabCD is positive.
        if (grabCD > 0) { return; }
        // 1000 means no toddler found. If none qualifies, the value stays above grabRange and
        // closestToddler is cleared below.
        float currentDelta = 1000;

        foreach(KeyValuePair<string, Player> pair in GameManager.playersList)
        {
            if (pair.Value != player && pair.Value.PlayerType == TaskType.Toddler)
            {
                // Toddlers more than 3 units above or below are skipped.
                if(Mathf.Abs(pair.Value.CharacterMeleeDemo.transform.position.y - player.CharacterMeleeDemo.transform.position.y) > 3) { continue; }

                float d = Vector3.Distance(pair.Value.CharacterMeleeDemo.transform.position, player.CharacterMeleeDemo.transform.position);

                if(d < currentDelta)
                {
                    Vector3 dir = pair.Value.Hips.position - player.Hips.transform.position;
                    Ray ray = new Ray(player.Hips.transform.position, dir);
                    // A toddler is kept only if a ray from the granny's hips toward its hips hits
                    // something on visibleLayer within grabRange. The code does not check that the
                    // hit is the toddler.
                    if (Physics.Raycast(ray.origin, dir, grabRange, visibleLayer))
                    {
                        currentDelta = d;
                        closestToddler = pair.Value;
                    }                  
                }
            }
        }

        // currentDelta measures between the character roots, while the raycast was cast from the
        // hips.
        if(currentDelta <= grabRange)
        {
            if(closestToddler != null)
            {
                player.UIHandler.ShowText(TextManager.InsanityEatText);
              
            }
            
        }
        else
        {
            closestToddler = null;
        }
    }

    private void CheckToEatPlayer()
    {
        if (grabCD > 0) { return; }

        if (closestToddler == null) { return; }

        if (Input.GetKeyUp(KeyBindings.KickGrandsonKey))
        {
            // isEating is set locally at once, so Update stops searching before the RPC arrives.
            isEating = true;

            CancelInvoke("ResetIsEating");
            // This two-second timer clears isEating even if OnRelease never runs on this client.
            Invoke("ResetIsEating", 2f);

            CmdEatPlayer(player.name, closestToddler.name);

            grabCD = 10f;
        }
    }

    private void ResetIsEating()
    {
        isEating = false;
    }

    [Command(requiresAuthority = false)]
    public void CmdEatPlayer(string grannyID, string toddlerID)
    {
        RpcEatPlayer(grannyID, toddlerID);
    }

    [ClientRpc]
    void RpcEatPlayer(string grannyID, string toddlerID)
    {
        Player granny = GameManager.GetPlayer(grannyID);
        Player toddler = GameManager.GetPlayer(toddlerID);

        if (granny == null || toddler == null) { return; }

        granny.FreezePlayer();
        toddler.FreezePlayer();

        toddler.ragDollEnforcer.LimbCD = 5f;

        Transform grannyTransform = granny.CharacterMeleeDemo.transform;
        Transform toddlerTransform = toddler.CharacterMeleeDemo.transform;

        Vector3 forceDir = toddlerTransform.position - grannyTransform.position;

        // Both characters face along the line from granny to toddler. Pitch and roll are then
        // zeroed so they stay upright.
        grannyTransform.forward = forceDir;
        toddlerTransform.forward = forceDir;

        grannyTransform.localEulerAngles = new Vector3(0, grannyTransform.localEulerAngles.y, 0);
        toddlerTransform.localEulerAngles = new Vector3(0, toddlerTransform.localEulerAngles.y, 0);

        // Stored on every client's copy of this component for OnGrab and OnRelease, which run
        // later.
        _toddler = toddlerID;
        _granny = grannyID;

        granny.animator.SetBool("GrabToddler", true);
    }

    public void OnGrab()
    {
        Player toddler = GameManager.GetPlayer(_toddler);
        Player granny = GameManager.GetPlayer(_granny);

        Transform hand = granny.GetComponent<GrannyCannibleController>().hand;

        if (toddler != null && granny != null)
        {
            toddler.ragDollEnforcer.LimbCD = 5f;

            GenericAudioPlayer.instance.PlayAudioAtPosition(player.CharacterAnimationMeleeDemo.transform.position, "GrabToddler");
            GenericAudioPlayer.instance.PlayAudioAtPosition(player.CharacterAnimationMeleeDemo.transform.position, "ToddlerHurt");

            // Disabling the toddler's movement and animation scripts and setting both ragdolls to
            // Kinematic stops input and physics from pulling the toddler out of the hand.
            toddler.CharacterMeleeDemo.enabled = false;
            toddler.CharacterAnimationMeleeDemo.enabled = false;
            granny.PM.mode = PuppetMaster.Mode.Kinematic;
            toddler.PM.mode = PuppetMaster.Mode.Kinematic;

            toddler.animator.transform.SetParent(hand);
            toddler.animator.transform.position = toddler.animator.transform.parent.position;
            // toddlerPosition and toddlerRotation are the toddler's offset and angles in hand
            // space; this line overrides the world position set just before.
            toddler.animator.transform.localPosition = toddlerPosition;
            toddler.animator.transform.localEulerAngles = toddlerRotation;

            toddler.animator.SetBool("IsMaced", true);
        }
    }

    public void OnRelease()
    {
        Player toddler = GameManager.GetPlayer(_toddler);
        Player granny = GameManager.GetPlayer(_granny);

        if (toddler != null && granny != null)
        {
            // Shortens the limb cooldown from the 5 set during the grab.
            toddler.ragDollEnforcer.LimbCD = 2f;

            // Each release counts one bite. The first bite advances the toddler tasks (server
            // only), and the third sets the toddler's puppet to Dead.
            toddler.skinnedMeshController.OnEaten();

            if (isServer && toddler.skinnedMeshController.EatenIndex == 1) { TaskManager.instance.EnableNextToddlerTask(); }

            if (toddler.skinnedMeshController.EatenIndex == 3) { toddler.PM.state = PuppetMaster.State.Dead; }

            toddler.CharacterMeleeDemo.enabled = true;
            if (toddler.isLocalPlayer) { toddler.CharacterAnimationMeleeDemo.enabled = true; }
            granny.GetComponent<GrannyCannibleController>().isEating = false;
            granny.animator.SetBool("GrabToddler", false);
            granny.PM.mode = PuppetMaster.Mode.Active;
            toddler.PM.mode = PuppetMaster.Mode.Active;

            toddler.animator.transform.SetParent(toddler.CharacterMeleeDemo.transform);
            toddler.animator.transform.position = toddler.CharacterMeleeDemo.transform.position;
            toddler.animator.transform.localEulerAngles = Vector3.zero;

            toddler.animator.SetBool("IsMaced", false);

            // Only the toddler ID is cleared; _granny stays until the next eat overwrites it.
            _toddler = "";

            // The granny tasks advance on the server after every release.
            if (player.isServer) { TaskManager.instance.EnableNextGrannyTask(); }
        }    
    }

    /// <summary>
    /// Chomp and BoneCrack only play sounds at this player's position.
    /// </summary>
    public void Chomp()
    {
        GenericAudioPlayer.instance.PlayAudioAtPosition(player.CharacterAnimationMeleeDemo.transform.position, "Chomp");
        GenericAudioPlayer.instance.PlayAudioAtPosition(player.CharacterAnimationMeleeDemo.transform.position, "ToddlerHurt");
    }

    public void BoneCrack()
    {
        GenericAudioPlayer.instance.PlayAudioAtPosition(player.CharacterAnimationMeleeDemo.transform.position, "BoneCrack");
    }
}
