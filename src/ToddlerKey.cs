/*
 * Handles a key that the toddler picks up once. OnInteract sends a command that any client may
 * call, and the server broadcasts an RPC. Every client then plays the key sound, hides the key and
 * calls PickUpKey on its copy of the player. The key registers with GameManager under its netId
 * string.
 */
using UnityEngine;
using Mirror;

public class ToddlerKey : NetworkBehaviour, ITaskObject
{
    [field: SerializeField] public TaskType TaskType { get; set; }
    [field: SerializeField] public bool OneTimeUse { get; set; }
    public AudioClip pickingUpKey;
    AudioSource source;

    [field: SerializeField] public bool IsDementia { get; set; }

    public bool IsEnabled { get; set; }

    Transform tt;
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

    void Awake()
    {
        tt = GetComponent<Transform>();
        IsEnabled = true;
    }

    private void Start()
    {
        source = GetComponentInChildren<AudioSource>();
        RegisterTaskObject();
    }

    public void RegisterTaskObject()
    {
        GameManager.RegisterTaskObject(GetComponent<NetworkIdentity>().netId.ToString(), this);
    }

    bool hasBeenPickedUp;
    public void OnInteract(string playerID)
    {
        if (hasBeenPickedUp)
        {
            return;
        }
        else
        {
            // Set before the command is sent, so repeated presses on this client send only one
            // request. Each client keeps its own flag.
            hasBeenPickedUp = true;
            CmdPickUpKey(playerID, Tr.name);
        }
    }

    [Command(requiresAuthority = false)]
    void CmdPickUpKey(string playerID, string itemID)
    {
        RpcPickUpKey(playerID, itemID);
    }

    [ClientRpc]
    void RpcPickUpKey(string playerID, string itemID)
    {
        Player p = GameManager.GetPlayer(playerID);
        ITaskObject taskObject = GameManager.GetTaskObject(itemID);

        // If either the player or the key is missing, the sound, the hiding and the key pickup are
        // all skipped.
        if (p != null && taskObject != null)
        {
            GenericAudioPlayer.instance.PlayAudioAtPosition(Tr.position, "Key");
            taskObject.Tr.gameObject.SetActive(false);
            p.chestAndDoorController.PickUpKey();
        }
    }

    public void OnEnableTaskObject()
    {
        IsEnabled = true;
    }

    public void OnDisableTaskObject()
    {
        IsEnabled = false;
    }
}
