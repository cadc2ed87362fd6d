/*
 * Records which skinned mesh parts of the player's model are enabled at start so they can be
 * restored. Each time the player is eaten it hides parts in stages: left arm and hand, then
 * shoulder, then head and eyes. A game replay restores the recorded parts and resets the stage
 * count.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinnedMeshController : MonoBehaviour
{
    public int EatenIndex { get; private set; }
    private List<SkinnedMeshRenderer> currentSkins = new List<SkinnedMeshRenderer>();
    private Player player;

    public Material insanityEyes;

    void Start()
    {
        player = GetComponent<Player>();

        // Only renderers enabled now form the restore set, so parts hidden by the chosen skin stay
        // hidden after ResetSkin.
        foreach (SkinnedMeshRenderer renderer in player.animator.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            if (renderer.enabled)
                currentSkins.Add(renderer);
        }

        GameEndManager.instance.onGameReplay.AddListener(OnReplayLevel);
    }

    void OnReplayLevel()
    {
        ResetSkin();
        EatenIndex = 0;
    }

    /// <summary>
    /// Disables every renderer, then turns on only the recorded ones.
    /// </summary>
    public void ResetSkin()
    {
        foreach (SkinnedMeshRenderer renderer in player.animator.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            renderer.enabled = false;
        }

        foreach (SkinnedMeshRenderer renderer in currentSkins)
        {
            renderer.enabled = true;
        }
    }

    public void DisableSkins()
    {
        foreach (SkinnedMeshRenderer renderer in player.animator.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            renderer.enabled = false;
        }
    }

    /// <summary>
    /// Needs children named LeftHand, LeftArm, Shoulder, Head and Eyes. From the fourth call on
    /// nothing more is hidden, but the count keeps rising.
    /// </summary>
    public void OnEaten()
    {
        SkinnedMeshRenderer leftHand = player.animator.transform.Find("LeftHand").GetComponent<SkinnedMeshRenderer>();
        SkinnedMeshRenderer leftArm = player.animator.transform.Find("LeftArm").GetComponent<SkinnedMeshRenderer>();
        SkinnedMeshRenderer leftShoulder = player.animator.transform.Find("Shoulder").GetComponent<SkinnedMeshRenderer>();
        SkinnedMeshRenderer head = player.animator.transform.Find("Head").GetComponent<SkinnedMeshRenderer>();
        SkinnedMeshRenderer eyes = player.animator.transform.Find("Eyes").GetComponent<SkinnedMeshRenderer>();

        if (EatenIndex == 0)
        {
            leftArm.enabled = false;
            leftHand.enabled = false;
        }
        if (EatenIndex == 1)
        {
            leftShoulder.enabled = false;
        }
        if (EatenIndex == 2)
        {
            head.enabled = false;
            eyes.enabled = false;
        }

        EatenIndex++;
    }
}
