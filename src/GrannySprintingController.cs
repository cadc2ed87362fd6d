/*
 * Eases the local player's sprint animation every frame. While sprinting is allowed by energy and
 * the sprint key is held (or the player is AI), "Sprint" moves toward 1 and "SprintMultiplier"
 * toward 2 and energy is drained; otherwise they move back toward 0 and 1. On replay, the
 * animation multiplier captured at Start is restored.
 */
using UnityEngine;
using Steamworks;
using Mirror;

public class GrannySprintingController : MonoBehaviour
{
    private Player player;
    public float SprintMultiplier { get; private set; }
    public float SprintAnimationMultiplier { get; private set; }

    private float defaultSprintSpeed;
    public float SinglePlayerSprintAnimationMultiplier { get; private set; }

    /// <summary>
    /// With 5 at 60 fps, t is about 0.083, so each frame closes about 8% of the remaining gap to
    /// the target.
    /// </summary>
    public float sprintLerpSpeed;

    void Start()
    {
        player = GetComponent<Player>();

        // Requires GameEndManager.instance and SinglePlayerManager.instance to exist by Start.
        GameEndManager.instance.onGameReplay.AddListener(OnReplay);

        defaultSprintSpeed = SprintAnimationMultiplier;

        if (SinglePlayerManager.instance.IsSinglePlayer)
        {
            SprintMultiplier = SinglePlayerSprintAnimationMultiplier;
        }
    }

    void OnReplay()
    {
        SprintAnimationMultiplier = defaultSprintSpeed;
    }

    public void SetSprintMulitplier(float value)
    {
        SprintAnimationMultiplier = value;
    }

    // Update is called once per frame
    void Update()
    {
        if (player == null)
        {
            return;
        }

        // Only the local player reads input and drives its own animator here.
        if (!player.isLocalPlayer)
        {
            return;
        }



        Sprint();
    }

    public void Sprint()
    {
        // Reset on every call before energy is spent.
        SprintMultiplier = SinglePlayerSprintAnimationMultiplier;

        if (player != null)
        {
            if (player.energy.CanSprint)
            {
                if (Input.GetKey(KeyBindings.SprintKey) || player.IsAI)
                {
                    float frontValue = player.animator.GetFloat("Sprint");
                    frontValue = Mathf.Lerp(frontValue, 1f, Time.deltaTime * sprintLerpSpeed);

                    float sprintMult = player.animator.GetFloat("SprintMultiplier");
                    sprintMult = Mathf.Lerp(sprintMult, 2f, Time.deltaTime * sprintLerpSpeed);

                    player.animator.SetFloat("Sprint", frontValue);
                    player.animator.SetFloat("SprintMultiplier", sprintMult);
                    player.animator.SetFloat("SprintAnimationSpeedMult", SprintAnimationMultiplier);

                    // Scaled by Time.deltaTime, so the energy cost is per second rather than per
                    // frame.
                    player.energy.Sprint(Time.deltaTime * SprintMultiplier);
                }
                else
                {
                    ResetSprint();
                }
            }
            else
            {
                ResetSprint();
            }
        }
    }

    private void ResetSprint()
    {
        float frontValue = player.animator.GetFloat("Sprint");
        frontValue = Mathf.Lerp(frontValue, 0f, Time.deltaTime * sprintLerpSpeed);

        float sprintMult = player.animator.GetFloat("SprintMultiplier");
        sprintMult = Mathf.Lerp(sprintMult, 1f, Time.deltaTime * sprintLerpSpeed);

        player.animator.SetFloat("Sprint", frontValue);
        player.animator.SetFloat("SprintMultiplier", sprintMult);
        // While not sprinting the speed multiplier snaps to 1 instead of easing, unlike the two
        // values above.
        player.animator.SetFloat("SprintAnimationSpeedMult", 1f);
    }





    public float sprintAnimationSpeed = 1f;

}
