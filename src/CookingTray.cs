/*
 * Runs a cookie tray task object that a player picks up and carries in the left hand. Picking up a
 * one-time tray hides it locally and sends a command. The server completes the parent task and
 * tells every client to attach the tray to that player's hand and listen for the player losing
 * balance. Each fall after that hides cookiesLostPerFall cookies on the tray. Shortly afterwards
 * the same number of loose cookies are flung out with random impulses and destroyed 10 seconds
 * later.
 */
using Mirror;
using UnityEngine;

public class CookingTray : TaskObject
{
    public Vector3 handPosition;
    public Vector3 handRotation;
    public int cookiesLostPerFall;
    public int amountOfCookies;
    public Transform cookieHolder;
    public int startingCookies;
    public GameObject cookiePrefab;
    public float explosionForce;

    protected override void Start()
    {
        base.Start();
        // Both counts start at the number of cookie children under cookieHolder.
        startingCookies = cookieHolder.childCount;
        amountOfCookies = cookieHolder.childCount;
    }

    #region Disables Tray
    public void DisableTray()
    {
        GetComponent<MeshRenderer>().enabled = false;
        cookieHolder.gameObject.SetActive(false);
    }

    public void EnableCookies()
    {
        GetComponent<MeshRenderer>().enabled = true;
        cookieHolder.gameObject.SetActive(true);
    }
    #endregion
    #region Controlling grabbing the tray.
    public override void OnInteract(string playerID)
    {
        // Non-one-time trays do nothing on interact.
        if (OneTimeUse)
        {
            GetComponent<Collider>().enabled = false;
            Tr.gameObject.SetActive(false);
            CmdOnInteract(playerID, name);
        }
    }
    [Command(requiresAuthority = false)]
    protected override void CmdOnInteract(string playerID, string itemID)
    {
        Player p = GameManager.GetPlayer(playerID);
        ITaskObject i = GameManager.GetTaskObject(itemID);
        if (i != null)
        {
            if (p != null)
            {
                i.Tr.GetComponent<TaskObject>().TaskParent.CompleteTask();

                RpcEnableTrayForGranny(playerID, itemID);
            }
        }
    }

    public override void OnEnableTaskObject()
    {
        base.OnEnableTaskObject();
    }

    [ClientRpc]
    void RpcEnableTrayForGranny(string playerID, string itemID)
    {
        Player p = GameManager.GetPlayer(playerID);
        ITaskObject i = GameManager.GetTaskObject(itemID);
        if (i != null)
        {
            if (p != null)
            {
                if (i.Tr != null)
                {
                    // Turning off the box collider and any particle effect stops the tray from
                    // being interacted with again while it is carried.
                    i.Tr.GetComponent<BoxCollider>().enabled = false;
                    if (i.Tr.GetComponentInChildren<ParticleSystem>() != null)
                    {
                        i.Tr.GetComponentInChildren<ParticleSystem>().gameObject.SetActive(false);
                    }

                    Tr.gameObject.SetActive(false);
                    // SetParent keeps the world pose by default, so the tray is first placed at
                    // handPosition/handRotation relative to the hand's parent and then re-parented
                    // to the hand without moving.
                    i.Tr.SetParent(p.HoldableItemManager.leftHand.parent);
                    i.Tr.localPosition = handPosition;
                    i.Tr.localEulerAngles = handRotation;
                    i.Tr.SetParent(p.HoldableItemManager.leftHand);
                    p.animator.SetBool("IsHoldingTray", true);
                    p.puppet.onLoseBalance.unityEvent.AddListener(OnFall);
                    // The tray object was switched off just above. ResetGO switches it back on 0.1
                    // seconds later, and cancelling first keeps one pending call.
                    CancelInvoke("ResetGO");
                    Invoke("ResetGO", 0.1f);
                }
            }
        }

    }

    public void OnFall()
    {

        // The listener stays attached, so falls only count while the tray's root is tagged Player.
        if (Tr.root.tag != "Player")
        {
            return;
        }
        // Example: 5 cookies losing 2 per fall gives 3, then 1, then 0, because the count is
        // clamped at zero.
        amountOfCookies -= cookiesLostPerFall;

        if (amountOfCookies <= 0)
        {
            amountOfCookies = 0;
        }

        // Lost cookies are only switched off, from the first child on, so the last child tells
        // whether any cookie is left on the tray.
        if (cookieHolder.childCount <= 0 || !cookieHolder.GetChild(cookieHolder.childCount - 1).gameObject.activeSelf)
        {
            return;
        }
        CancelInvoke("SpawnCookies");
        Invoke("SpawnCookies", 0.1f);

        // Hides up to cookiesLostPerFall active cookies, scanning from the first child. With 6
        // cookies and 2 per fall, the first fall hides children 0 and 1 and the next hides 2 and
        // 3.
        int counter = 0;
        for (int index = 0; index < cookieHolder.childCount; index++)
        {
            if (counter < cookieHolder.childCount && counter < cookiesLostPerFall && cookieHolder.GetChild(index).gameObject.activeInHierarchy)
            {
                cookieHolder.GetChild(index).gameObject.SetActive(false);
                counter++;
            }
        }
    }

    void SpawnCookies()
    {
        for (int i = 0; i < cookiesLostPerFall; i++)
        {
            if (cookieHolder.childCount != 0)
            {
                // Spawned with no parent at the positions of the first children, so the loose
                // cookies fall in world space and don't follow the tray.
                GameObject g = Instantiate(cookiePrefab, cookieHolder.GetChild(i).transform.position, Quaternion.identity, null);
                // A random point in the unit cube, normalized, gives the direction, and
                // explosionForce is applied as a single impulse.
                Vector3 explosionDirection = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                g.GetComponent<Rigidbody>().AddForce(explosionDirection.normalized * explosionForce, ForceMode.Impulse);
                Destroy(g, 10);
            }
        }
    }

    void ResetGO()
    {
        Tr.gameObject.SetActive(true);
    }
    #endregion
}
