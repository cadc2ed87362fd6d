/*
 * Asset that stores the volume levels and audio clips for game sounds. It is created from the
 * ScriptableObjects/AudioObject asset menu so that scripts can share one set of settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/AudioObject", order = 1)]
public class AudioObject : ScriptableObject
{
    [Header("VolumeLevels")]
    public float pickUpKeyVolume;
    public float smashWindowVolume;
    public float kickWithShoesVolume;
    public float kickWithBootsVolume;
    public float toddlerDamageVolume;
    public float grannyDamageVolume;
    public float smallGlassVolume;
    public float doorBreakVolume;
    public float chompVolume;
    public float grabToddlerVolume;
    public float boneCrackVolume;
    public float grabBagVolume;
    /// <summary>
    /// These volumes pair with the lightCandle, fuseClip and bigObjectDemolish clips below.
    /// </summary>
    public float lightCandleVolume;
    public float fuseVolume;
    public float bigObjectDemolishVolume;

    [Header("AudioClips")]
    public AudioClip pickUpKeyClip;
    /// <summary>
    /// Array fields hold several clips for one sound, while the other fields hold a single clip.
    /// </summary>
    public AudioClip[] smashWindowClip;
    public AudioClip[] smashSmallGlassObjectsClip;
    public AudioClip kickWithShoesClip;
    public AudioClip kickWithBootsClip;
    public AudioClip[] toddlerDamageClip;
    public AudioClip[] grannyDamageClip;
    public AudioClip[] chompClips;
    public AudioClip[] boneCrackClips;
    public AudioClip doorBreakClip;
    public AudioClip grabToddlerClip;
    public AudioClip lightCandle;
    public AudioClip bigObjectDemolish;

    /// <summary>
    /// This section pairs each task volume with its clip. The grabBagClip and fuseClip volumes sit
    /// in the VolumeLevels section instead.
    /// </summary>
    [Header("TaskAudioClips")]
    public float pickClothesVolume;
    public AudioClip[] pickUpClothesClips;
    public float pickFlowersVolume;
    public AudioClip pickFlowersClip;
    public float pillBottleVolume;
    public AudioClip pillBottleClip;
    public AudioClip grabBagClip;
    public AudioClip fuseClip;
}
