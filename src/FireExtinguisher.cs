using UnityEngine;

public class FireExtinguisher : ShootableItem
{
    public ParticleSystem s;
    public int emitAmount;

    // do this when *this* object is actually shot (called via rpc)
    public override void ShootHoldableItem(string playerID, Vector3 dir)
    {
        // get the reference to the player who shot the extinguisher!
        Player player = GameManager.GetPlayer(playerID);

        if (player != null)
        {
            ShootF();
        }
    }

    /// <summary>
    /// One shot sprays for 5 seconds; shooting again while spraying restarts the 5 seconds.
    /// </summary>
    private void ShootF()
    {
        isSpraying = true;
        sprayTime = 5;
    }

    private void FixedUpdate()
    {
        HandleMaceSpray();
    }

    private void HandleMaceSpray()
    {
        if (isSpraying)
        {
            // handle audio here
            // put it here because the weapons probably gonna be unparented the most of the time
            // so cant do oneshot via networked way
            if (!AudioSource.isPlaying)
            {
                // loop has no effect on PlayOneShot, so the clip restarts only once it has
                // finished and isPlaying turns false.
                AudioSource.loop = true;
                AudioSource.PlayOneShot(clip);
            }
            
            sprayTime -= Time.deltaTime;

            // Particles are emitted every physics step, emitAmount at a time, for the whole spray.
            s.Emit(emitAmount);
            s.gameObject.SetActive(true);

            if (sprayTime <= 0)
            {
                isSpraying = false;
                s.gameObject.SetActive(false);
            }
        }
        else
        {
            // stop the audio!
            if (AudioSource.isPlaying)
            {
                AudioSource.Stop();
            }
            
            if (s.gameObject.activeInHierarchy)
            {
                s.gameObject.SetActive(false);
            }
        }
    }
}
