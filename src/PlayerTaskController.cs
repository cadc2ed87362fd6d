/*
 * Every frame on the owning client, casts a 7-unit ray from the screen centre against taskLayer,
 * finds the ITaskObject registered under the hit object's name, and, if the player's role matches,
 * shows the interact prompt and forwards the interact key to OnInteract.
 */
using UnityEngine;

public class PlayerTaskController : MonoBehaviour
{
    Player player;

    public LayerMask taskLayer;

    void Start()
    {
        player = GetComponent<Player>();
    }

    private void Update()
    {
        if (!player.isLocalPlayer)
        {
            return;
        }

        CheckForTasks();
    }

    void CheckForTasks()
    {
        // Escaped players and players not fully in the Puppet state cannot interact.
        if (player.HasEscaped)
        {
            return;
        }

        if (player.puppet.state != RootMotion.Dynamics.BehaviourPuppet.State.Puppet)
        {
            return;
        }
        Ray ray = player.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        RaycastHit rayHit;
        GameObject objectRef = null;

        if (Physics.Raycast(ray, out rayHit, 7f, taskLayer))
        {
            // Only colliders tagged TaskObject count, even on taskLayer.
            if(rayHit.collider.tag == "TaskObject")
            {
                objectRef = rayHit.collider.gameObject;
            }
        }

        if (objectRef != null)
        {
            ITaskObject itaskObjectRef = GameManager.GetTaskObject(objectRef.name);

            if (itaskObjectRef == null)
            {
                return;
            }

            // Generic Task means both can do
            if (itaskObjectRef.TaskType != TaskType.Generic && player.PlayerType != itaskObjectRef.TaskType)
            {
                return;
            }

            player.UIHandler.ShowText(TextManager.InteractText);
            // One-time objects fire once per key press; others fire every frame the key is held.
            if (itaskObjectRef.OneTimeUse)
            {
                if (Input.GetKeyDown(KeyBindings.InteractKey))
                {
                    itaskObjectRef.OnInteract(player.name);
                }
            }
            else
            {
                if (Input.GetKey(KeyBindings.InteractKey))
                {
                    itaskObjectRef.OnInteract(player.name);
                }
            }
        }
    }
}
