/*
 * Plays a random impact sound when this object collides with something, and picks the clip set
 * from what was hit: the clip arrays for heads, players and everything else. A collision only
 * makes a sound if the rigidbody is moving faster than 1 unit per second, and a half-second
 * cooldown then blocks further sounds. Main-menu items skip the speed check. ForcePlayAudio is
 * public so other code can trigger a sound directly, and it never starts a sound while one is
 * already playing.
 */
using UnityEngine;

public class ItemAudioController : MonoBehaviour
{
    public AudioClip[] headImpactClips;
    public AudioClip[] fleshImpactClips;
    public AudioClip[] defaultAudioClips;
    
    private AudioSource audioSource;
    private Rigidbody rb;
    private GameObject lastHitObject;
    /// <summary>
    /// Set by CheckVelocityForImpact and cleared half a second later by ResetAudioCD.
    /// </summary>
    bool audioOnCoolDown;
    public bool isMainMenuItem;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        rb = GetComponent<Rigidbody>();
    }

    void OnCollisionEnter(Collision coll)
    {
        lastHitObject = coll.gameObject;
        if (CheckVelocityForImpact())
            ForcePlayAudio(lastHitObject);
        
        // Main-menu items request a sound on every collision; if the speed check already started
        // one, the isPlaying check in ForcePlayAudio drops this second request.
        if (isMainMenuItem)
            ForcePlayAudio(lastHitObject);
    }

    bool CheckVelocityForImpact()
    {
        if (rb != null && !audioOnCoolDown)
        {
            if (rb.velocity.magnitude > 1f)
            {
                audioOnCoolDown = true;
                // Invoke finds ResetAudioCD by its string name, so renaming that method stops the
                // cooldown from ever clearing.
                Invoke("ResetAudioCD", 0.5f);
                return true;
            }
        }
        return false;
    }

    void ResetAudioCD()
    {
        audioOnCoolDown = false;
    }

    public void ForcePlayAudio(GameObject coll)
    {
        // Overlapping impacts are dropped rather than layered, because a sound starts only once
        // the previous one has finished.
        if (!audioSource.isPlaying)
        {            
            lastHitObject = coll.gameObject;
            PlayImpactAudio();
        }
    }

    void PlayImpactAudio()
    {
        if (lastHitObject != null)
        {
            // A muted source is turned back up to half volume so that the impact stays audible.
            if(audioSource.volume == 0)
                audioSource.volume = 0.5f;
                
            // A hit on an object named head takes priority over the Player tag check below.
            if (lastHitObject.name == "head")
            {
                int rand = Random.Range(0, headImpactClips.Length);
                // Each clip array must be non-empty when its branch is reached, or the index
                // throws.
                audioSource.PlayOneShot(headImpactClips[rand]);
            }
            else if (lastHitObject.tag == "Player")
            {
                int rand = Random.Range(0, fleshImpactClips.Length);
                audioSource.PlayOneShot(fleshImpactClips[rand]);
            }
            else
            {
                int rand = Random.Range(0, defaultAudioClips.Length);
                audioSource.PlayOneShot(defaultAudioClips[rand]);
            }
        }
    }

    void CheckIfBreakable()
    {
        PlayImpactAudio();
    }
}
