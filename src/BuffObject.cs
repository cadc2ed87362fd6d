/*
 * A networked pickup registered by netId, usable only by players whose PlayerType equals BuffType.
 * The picking client hides it at once and sends CmdUseBuffItem. The server checks it again and
 * broadcasts RpcUseBuffItem, which hides it on every client and calls that player's UseBuff with
 * BuffName.
 */
using UnityEngine;
using Mirror;

public class BuffObject : NetworkBehaviour, IBuffObject
{
    public Transform Tr { get; private set; }

    [field:SerializeField] public string BuffName { get; private set; }

    [field: SerializeField] public TaskType BuffType { get; private set; }

    private void Start()
    {
        Tr = transform;
        RegisterBuffObject();
    }

    public void RegisterBuffObject()
    {
        GameManager.RegisterBuffObject(GetComponent<NetworkIdentity>().netId.ToString(), this);
    }

    public bool IsCompatibleBuff(string playerID)
    {
        Player player = GameManager.GetPlayer(playerID);
        if (player == null) { return false; }

        if (player.PlayerType == BuffType) { return true; }

        return false;
    }

    public virtual void TryToPickUpBuffItem(string playerID)
    {
        if (!gameObject.activeInHierarchy) { return; }
        if (!IsCompatibleBuff(playerID)) { return; }
        // Hidden locally before the server answers, so the key cannot fire a second pickup.
        gameObject.SetActive(false);

        CmdUseBuffItem(playerID, name);
    }

    [Command(requiresAuthority = false)]
    void CmdUseBuffItem(string playerID, string itemID)
    {
        // Compatibility is checked again on the server because any client may call this command.
        if (!IsCompatibleBuff(playerID)) { return; }
        if (GameManager.GetBuffObject(itemID) == null) { return; }

        RpcUseBuffItem(playerID, itemID);
    }

    [ClientRpc]
    void RpcUseBuffItem(string playerID, string itemID)
    {
        Player player = GameManager.GetPlayer(playerID);
        IBuffObject buff = GameManager.GetBuffObject(itemID);

        if (buff == null || player == null) return;

        buff.Tr.gameObject.SetActive(false);
        // Runs on every client so all of them see the player's boots or health change.
        player.buffController.UseBuff(BuffName);
    }
}
