/*
 * Lets the local player pick up, drop, throw and shoot holdable items, and mirrors those actions
 * on every client. Each frame, Update casts a ray from the centre of the screen. Releasing the
 * interact key sends the action through HandleObject to a server command. That command relays it
 * to a client RPC, which sets the player's held item ID and calls the item's own handler. Losing
 * balance forces a drop.
 */
using UnityEngine;
using Mirror;
using RootMotion.Dynamics;

public class HoldableItemManager : NetworkBehaviour
{
    Player player;

    public Transform rightHand;
    public Transform leftHand;

    public LayerMask interactableLayer;

    public string CurrentHeldItemID { get; private set; }

    /// <summary>
    /// Counts as holding only when the right hand has a child and the ID is neither empty nor the
    /// literal "Null".
    /// </summary>
    public bool IsHoldingObject { 
        get
        {
            bool isHoldingObject = false;
            if (rightHand.childCount > 0 && CurrentHeldItemID != "" && CurrentHeldItemID != "Null")
                isHoldingObject = true;
            return isHoldingObject;
        } 
    }
    void Start()
    {
        player = GetComponent<Player>();
        // When the puppet loses balance, any held item is dropped.
        player.puppet.onLoseBalance.unityEvent.AddListener(() => OnLoseBalance());
    }

    public void OnLoseBalance()
    {
        DropHeldObject();
    }

    public void DropHeldObject()
    {
        if (rightHand.childCount > 0)
        {
            foreach (Transform child in rightHand)
            {
                IHoldable holdableItem = GameManager.GetHoldableItem( child.name);
                if (holdableItem != null)
                {
                    // Sets the player–item collider state to true now and back to false 1.5
                    // seconds later.
                    ColliderManager.SetColliderStateBetweenEntities(player.name, holdableItem.ItemID, true);
                    ColliderManager.instance.SetColliderStateBetweenEntitiesWithDelay(player.name, holdableItem.ItemID, false, 1.5f);
                    HandleObject(holdableItem.ItemID, "Drop", Vector3.zero);
                }
            }
        }
        // Cleared locally even when the hand had no matching child, so the state never stays
        // stale.
        CurrentHeldItemID = "";
    }
    public void HandleObject(string holdableItemID,string action,Vector3 dir)
    {
        IHoldable holdableItem = GameManager.GetHoldableItem(holdableItemID);
        // Only IDs that resolve to a registered item reach the network.
        if (holdableItem != null)
            CmdHandleObject(player.name, holdableItem.ItemID, action,dir);
    }

    /// <summary>
    /// Because requiresAuthority is false, any client may call this on this object; the server only
    /// relays it to all clients.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdHandleObject(string playerID,string holdableItemID, string action,Vector3 dir)
    {
        RpcHandleObject(playerID, holdableItemID,action, dir);
    }

    [ClientRpc]
    public void RpcHandleObject(string playerID,string holdableItemID, string action,Vector3 dir)
    {
        Player player = GameManager.GetPlayer(playerID);
        IHoldable holdableItem = GameManager.GetHoldableItem(holdableItemID);
        if (player != null && holdableItem != null)
        {
            // Action strings must match exactly; any other value does nothing.
            if (action == "PickUp")
            {
                player.HoldableItemManager.CurrentHeldItemID = holdableItemID;
                holdableItem.PickUpHoldableItem(playerID);
            }
            else if (action == "Drop")
            {
                player.HoldableItemManager.CurrentHeldItemID = "";
                holdableItem.DropHoldableItem(playerID);
            }
            else if (action == "Throw")
            {
                player.HoldableItemManager.CurrentHeldItemID = "";
                holdableItem.ThrowHoldableItem(playerID,dir);
            }
            else if (action == "Shoot")
            {
                // Shooting keeps the item held, so the held ID is left as it is.
                holdableItem.ShootHoldableItem(playerID, dir);
            }
        }
      
    }

    void Update()
    {
        // Only the owning client reads input and casts rays.
        if (!player.isLocalPlayer)
            return;

        CheckForItems();
    }
    void CheckForItems()
    {
        // Interaction is off while the puppet is in any state other than Puppet.
        if (player.puppet.state != BehaviourPuppet.State.Puppet)
            return;

        if (player.HasEscaped)
            return;

        RaycastHit rayHit;
        // Casts up to 7 units against the interactable layer and ignores triggers. When nothing is
        // hit, the collider is null.
        Physics.Raycast(player.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)), out rayHit, 7f, interactableLayer,QueryTriggerInteraction.Ignore);

        if (rayHit.collider != null)
        {
            // Items are looked up by their collider's GameObject name.
            IHoldable holdableItem = GameManager.GetHoldableItem(rayHit.collider.name);
            if (holdableItem != null)
            {
                if (Input.GetKeyUp(KeyBindings.InteractKey))
                {
                    // Pressing while holding drops the current item, whatever is being looked at.
                    if (IsHoldingObject)
                    {
                        HandleObject(CurrentHeldItemID, "Drop",Vector3.zero);
                    }
                    else
                    {
                        if (rayHit.collider.gameObject.tag == "Interactable" && (holdableItem.ObjectType == TaskType.Generic || holdableItem.ObjectType == player.PlayerType))
                        {
                            if (!CheckForBigObject(holdableItem))
                                return;
                            // Set locally before the RPC arrives, so the next frame already sees
                            // the item as held.
                            CurrentHeldItemID = holdableItem.ItemID;
                            HandleObject(holdableItem.ItemID, "PickUp",Vector3.zero);
                        }
                    }
                }
                else if (CurrentHeldItemID != holdableItem.ItemID)
                {
                    if (holdableItem.ObjectType == TaskType.Generic || holdableItem.ObjectType == player.PlayerType)
                    {
                        if (!CheckForBigObject(holdableItem))
                            return;
                        player.UIHandler.ShowText(TextManager.InteractText);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Items with BigThrowable are allowed only for a Granny player who is RoidRaging; all other
    /// items pass. For example, a non-Granny player looking at a BigThrowable gets false.
    /// </summary>
    bool CheckForBigObject(IHoldable h)
    {
        if (h.Tr.GetComponent<BigThrowable>() != null)
        {
            if (player.PlayerType == TaskType.Granny && player.GetComponent<SteroidHandler>().RoidRaging)
                return true;
            else
                return false;
        }
        return true;
    }

   
}
