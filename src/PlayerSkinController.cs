/*
 * Chooses which skin meshes each player shows and keeps that choice in step across peers with
 * Mirror. The local player reads its saved skin name for its role from PlayerPrefs, applies it at
 * once on a pure client, and sends it to the server, which only records SkinName on its copy. On
 * the host, game start or unfreezing runs CmdSetNames, which broadcasts every player's recorded
 * SkinName through RpcSetSkins so each peer runs SetSkin. SetSkin hides every skin mesh under
 * skinHolder and then enables the set belonging to the named skin.
 */
using Mirror;
using UnityEngine;

public class PlayerSkinController : NetworkBehaviour
{
    /// <summary>
    /// The private setter still allows writes through playerRef.skinController, because those
    /// writes come from inside this class.
    /// </summary>
    public string SkinName { get; private set; }

    Player player;

    public Transform skinHolder;
    public GameObject pumpkin;
    public SkinnedMeshRenderer grannyHead;
    public Material invisibleHeadGrannyMat;

    private void Start()
    {
        player = GetComponent<Player>();
        if (isLocalPlayer)
        {
            // Only the host subscribes, so the broadcast to all players starts from the host's own
            // player object.
            if (isServer)
            {
                GameStartManager.instance.onGameStarted.AddListener(OnGameStarted);
                GameStartManager.instance.onPlayersUnFrozen.AddListener(OnGameStarted);
            }

            if (player.PlayerType == TaskType.Toddler)
            {
                SkinName = PlayerPrefs.GetString("ChosenToddlerSkin");
            }

            if (player.PlayerType == TaskType.Granny)
            {
                SkinName = PlayerPrefs.GetString("ChosenGrannySkin");
            }

            // The host skips the immediate apply and gets its visuals from the RpcSetSkins
            // broadcast.
            if (!isServer)
            {
                SetSkin(player.name, SkinName);
            }
            // requiresAuthority is false, so the server locates the target by player name rather
            // than by which client owns the object.
            CmdSetSkinFromLocalPlayer(player.name, SkinName);
        }

        // This runs on every player object's Start, not only the local one, and applies the
        // locally saved granny skin to every Granny in the list.
        if (SinglePlayerManager.instance.IsSinglePlayer)
        {
            foreach (var keyval in GameManager.playersList)
            {
                var playerVal = keyval.Value;
                if (playerVal != null && playerVal.PlayerType == TaskType.Granny)
                {
                    SetSkin(keyval.Value.name, PlayerPrefs.GetString("ChosenGrannySkin"));
                }
            }
        }
    }

    [Command(requiresAuthority = false)]
    void CmdSetSkinFromLocalPlayer(string playerID, string _skinName)
    {
        Player playerRef = GameManager.GetPlayer(playerID);

        if (playerRef != null)
        {
            // Only the name is stored on the server; meshes change later, when RpcSetSkins runs.
            playerRef.skinController.SkinName = _skinName;
        }
    }

    void OnGameStarted()
    {
        CmdSetNames();
    }

    [Command(requiresAuthority = false)]
    void CmdSetNames()
    {
        // Null list entries are skipped, so players that have left send nothing.
        foreach(var keyval in GameManager.playersList)
        {
            var playerRef = keyval.Value;
            if (playerRef != null)
            {
                RpcSetSkins(playerRef.name, keyval.Value.skinController.SkinName);
            }
        }
    }

    [ClientRpc]
    void RpcSetSkins(string playerID, string _skinName)
    {
        Player playerRef = GameManager.GetPlayer(playerID);

        if (playerRef == null)
        {
            return;
        }

        // SetSkin runs on the target player's controller, so its skinHolder and meshes are the
        // ones changed.
        playerRef.skinController.SetSkin(playerRef.name, _skinName);
    }

    void SetSkin(string playerID, string skinName)
    {
        Player playerRef = GameManager.GetPlayer(playerID);

        if (playerRef == null)
        {
            return;
        }

        playerRef.skinController.SkinName = skinName;
        // Only direct children of skinHolder are hidden; a name matching none of the branches
        // below leaves them all hidden.
        foreach(Transform item in playerRef.skinController.skinHolder)
        {
            if (item.GetComponent<SkinnedMeshRenderer>() != null)
            {
                item.GetComponent<SkinnedMeshRenderer>().enabled = false;
            }
        }

        // Each branch assumes skinHolder has children with exactly these names holding a
        // SkinnedMeshRenderer; Transform.Find returns null for a missing name, and the
        // GetComponent call on it would then throw.
        if (skinName == "DefaultSkin")
        {
            if (playerRef.PlayerType == TaskType.Toddler)
            {
                playerRef.skinController.skinHolder.Find("Eyes").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("Head").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("LeftAnkle").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("LeftArm").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("LeftHand").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("Pants").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("RightAnkle").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("RightHand").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("Shirt").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("shoes02Mesh").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("Shoulder").GetComponent<SkinnedMeshRenderer>().enabled = true;
            }
            else
            {
                playerRef.skinController.skinHolder.Find("Eyes").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("female_elegantsuit01Mesh").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("granny01Mesh").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("Head").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("Neck").GetComponent<SkinnedMeshRenderer>().enabled = true;
                playerRef.skinController.skinHolder.Find("shoes01Mesh").GetComponent<SkinnedMeshRenderer>().enabled = true;
            }
        }
        else if (skinName == "BabyDollSkin")
        {
            playerRef.skinController.skinHolder.Find("BabyDollSkin").GetComponent<SkinnedMeshRenderer>().enabled = true;

        }
        else if (skinName == "NinjaSkin")
        {
            playerRef.skinController.skinHolder.Find("Eyes").GetComponent<SkinnedMeshRenderer>().enabled = true;
            playerRef.skinController.skinHolder.Find("Head").GetComponent<SkinnedMeshRenderer>().enabled = true;
            playerRef.skinController.skinHolder.Find("RightHand").GetComponent<SkinnedMeshRenderer>().enabled = true;
            playerRef.skinController.skinHolder.Find("LeftHand").GetComponent<SkinnedMeshRenderer>().enabled = true;
            playerRef.skinController.skinHolder.Find("NinjaSkin").GetComponent<SkinnedMeshRenderer>().enabled = true;

        }
        else if (skinName == "VenDollSkin")
        {
            playerRef.skinController.skinHolder.Find("VenDollSkin").GetComponent<SkinnedMeshRenderer>().enabled = true;

        }
        else if (skinName == "PumkinHead")
        {
            playerRef.skinController.skinHolder.Find("female_elegantsuit01Mesh").GetComponent<SkinnedMeshRenderer>().enabled = true;
            playerRef.skinController.skinHolder.Find("granny01Mesh").GetComponent<SkinnedMeshRenderer>().enabled = true;
            playerRef.skinController.skinHolder.Find("Head").GetComponent<SkinnedMeshRenderer>().enabled = true;
            playerRef.skinController.skinHolder.Find("Neck").GetComponent<SkinnedMeshRenderer>().enabled = true;
            playerRef.skinController.skinHolder.Find("shoes01Mesh").GetComponent<SkinnedMeshRenderer>().enabled = true;
            // The material used is this controller's invisibleHeadGrannyMat, while the head and
            // pumpkin belong to playerRef.
            playerRef.skinController.grannyHead.material = invisibleHeadGrannyMat;
            playerRef.skinController.pumpkin.gameObject.SetActive(true);
        }
    }
}
