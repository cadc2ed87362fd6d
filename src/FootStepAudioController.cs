using UnityEngine;

/// <summary>
/// Plays a random footstep clip chosen by the tag of the surface below.
/// </summary>
public class FootStepAudioController : MonoBehaviour
{
    // reference
    private AudioSource audioSource;

    // collections for footstep sfx
    [SerializeField] public AudioClip[] woodSteps;
    [SerializeField] public AudioClip[] grassSteps;
    [SerializeField] public AudioClip[] concreteSteps;
    [SerializeField] public AudioClip[] carpetSteps;
    [SerializeField] public AudioClip[] metalSteps;

    // audio controls
    [SerializeField] public float audioVolume;

    // layer for detecting raytrace objects
    public LayerMask groundLayer;

    // Start is called before the first frame update
    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    // play "relative" footstep sfx (method called via animation events [i know, a main mess])
    public void Step()
    {
        // GetAudio sets volume, so it runs before the volume argument is read; a null clip is
        // passed through when no surface matches.
        audioSource.PlayOneShot(GetAudio(), audioSource.volume);
    }

    // get the footstep audio for this specific surface and animation frame
    public AudioClip GetAudio()
    {
        // set footstep audio volume
        audioSource.volume = audioVolume;

        // raytrace to determine what surface the character is walking on
        RaycastHit hit;
        string currentSurface = "";
        // Starts half a unit above the feet so a ray from slightly inside the floor still hits it.
        if (Physics.Raycast(transform.position + new Vector3(0f, 0.5f, 0f), -Vector3.up, out hit, Mathf.Infinity, groundLayer))
        {
            // Tags are compared lower-case, so "Wood" and "wood" match alike.
            currentSurface = hit.collider.tag.ToLower();
        }

        // play random footsteps on detected surface
        if (currentSurface == "wood")
        {
            // Throws when the array for a matched surface is empty.
            return woodSteps[Random.Range(0, woodSteps.Length)];
        }
        else if (currentSurface == "grass")
        {
            return grassSteps[Random.Range(0, grassSteps.Length)];
        }
        else if (currentSurface == "carpet")
        {
            return carpetSteps[Random.Range(0, carpetSteps.Length)];
        }
        else if (currentSurface == "concrete")
        {
            return concreteSteps[Random.Range(0, concreteSteps.Length)];
        }
        else if (currentSurface == "metal")
        {
            return metalSteps[Random.Range(0, metalSteps.Length)];
        }

        // no audio clip found
        return null;
    }
}
