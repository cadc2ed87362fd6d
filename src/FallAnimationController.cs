/*
 * Puts the player's puppet into a timed tased, maced or on-fire fall, then restores the default
 * fall settings. SetFallAnimation drops any held item and writes the chosen state name plus its
 * pin, spring and blend values. It then schedules ResetFallAnimation after the fall behaviour's
 * minTime and activates the fall. ResetFallAnimation restores the per-type and general values and
 * hides the mace screen and fire effect.
 */
using RootMotion.Dynamics;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.VFX;

public class FallAnimationController : NetworkBehaviour
{
    [SerializeField] public float fireEffectDuration;
    [SerializeField] public float tasedEffectDuration;
    [SerializeField] public float macedEffectDuration;
    [SerializeField] public List<AudioClip> effectAudioClips = new List<AudioClip>();

    // references
    private Player player;
    /// <summary>
    /// Cached on first read of FallBehaviour from the "Behaviours/Fall" child, so player must
    /// already be set by Start.
    /// </summary>
    private BehaviourFall fallBehaviour;
    public BehaviourFall FallBehaviour
    {
        get
        {
            if (fallBehaviour == null)
            {
                fallBehaviour = player.transform.Find("Behaviours").Find("Fall").GetComponent<BehaviourFall>();
            }
            return fallBehaviour;
        }
    }

    // properties
    public float muscleWeightDefaultValue;
    public float fireMuscleSpring;
    public float tasedMuscleSpring;
    public float macedMuscleSpring;

    private void Start()
    {
        player = GetComponent<Player>();
    }

    public void ResetFallAnimation()
    {
        // grab fall animation behaviour
        BehaviourFall fallBehaviour = FallBehaviour;
        // The reset restores the default "Falling" state that each Switch method overwrote.
        fallBehaviour.stateName = "Falling";

        // write custom settings
        if (player.PlayerType == TaskType.Toddler)
        {
            ResetToddlersSettings();
        }
        else if (player.PlayerType == TaskType.Granny)
        {
            ResetGrannysSettings();
        }

        // reset general settings
        fallBehaviour.transitionDuration = 0.7f;
        fallBehaviour.writheHeight = 2.5f;
        fallBehaviour.writheYVelocity = 1;
        fallBehaviour.blendSpeed = 3;
        fallBehaviour.blendMappingSpeed = 1;
        fallBehaviour.minTime = 1;
        fallBehaviour.maxEndVelocity = 0.4f;
        player.puppet.unpinnedMuscleWeightMlp = muscleWeightDefaultValue;
        player.PM.muscleSpring = 100;

        // reset effects
        RemoveAllEffects();
    }

    private void ResetToddlersSettings()
    {
        FallBehaviour.puppetMaster.pinPow = 1;
    }

    private void ResetGrannysSettings()
    {
        FallBehaviour.puppetMaster.pinPow = 1;
        FallBehaviour.puppetMaster.pinDistanceFalloff = 10;
    }

    private void RemoveAllEffects()
    {
        // green mace screen for toddler only
        if (player.PlayerType == TaskType.Toddler)
        {
            // The mace screen is only hidden here for Toddler players.
            if (transform.Find("Canvas").Find("GreenMaceScreen").gameObject.activeInHierarchy)
            {
                transform.Find("Canvas").Find("GreenMaceScreen").gameObject.SetActive(false);
            }
        }

        // fire effect
        player.CharacterMeleeDemo.transform.Find("FireEffect").GetChild(0).gameObject.SetActive(false);
    }

    /// <summary>
    /// For an unknown name no case matches, so minTime keeps its value (1 after a reset) and the
    /// state name is unchanged, but the muscle weight, reset timer and activation still apply. For
    /// "IsTased" with tasedEffectDuration 3, the reset runs 3 seconds later.
    /// </summary>
    public void SetFallAnimation(string fallAnimation)
    {
        // ensure the player is always trying to drop stuff lololol
        if (player != null)
        {
            player.HoldableItemManager.DropHeldObject();
        }

        switch (fallAnimation)
        {
            case "IsTased":
                FallBehaviour.minTime = tasedEffectDuration;
                SwitchToTasedAnimation();
                break;

            case "IsMaced":
                FallBehaviour.minTime = macedEffectDuration;
                SwitchToMacedAnimation();
                break;

            case "OnFire":
                FallBehaviour.minTime = fireEffectDuration;
                SwitchToOnFireAnimation();
                break;
        }
        player.puppet.unpinnedMuscleWeightMlp = 1;

        // A new hit cancels the pending reset, so an earlier timer cannot end this effect early.
        CancelInvoke(nameof(ResetFallAnimation));
        Invoke(nameof(ResetFallAnimation), FallBehaviour.minTime);

        FallBehaviour.Activate();
    }

    private void SwitchToTasedAnimation()
    {
        // setup animation
        FallBehaviour.stateName = "Tased";

        // setup settings
        FallBehaviour.puppetMaster.pinPow = 8;
        player.PM.muscleSpring = tasedMuscleSpring;
        // A zero transition and blend speeds of 30, against 0.7 and 3 by default, make the tased
        // pose take over almost at once.
        FallBehaviour.transitionDuration = 0f;
        FallBehaviour.blendSpeed = 30;
        FallBehaviour.blendMappingSpeed = 30;
    }

    private void SwitchToMacedAnimation()
    {
        // setup animation
        FallBehaviour.stateName = "Maced";

        // setup settings
        player.PM.muscleSpring = macedMuscleSpring;

        // setup effects
        transform.Find("Canvas").Find("GreenMaceScreen").gameObject.SetActive(true);
    }

    private void SwitchToOnFireAnimation()
    {
        // setup animation
        FallBehaviour.stateName = "OnFire";

        // setup settings
        player.PM.muscleSpring = fireMuscleSpring;
        player.puppet.unpinnedMuscleWeightMlp = 1;
        FallBehaviour.puppetMaster.pinPow = 8;

        // setup effect
        player.CharacterMeleeDemo.transform.Find("FireEffect").GetChild(0).gameObject.SetActive(true);

        // set animation to fall to the floor
        FallBehaviour.maxEndVelocity = 5;
    }
}
