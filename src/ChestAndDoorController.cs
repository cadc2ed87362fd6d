/*
 * Counts a player's keys and, for the local player, handles looking at keys and doors. Each frame
 * it casts a 7-unit ray from the screen centre against interactableLayer. A Toddler can pick up
 * things tagged Key, and any player can use objects whose root is tagged Door. Using one goes
 * through a command to the server, which sends an RPC so every client calls UseOpenable on it.
 * After an action, cd holds off further checks for a short time.
 */
using Mirror;
using UnityEngine;

public class ChestAndDoorController : NetworkBehaviour
{
    Player player;
    public int KeyAmount { get; private set; }
    public LayerMask interactableLayer;

    void Start()
    {
        player = GetComponent<Player>();
    }

    public void PickUpKey()
    {
        KeyAmount++;
        player.UIHandler.UpdatePlayersKeys(KeyAmount);
    }

    public void SetKeyValue(int k)
    {
        KeyAmount = k;
        player.UIHandler.UpdatePlayersKeys(KeyAmount);
    }

    float cd;
    void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }

        // While the cooldown runs, the whole frame is skipped, including the raycast and the
        // interact prompt.
        if (cd > 0)
        {
            cd -= Time.deltaTime;
            return;
        }

        // Interaction works only while the puppet is in its Puppet state and the player hasn't
        // escaped.
        if (player.puppet.state != RootMotion.Dynamics.BehaviourPuppet.State.Puppet)
        {
            return;
        }

        if (player.HasEscaped)
            return;

        if (Physics.Raycast(player.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)), out RaycastHit hit, 7, interactableLayer, QueryTriggerInteraction.Ignore))
        {
            if (player.PlayerType == TaskType.Toddler)
            {
                CheckForKeys(hit.collider.gameObject);

            }
            CheckForDoors(hit.collider.gameObject);

        }

    }
    void CheckForKeys(GameObject hit)
    {
        if (hit.tag == "Key")
        {
            // Check if it's a key.
            if (Input.GetKeyUp(KeyBindings.InteractKey))
            {
                ITaskObject i = GameManager.GetTaskObject(hit.name);
                if (i != null)
                {
                    i.OnInteract(player.name);
                    cd = 0.1f;
                }
            }
            else
            {
                player.UIHandler.ShowText(TextManager.InteractText);
            }
        }
    }

    void CheckForDoors(GameObject hit)
    {
        if (hit.transform.root.tag == "Door")
        {
            // Check if it's an openable.
            if (Input.GetKeyUp(KeyBindings.InteractKey))
            {
                IOpenable o = GameManager.GetOpenableItem(hit.transform.root.name);
                if (o != null)
                {
                    Chest chest = o.Tr.GetComponent<Chest>();

                    if (chest != null)
                    {
                        // Granny ignores locks. Others open freely once lockAmount is 0 or less.
                        if (chest.lockAmount <= 0 || player.PlayerType == TaskType.Granny)
                        {
                            CmdUseOpenable(o.ItemID);
                            cd = 1.5f;
                        }
                        else if (chest.lockAmount > 0 && KeyAmount > 0)
                        {
                            // One key is spent per use, matching Chest.Open removing one lock per
                            // call, so a chest with lockAmount 2 takes two keys over two uses.
                            KeyAmount--;
                            player.UIHandler.UpdatePlayersKeys(KeyAmount);
                            CmdUseOpenable(o.ItemID);
                            float time = 0.5f;
                            if (chest != null && chest.isVent)
                            {
                                time = 1.5f;
                            }

                            cd = time;
                        }
                        else if (chest.lockAmount > 0 && KeyAmount <= 0)
                        {
                            // The locked sound plays only on this client, since no command is
                            // sent.
                            chest.PlayLockedSound();
                        }
                    }

                }
            }
            else
            {
                player.UIHandler.ShowText(TextManager.InteractText);

            }
        }

    }

    /// <summary>
    /// requiresAuthority = false lets the call reach the server from any client, and the RPC then
    /// runs UseOpenable on all clients.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdUseOpenable(string openableID)
    {
        RpcUseOpenable(openableID);
    }

    [ClientRpc]
    void RpcUseOpenable(string openableID)
    {
        IOpenable i = GameManager.GetOpenableItem(openableID);
        if (i != null)
        {
            i.UseOpenable();
        }
    }
}
