/*
 * Each frame on the local player, casts a ray from the screen centre up to 7 units against
 * buffLayerMask, shows an interact prompt for a compatible BuffItem and asks it to be picked up
 * when the interact key is pressed. UseBuff applies the effect on every client when BuffObject's
 * RPC arrives.
 */
using UnityEngine;

public class BuffController : MonoBehaviour
{
    private Player player;

    public LayerMask buffLayerMask;

    public GameObject shoes, leftBoot, rightBoot;


    void Start()
    {
        player = GetComponent<Player>();
    }

    void Update()
    {
        CheckForBuffObjects();
    }

    void CheckForBuffObjects()
    {
        if(player == null) { return; }
        // Only the local player's copy casts rays and reads input.
        if (!player.isLocalPlayer) return;
        if (player.HasEscaped) return;


        if (Physics.Raycast(player.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)), out RaycastHit raycastHit, 7, buffLayerMask))
        {
            if (raycastHit.transform.tag == "BuffItem")
            {
                IBuffObject buff = GameManager.GetBuffObject(raycastHit.transform.name);
                if (buff != null)
                {
                    // The GameObject name doubles as the player ID for these lookups.
                    if (buff.IsCompatibleBuff(name))
                    {
                        player.UIHandler.ShowText(TextManager.InteractText);
                    }

                    // The key works even on incompatible buffs; TryToPickUpBuffItem rejects those.
                    if (Input.GetKeyDown(KeyBindings.InteractKey))
                    {
                        buff.TryToPickUpBuffItem(name);
                    }
                }
            }
        }

    }

    public void UseBuff(string buffType)
    {
        // Matching is by exact string, so any other buff type does nothing.
        if(buffType == "SteelToeBoots")
        {
            shoes.GetComponent<SkinnedMeshRenderer>().enabled = false;
            leftBoot.GetComponent<SkinnedMeshRenderer>().enabled = true;
            leftBoot.SetActive(true);
            rightBoot.GetComponent<SkinnedMeshRenderer>().enabled = true;
            rightBoot.SetActive(true);
            // Throws if no GrannyKickingScript is on the same object.
            GetComponent<GrannyKickingScript>().IsWearingSteelToes = true;
        }

        if (buffType == "Health")
        {
            player.health.AddHealth(100);
        }
    }
}
