/*
 * Gives the granny a steroid mode. OnEnableSteroids swaps the animator controller, raises energy
 * and starts two per-frame ramps in Update: the OnSteroids blend rises toward 1 and max health
 * rises toward newMaxHealth. EngageRoidRage unlocks grabbing; Update then tracks the nearest
 * reachable toddler, and on the kick key a Command relays to a ClientRpc that turns both bodies
 * and records the toddler id, granny id and throw velocity on every client. OnSteroidGrab,
 * AddSteroidThrowForceToToddler and OnRelease act on those recorded ids. OnReplay, also run on
 * death, puts the values back to their defaults.
 */
using System.Collections.Generic;
using RootMotion.Dynamics;
using UnityEngine;
using Mirror;

public class SteroidHandler : NetworkBehaviour
{
    private Player player;
    public RuntimeAnimatorController defaultController, steroidController;
    /// <summary>
    /// True while SlowlyChange is easing steroidValue toward 1; cleared at 1 or on replay.
    /// </summary>
    private bool slowLerp;
    /// <summary>
    /// Blend in the range 0 to 1 that drives the OnSteroids animator float and the breathing
    /// volume.
    /// </summary>
    private float steroidValue;
    /// <summary>
    /// Growth rate for LerpHealth, raised by half a unit per second so the health gain speeds up;
    /// Start sets it to 0 and OnReplay leaves it as is.
    /// </summary>
    public float lerpMult;

    /// <summary>
    /// Set by EngageRoidRage; gates grabbing and the forced drop on losing balance.
    /// </summary>
    public bool RoidRaging;

    [Header("Grab values")]
    public float grabRange, punchForce;
    public LayerMask grabLayer;
    /// <summary>
    /// Target picked by CheckForToddlers; set to null when the search ends with no hit within
    /// grabRange.
    /// </summary>
    private Player closestToddler;
    /// <summary>
    /// Blocks a new grab until ResetGrabbing (2 s later), ResetKick, a forced drop or a loss of
    /// balance clears it.
    /// </summary>
    private bool isGrabbing;

    public float upwardsForce;
    /// <summary>
    /// Velocity given to every toddler muscle on the throw; computed in RpcKickPlayer.
    /// </summary>
    private Vector3 _ForceDir;
    /// <summary>
    /// Player ids recorded on each client by RpcKickPlayer and emptied by ResetValues 1.1 s after
    /// the throw.
    /// </summary>
    private string _toddler, _granny;

    /// <summary>
    /// Local offset and Euler angles for the toddler's animator transform once it is parented to
    /// the granny's right hand.
    /// </summary>
    public Vector3 toddlerPosition, toddlerRotation;

    /// <summary>
    /// Seconds until the next grab: set to 15 on each grab and counted down in CheckToGrab.
    /// </summary>
    private float grabCD;

    public float newMaxHealth,healthLerpSpeed;
    private bool increaseHealth;
    private float defaultMaxHealth;

    /// <summary>
    /// Turns on CheckForToddlers and CheckToGrab in Update; only EngageRoidRage sets it.
    /// </summary>
    private bool canGrab;

    /// <summary>
    /// Toddlers whose vertical offset from the granny exceeds this are skipped.
    /// </summary>
    public float maxGrabHeight;

    public AudioSource source;
    public AudioClip sprintingClip,idleBreathingClip,steroidThrowClip;
    /// <summary>
    /// Captured in Start so OnReplay can restore them after OnEnableSteroids sets 300 and 7.
    /// </summary>
    private float defaultSprintValue, defaultEnergyMult;

    private void Start()
    {
        lerpMult = 0;
        player = GetComponent<Player>();
        GameEndManager.instance.onGameReplay.AddListener(OnReplay);
        player.puppet.onLoseBalance.unityEvent.AddListener(OnLoseBalance);
        canGrab = false;

        // Defaults are captured only for a granny; for other player types these fields keep 0.
        if (player != null && player.PlayerType == TaskType.Granny)
        {
            defaultSprintValue = GetComponent<Energy>().MaxEnergy;
            defaultEnergyMult = GetComponent<Energy>().EnergyMultiplier;
            defaultMaxHealth = player.health.MaxHealth;
        }
        // Dying runs OnReplay through OnDie, so death clears the steroid state.
        player.health.onDied.AddListener(OnDie);
    }

    private void OnDestroy()
    {
        if (GameEndManager.instance != null)
        {
            GameEndManager.instance.onGameReplay.RemoveListener(OnReplay);
        }
    }

    private void OnDie()
    {
        OnReplay();
    }

    public void OnLoseBalance()
    {
        isGrabbing = false;
        if (!RoidRaging)return;
        // Only the local player's instance sends the drop, so one request reaches the server per
        // fall.
        if (player.isLocalPlayer && _toddler != "")
        {
            CmdForceDropToddler(player.name, _toddler);
        }
    }

    public void OnThrow()
    {
        source.PlayOneShot(steroidThrowClip,1);
    }

    [Command(requiresAuthority = false)]
    public void CmdForceDropToddler(string grannyID, string toddlerID)
    {
        // The server only relays, so every client undoes the grab on its own copies.
        RpcForceDropToddler(grannyID, toddlerID);
    }

    [ClientRpc]
    private void RpcForceDropToddler(string grannyID, string toddlerID)
    {
        Player grannyPlayer = GameManager.GetPlayer(grannyID);
        if (grannyPlayer == null)return;
        // The toddler comes from the granny's own recorded _toddler on this client, not from
        // toddlerID.
        Player toddlerPlayer = GameManager.GetPlayer(grannyPlayer.GetComponent<SteroidHandler>()._toddler);

        if (grannyPlayer != null && toddlerPlayer != null)
        {
            toddlerPlayer.CharacterMeleeDemo.enabled = true;
            // Movement is re-enabled on every copy, but the animation component only on the
            // toddler's owning client, as in OnRelease.
            if (toddlerPlayer.isLocalPlayer) toddlerPlayer.CharacterAnimationMeleeDemo.enabled = true;
            grannyPlayer.GetComponent<SteroidHandler>().isGrabbing = false;
            grannyPlayer.PM.mode = PuppetMaster.Mode.Active;
            toddlerPlayer.PM.mode = PuppetMaster.Mode.Active;
            // Reparenting under the character and zeroing the local angles undoes the hand
            // attachment made in OnSteroidGrab.
            toddlerPlayer.animator.transform.SetParent(toddlerPlayer.CharacterMeleeDemo.transform);
            toddlerPlayer.animator.transform.position = toddlerPlayer.CharacterMeleeDemo.transform.position;
            toddlerPlayer.animator.transform.localEulerAngles = Vector3.zero;
            toddlerPlayer.animator.SetBool("IsMaced", false);
        }
    }

    private void OnReplay()
    {
        player.animator.SetFloat("OnSteroids", 0);
        player.animator.runtimeAnimatorController = defaultController;
        GetComponent<GrannyKickingScript>().enabled = true;
        slowLerp = false;
        canGrab = false;
        isGrabbing = false;
        steroidValue = 0;
        RoidRaging = false;
        increaseHealth = false;
        player.health.MaxHealth = defaultMaxHealth;
        grabCD = 0;
        GetComponent<Energy>().SetEnergy(defaultSprintValue);
        GetComponent<Energy>().SetEngeryMultiplier(defaultEnergyMult);
    }

    public void OnEnableSteroids()
    {
        // Kicking is off while on steroids; OnReplay turns it back on.
        GetComponent<GrannyKickingScript>().enabled = false;
        player.animator.runtimeAnimatorController = steroidController;
        // OnSteroids starts at 0 and SlowlyChange eases it upward.
        player.animator.SetFloat("OnSteroids", 0);
        slowLerp = true;
        increaseHealth = true;
        GetComponent<Energy>().SetEnergy(300);
        GetComponent<Energy>().SetEngeryMultiplier(7);
    }

    public void EngageRoidRage()
    {
        RoidRaging = true;
        canGrab = true;
    }

    private void Update()
    {
        // Target search runs before CheckToGrab so closestToddler is current when the kick key is
        // read.
        if (canGrab)
        {
            CheckForToddlers();
            CheckToGrab();
        }

        HandleBreathingAudio();
        SlowlyChange();
        LerpHealth();
    }

    private void HandleBreathingAudio()
    {
        // While throwing, nothing here stops or replaces a clip.
        if (player.animator.GetBool("IsThrowing")) return;
        if(player.puppet.state != BehaviourPuppet.State.Puppet)
        {
            if(source.isPlaying)source.Stop();
            return;
        }
        if (player.energy.PlayersEnergy > 0 && player.energy.CanSprint)
        {
            // Volume follows steroidValue, so breathing fades in along with the steroid blend.
            source.volume = steroidValue;
            //Now see what animation state is playing
            if(player.animator.GetFloat("Sprint") < 0.3f)
            {
                //It's idle
                if(!source.isPlaying)source.PlayOneShot(idleBreathingClip);
            }else if(player.animator.GetFloat("Sprint") >= 0.5f)
            {
                //Running
                if(!source.isPlaying)source.PlayOneShot(sprintingClip);
            }
            else
            {
                // Sprint between 0.3 and 0.5 plays nothing; for example 0.4 stops any clip.
                if(source.isPlaying)source.Stop();
            }
        }
        else
        {
            if(source.isPlaying)source.Stop();
        }
    }

    private void LerpHealth()
    {
        if (increaseHealth && player != null)
        {
            // After t seconds lerpMult is t/2, so each value gains about t²/4 in total: +4 after 4
            // s, +100 after 20 s.
            lerpMult += Time.deltaTime / 2;
            player.health.MaxHealth += Time.deltaTime * lerpMult;
            player.health.CurrentHealth += Time.deltaTime * lerpMult;
            
            // The UI is refreshed every frame of the ramp.
            player.UIHandler.UpdatePlayersHealth(player.name, player.health.CurrentHealth, player.health.MaxHealth);
            // Ends when either value reaches the target and snaps both to newMaxHealth, which also
            // fully heals.
            if (player.health.MaxHealth >= newMaxHealth || player.health.CurrentHealth >= newMaxHealth)
            {
                player.health.MaxHealth = newMaxHealth;
                player.health.CurrentHealth = newMaxHealth;
                increaseHealth = false;
            }
        }
    }
    
    private void SlowlyChange()
    {
        if (slowLerp)
        {
            // A factor of deltaTime × 0.05 closes about 5% of the remaining gap per second; half
            // the distance to 1 takes roughly 14 s.
            steroidValue = Mathf.Lerp(steroidValue, 1, Time.deltaTime * 0.05f);

            player.animator.SetFloat("OnSteroids", steroidValue);

            if (steroidValue >= 1)
            {
                slowLerp = false;
            }
        }
    }

    private void CheckForToddlers()
    {
        // Searches only while the granny's puppet is in the normal Puppet state.
        if (player != null && player.puppet.state != BehaviourPuppet.State.Puppet) return;
        float closestDistance = 1000;
        foreach (KeyValuePair<string, Player> pair in GameManager.playersList)
        {
            if (pair.Value != player && pair.Value.PlayerType == TaskType.Toddler)
            {
                // Toddlers more than maxGrabHeight above or below are skipped before any distance
                // is measured.
                if(Mathf.Abs(pair.Value.CharacterMeleeDemo.transform.position.y - player.CharacterMeleeDemo.transform.position.y) > maxGrabHeight)continue;
                float distance =
                    Vector3.Distance(pair.Value.CharacterMeleeDemo.transform.position,
                        player.CharacterMeleeDemo.transform.position);
                if (distance < closestDistance)
                {
                    // A closer toddler counts only if a ray from the granny's hips toward its hips
                    // hits something on grabLayer within grabRange; what it hits isn't checked.
                    Vector3 raycastDirection = pair.Value.Hips.position - player.Hips.transform.position;
                    Ray ray = new Ray(player.Hips.transform.position, raycastDirection);
                    if (Physics.Raycast(ray.origin, raycastDirection, grabRange, grabLayer))
                    {
                        closestDistance = distance;
                        closestToddler = pair.Value;
                    }
                }
            }
        }

        // If nothing qualified, closestDistance stays 1000 and the target is cleared; the prompt
        // appears only once the cooldown is over.
        if (closestDistance <= grabRange)
        {
            if (closestToddler != null && grabCD <= 0)
            {
                player.UIHandler.ShowText(TextManager.GrabbingText);
            }
        }
        else
        {
            closestToddler = null;
        }
    }

    private void CheckToGrab()
    {
        // The cooldown ticks every frame while canGrab is set, before any other check.
        grabCD -= Time.deltaTime;
        if (grabCD > 0)return;
        if (player != null && player.puppet.state != BehaviourPuppet.State.Puppet)return;
        // A grab starts only from the 'Grounded Directional' state on animator layer 0.
        if(!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))return;
        if (!RoidRaging)return;
        
        if (closestToddler == null)return;
        if (isGrabbing)return;

        if (player.animator.GetBool("KickToddler"))
        {
            return;
        }

        // Fires on key release. Cooldown, self-boost and isGrabbing (with a 2 s fallback reset)
        // are set locally before the request so the key can't retrigger meanwhile.
        if (Input.GetKeyUp(KeyBindings.KickGrandsonKey))
        {
            grabCD = 15;
            
            // A very large immunity boost keeps collisions from knocking the granny over during
            // the grab; boostFalloff sets how fast it wears off.
            player.puppet.Boost(9999, 9999);
            player.puppet.boostFalloff = 8;
            isGrabbing = true;
            CancelInvoke(nameof(ResetGrabbing));
            Invoke(nameof(ResetGrabbing), 2);
            // Ids, not objects, are sent; each client resolves them with GameManager.GetPlayer.
            CmdKickPlayer(player.name, closestToddler.name);
        }
    }

    private void ResetGrabbing()
    {
        isGrabbing = false;
    }

    [Command(requiresAuthority = false)]
    public void CmdKickPlayer(string grannyID,string toddlerID)
    {
        // punchForce is read from the server's copy and passed on, so every client uses the same
        // force.
        RpcKickPlayer(grannyID, toddlerID, punchForce);
    }

    [ClientRpc]
    private void RpcKickPlayer(string grannyID, string toddlerID, float kForce)
    {
        Player grannyPlayer = GameManager.GetPlayer(grannyID);
        Player toddlerPlayer = GameManager.GetPlayer(toddlerID);

        if (grannyPlayer == null || toddlerPlayer == null)
        {
            return;
        }
        grannyPlayer.FreezePlayer();
        toddlerPlayer.FreezePlayer();
        toddlerPlayer.ragDollEnforcer.LimbCD = 5;
        toddlerPlayer.ragDollEnforcer.InvokeEnableColliders();
        grannyPlayer.ragDollEnforcer.LimbCD = 5;
        grannyPlayer.ragDollEnforcer.InvokeEnableColliders();
        Transform grannyMesh = grannyPlayer.CharacterMeleeDemo.transform;
        Transform toddlerMesh = toddlerPlayer.CharacterMeleeDemo.transform;
        // Both characters face along the granny-to-toddler line, then are flattened to yaw only so
        // neither tilts when their heights differ.
        var fRot = toddlerMesh.position - grannyMesh.position;
        grannyMesh.forward = fRot;
        toddlerMesh.forward = fRot;
        grannyMesh.localEulerAngles =
            new Vector3(0, grannyMesh.localEulerAngles.y, 0);
        toddlerMesh.localEulerAngles =
            new Vector3(0, toddlerMesh.localEulerAngles.y, 0);
        // For example, forward (0,0,1), kForce 10 and upwardsForce 5 give a velocity of (0,5,10).
        _ForceDir = grannyMesh.forward.normalized * kForce + new Vector3(0, upwardsForce, 0);
        // Every client records the pair, so the later grab and throw methods work on whichever
        // client runs them.
        _toddler = toddlerID;
        _granny = grannyID;
        
        //animator
        grannyPlayer.animator.SetBool("KickToddler",true);
        toddlerPlayer.SetCamToKickPosition();
        grannyPlayer.puppet.Boost(9999, 9999);
        grannyPlayer.puppet.boostFalloff = 3;
    }

    public void OnSteroidGrab()
    {
        Player toddlerPlayer = GameManager.GetPlayer(_toddler);
        Player grannyPlayer = GameManager.GetPlayer(_granny);
        
        //Grab code here
        Transform rightHand = grannyPlayer != null ? grannyPlayer.HoldableItemManager.rightHand : null;

        if (toddlerPlayer != null && grannyPlayer != null)
        {
            toddlerPlayer.ragDollEnforcer.LimbCD = 5;
            toddlerPlayer.ragDollEnforcer.InvokeEnableColliders();
            grannyPlayer.ragDollEnforcer.LimbCD = 5;
            grannyPlayer.ragDollEnforcer.InvokeEnableColliders();
            // The sounds play at this component's own player position, not at the granny looked up
            // from _granny.
            GenericAudioPlayer.instance.PlayAudioAtPosition(player.CharacterAnimationMeleeDemo.transform.position, "GrabToddler");
            GenericAudioPlayer.instance.PlayAudioAtPosition(player.CharacterAnimationMeleeDemo.transform.position, "ToddlerHurt");
            toddlerPlayer.CharacterMeleeDemo.enabled = false;
            toddlerPlayer.CharacterAnimationMeleeDemo.enabled = false;
            // Both puppets go Kinematic while the toddler rides the hand.
            grannyPlayer.PM.mode = PuppetMaster.Mode.Kinematic;
            toddlerPlayer.PM.mode = PuppetMaster.Mode.Kinematic;
            toddlerPlayer.animator.transform.SetParent(rightHand);
            // The toddler is first snapped to the hand, then given the configured local offset and
            // rotation.
            toddlerPlayer.animator.transform.position = toddlerPlayer.animator.transform.parent.position;
            toddlerPlayer.animator.transform.localPosition = toddlerPosition;
            toddlerPlayer.animator.transform.localEulerAngles = toddlerRotation;
            toddlerPlayer.animator.SetBool("IsMaced", true);
        }
    }

    public void OnRelease()
    {
        Player toddlerPlayer = GameManager.GetPlayer(_toddler);
        Player grannyPlayer = GameManager.GetPlayer(_granny);

        if (toddlerPlayer != null && grannyPlayer != null)
        {
            // Only the server reports the throw to a Level5Controller, if one exists, so it is
            // counted once.
            if (isServer)
            { //Code to track that a specific toddler was thrown.
                Level5Controller level5Controller = FindAnyObjectByType<Level5Controller>();
                if (level5Controller != null)
                {
                    level5Controller.OnGrannyGrabbedToddler(toddlerPlayer.name);
                }
            }
            toddlerPlayer.ragDollEnforcer.LimbCD = 5;
            toddlerPlayer.ragDollEnforcer.InvokeEnableColliders();
            grannyPlayer.ragDollEnforcer.LimbCD = 5;
            grannyPlayer.ragDollEnforcer.InvokeEnableColliders();
            toddlerPlayer.CharacterMeleeDemo.enabled = true;
            if (toddlerPlayer.isLocalPlayer)
            {
                toddlerPlayer.CharacterAnimationMeleeDemo.enabled = true;
            }

            // The rest mirrors RpcForceDropToddler and returns both characters to normal control.
            grannyPlayer.PM.mode = PuppetMaster.Mode.Active;
            toddlerPlayer.PM.mode = PuppetMaster.Mode.Active;
            toddlerPlayer.animator.transform.SetParent(toddlerPlayer.CharacterMeleeDemo.transform);
            toddlerPlayer.animator.transform.position = toddlerPlayer.CharacterMeleeDemo.transform.position;
            toddlerPlayer.animator.transform.localEulerAngles = Vector3.zero;
            toddlerPlayer.animator.SetBool("IsMaced", false);
        }
    }

    public void AddSteroidThrowForceToToddler()
    {
        source.PlayOneShot(steroidThrowClip, 1);
        Player toddlerToKick = GameManager.GetPlayer(_toddler);
        if (toddlerToKick == null)
        {
            return;
        }
        player.puppet.Boost(9999, 9999);
        GenericAudioPlayer.instance.PlayAudioAtPosition(toddlerToKick.CharacterMeleeDemo.transform.position, "KickWithBoots");
        GenericAudioPlayer.instance.PlayAudioAtPosition(toddlerToKick.CharacterMeleeDemo.transform.position, "ToddlerHurt");

        // Unpinning the toddler before setting velocities lets the ragdoll fly instead of being
        // pulled back to its animation.
        toddlerToKick.puppet.SetState(BehaviourPuppet.State.Unpinned);
        foreach (Muscle muscle in toddlerToKick.PM.muscles)
        {
            // Every muscle gets the same velocity, so the body travels as one along _ForceDir.
            muscle.rigidbody.velocity = _ForceDir; //Grabbing and throwing steroid;
        }

        // Only the owning client clears the kick animation and restores movement, after 1 s.
        if (isLocalPlayer)
        {
            CancelInvoke(nameof(ResetKick));
            Invoke(nameof(ResetKick), 1);
        }

        CancelInvoke(nameof(ResetValues));
        // ResetValues runs 0.1 s after ResetKick and on every instance, so the ids stay valid
        // until the kick state is cleared.
        Invoke(nameof(ResetValues), 1.1f); //Reset variables. but keep enough time to stop action from happening again.
    }

    private void ResetKick()
    {
        isGrabbing = false;
        player.animator.SetBool("KickToddler", false);
        player.ResetMovement();
    }
    private void ResetValues()
    {
        // Empty ids also stop OnLoseBalance from sending a forced drop.
        _granny = "";
        _toddler = "";
        _ForceDir = Vector3.zero;
    }
}
