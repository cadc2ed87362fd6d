/*
 * Runs a networked container (chest, cabinet, tall cabinet or vent) that registers itself in
 * GameManager under its network ID string. UseOpenable opens a closed container and closes only
 * cabinets. Open uses up one lock per call and opens once none remain. Only the first opening
 * spawns contents, and only on the server, with the kind picked by the type flags. In single
 * player, tall cabinets start open with their items already spawned.
 */
using Mirror;
using Pathfinding;
using UnityEngine;

public class Chest : NetworkBehaviour, IOpenable
{
    #region Fields
    public string ItemID { get; protected set; }
    public Transform painKillersPos;
    public Transform macePos;
    public Transform taserPos;
    protected bool firstTimeOpened;
    public bool isBigChest;
    public bool isCabniet;
    public bool isTallCabniet;
    public bool isVent;

    public Transform spawnTR;
    protected Animator animator;
    public int lockAmount;
    protected AudioSource audioSource;
    public AudioClip openClip, closeClip, lockedClip, unlockClip;

    public GameObject lockGO;


    protected Transform tt;
    /// <summary>
    /// Fetched lazily so the property works even if read before Awake has run.
    /// </summary>
    public Transform Tr
    {
        get
        {
            if (tt == null)
            {
                tt = GetComponent<Transform>();
            }
            return tt;
        }
    }
    #endregion
    protected void Awake()
    {
        tt = GetComponent<Transform>();
    }

    protected virtual void Start()
    {
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();

        RegisterOpenable();

        ItemID = name;

        ForceOpenTallCabnietsForSinglePlayer();
    }

    protected void ForceOpenTallCabnietsForSinglePlayer()
    {
        if (GSimNetworkManager.instance.IsSinglePlayer && isTallCabniet)
        {
            GetComponent<UpdateGraph>().UpdateGrid();

            animator.SetBool("Open", true);
            FindObjectOfType<InteractablesSpawnManager>().SpawnTallCabnietItems(macePos, taserPos, painKillersPos);
            firstTimeOpened = true;
        }
    }
    public void RegisterOpenable()
    {
        GameManager.RegisterOpenable(GetComponent<NetworkIdentity>().netId.ToString(), this);
    }
    public virtual void UseOpenable()
    {
        if (!animator.GetBool("Open"))
        {
            Open();
        }
        else if (isCabniet || isTallCabniet)
        {
            Close();
        }
    }

    public virtual void Open()
    {
        // Example: with lockAmount 2, the first call leaves 1, plays the unlock sound and stays
        // shut. The second leaves 0, plays it again and opens. Starting at 0 gives -1, which opens
        // with no unlock sound.
        lockAmount--;
        if (lockAmount > 0)
        {
            PlayUnlockSound();
            return;
        }
        else if (lockAmount == 0)
        {
            PlayUnlockSound();
        }

        animator.SetBool("Open", true);

        if (!firstTimeOpened)
        {
            // firstTimeOpened is set on every client, but items are spawned only where isServer is
            // true, so each opening spawns one set of items.
            if (isServer)
            {
                if (isTallCabniet)
                {
                    if (SinglePlayerManager.instance.IsSinglePlayer)
                    {
                        GetComponent<UpdateGraph>().UpdateGrid();
                    }
                    FindObjectOfType<InteractablesSpawnManager>().SpawnTallCabnietItems(macePos, taserPos, painKillersPos);
                }
                else if (isCabniet)
                {
                    FindObjectOfType<InteractablesSpawnManager>().SpawnKitchenItem(spawnTR);
                }
                else
                {
                    FindObjectOfType<InteractablesSpawnManager>().SpawnChestItem(isBigChest, spawnTR.position);

                }
            }

            firstTimeOpened = true;
        }

        audioSource.PlayOneShot(openClip);

    }

    public void Close()
    {
        animator.SetBool("Open", false);
        audioSource.PlayOneShot(closeClip);
    }

    protected virtual void PlayUnlockSound()
    {
        audioSource.PlayOneShot(unlockClip);
        // Hides only the first active lock visual, one per unlock. When none is active, only the
        // sound plays.
        foreach (Transform item in lockGO.transform)
        {
            if (item.gameObject.activeInHierarchy)
            {
                item.gameObject.SetActive(false);
                return;
            }
        }
    }

    public void PlayLockedSound()
    {
        audioSource.PlayOneShot(lockedClip);
    }
}
