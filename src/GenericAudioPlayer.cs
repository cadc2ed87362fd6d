/*
 * Plays named one-shot sound effects at world positions through a fixed pool of AudioSources,
 * which Start builds from a prefab and which are reused in round-robin order. PlayAudioAtPosition
 * asks SetClipAndGetVolume for the volume; that call also leaves the matching clip in a shared
 * field. The next source is then moved to the position and plays that clip. A single static
 * instance is kept.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenericAudioPlayer : MonoBehaviour
{
    public AudioObject audioObject;

    public AudioClip backgroundMusic;

    /// <summary>
    /// Filled in Start with poolAmount sources, so playing a sound before Start or with poolAmount
    /// 0 throws.
    /// </summary>
    private List<AudioSource> audioSources = new List<AudioSource>();

    public int poolAmount;
    /// <summary>
    /// Next pool slot, wrapped to 0 on reaching poolAmount; with 4 sources, successive calls use
    /// slots 0, 1, 2, 3, 0.
    /// </summary>
    private int currentIndex;

    public GameObject audioSourcePrefab;

    public static GenericAudioPlayer instance;

    /// <summary>
    /// Set by SetClipAndGetVolume as a side effect and read straight after by PlayAudioAtPosition.
    /// </summary>
    private AudioClip audioClip;

    void Awake()
	{
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
	}

    void Start()
	{
        for (int i = 0; i < poolAmount; i++)
        {
            // Every pooled source is parented under the static instance's transform.
            var ob = Instantiate(audioSourcePrefab, instance.transform);
            audioSources.Add(ob.GetComponent<AudioSource>());
        }
    }

    public void PlayAudioAtPosition(Vector3 pos, string soundName)
	{
        if(currentIndex >= poolAmount)
		{
            currentIndex = 0;
        }

        // This must run before PlayOneShot because it also picks the clip. An unknown name gives
        // volume 0 and replays whatever clip was set last, which is null on the first call.
        audioSources[currentIndex].volume = SetClipAndGetVolume(pos, soundName);
        audioSources[currentIndex].transform.position = pos;
        audioSources[currentIndex].PlayOneShot(audioClip);
        currentIndex++;
	}

    /// <summary>
    /// Matches soundName exactly and case-sensitively. All the names differ, so at most one of
    /// these separate checks runs. Array-backed sounds pick a random variant.
    /// </summary>
    float SetClipAndGetVolume(Vector3 pos, string soundName)
	{
        float volume = 0;

        if (soundName == "Key")
        {
            volume = audioObject.pickUpKeyVolume;
            audioClip = audioObject.pickUpKeyClip;
        }

        if (soundName == "Window")
        {
            volume = audioObject.smashWindowVolume;
            audioClip = GetRandomClip(audioObject.smashWindowClip);
        }

        if (soundName == "Door")
        {
            volume = audioObject.doorBreakVolume;
            audioClip = audioObject.doorBreakClip;
        }

        if (soundName == "SmallGlassObject")
        {
            volume = audioObject.smallGlassVolume;
            audioClip = GetRandomClip(audioObject.smashSmallGlassObjectsClip);
        }

        if (soundName == "KickWithShoes")
        {
            volume = audioObject.kickWithShoesVolume;
            audioClip = audioObject.kickWithShoesClip;
        }

        if (soundName == "KickWithBoots")
        {
            volume = audioObject.kickWithBootsVolume;
            audioClip = audioObject.kickWithBootsClip;
        }

        if (soundName == "ToddlerHurt")
        {
            volume = audioObject.toddlerDamageVolume;
            audioClip = GetRandomClip(audioObject.toddlerDamageClip);
        }

        if (soundName == "GrannyHurt")
        {
            volume = audioObject.grannyDamageVolume;
            audioClip = GetRandomClip(audioObject.grannyDamageClip);
        }

        if (soundName == "PillBottle")
        {
            volume = audioObject.pillBottleVolume;
            audioClip = audioObject.pillBottleClip;
        }

        if (soundName == "Chomp")
        {
            volume = audioObject.chompVolume;
            audioClip = GetRandomClip(audioObject.chompClips);
        }

        if (soundName == "GrabToddler")
        {
            volume = audioObject.grabToddlerVolume;
            audioClip = audioObject.grabToddlerClip;
        }

        if (soundName == "BoneCrack")
        {
            volume = audioObject.boneCrackVolume;
            audioClip = GetRandomClip(audioObject.boneCrackClips);
        }

        if (soundName == "PickFlowers")
        {
            volume = audioObject.pickFlowersVolume;
            audioClip = audioObject.pickFlowersClip;
        }

        if (soundName == "PickUpClothes")
        {
            volume = audioObject.pickClothesVolume;
            audioClip = GetRandomClip(audioObject.pickUpClothesClips);
        }

        if (soundName == "GrabBag")
        {
            volume = audioObject.grabBagVolume;
            audioClip = audioObject.grabBagClip;
        }

        if (soundName == "Candle")
        {
            volume = audioObject.lightCandleVolume;
            audioClip = audioObject.lightCandle;
        }

        if (soundName == "Fuse")
        {
            volume = audioObject.fuseVolume;
            audioClip = audioObject.fuseClip;
        }

        if (soundName == "BigObjectDemolish")
        {
            volume = audioObject.bigObjectDemolishVolume;
            audioClip = audioObject.bigObjectDemolish;
        }

        return volume;
	}

    /// <summary>
    /// Integer Random.Range excludes its upper bound, so the index runs from 0 to Length-1; an
    /// empty array throws.
    /// </summary>
    AudioClip GetRandomClip(AudioClip[] clips)
	{
        return clips[Random.Range(0, clips.Length)];
	}
}
