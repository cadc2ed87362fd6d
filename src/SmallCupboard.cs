/*
 * A chest variant that toggles open and closed on use. Each open attempt removes one lock, and the
 * animation runs only once none remain. On the server, the first full open of a cupboard can spawn
 * a kitchen item.
 */
using UnityEngine;

public class SmallCupboard : Chest
{
    public bool isCupboard;

    protected override void Start()
    {
        base.Start();
        CancelInvoke("DelayLockFlip");
        Invoke("DelayLockFlip", 2f);
    }

    void DelayLockFlip()
    {
        // Unparenting lets the lock's z angle be zeroed in world terms before reattaching it.
        lockGO.transform.SetParent(null);
        lockGO.transform.localEulerAngles = new Vector3(lockGO.transform.localEulerAngles.x, lockGO.transform.localEulerAngles.y, 0f);
        lockGO.transform.SetParent(Tr);
    }

    public override void UseOpenable()
    {
        if (!animator.GetBool("Open"))
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    /// <summary>
    /// Example: with lockAmount 2, the first call drops it to 1 and only plays the unlock sound;
    /// the second reaches 0, plays it and opens.
    /// </summary>
    public override void Open()
    {
        lockAmount--;

        if (lockAmount > 0)
        {
            PlayUnlockSound();
            return;
        }

        if (lockAmount == 0)
        {
            PlayUnlockSound();
        }

        animator.SetBool("Open", true);

        if (!firstTimeOpened)
        {
            // The int Range returns 0 to 49, so 25 or more gives even odds.
            if (isServer && isCupboard && UnityEngine.Random.Range(0, 50) >= 25)
            {
                FindObjectOfType<InteractablesSpawnManager>().SpawnKitchenItem(spawnTR);
            }

            firstTimeOpened = true;
        }

        GetComponent<UpdateGraph>().UpdateGrid();
        audioSource.PlayOneShot(openClip);
    }

    protected override void PlayUnlockSound()
    {
        audioSource.PlayOneShot(unlockClip);
        lockGO.gameObject.SetActive(false);
    }
}
