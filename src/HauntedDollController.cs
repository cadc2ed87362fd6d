/*
 * Lets the local player spend a key on a haunted doll under the screen-centre crosshair, then
 * relays the roll through the server to every client so that all copies of that doll play the same
 * roll.
 */
using Mirror;
using RootMotion.Dynamics;
using UnityEngine;

public class HauntedDollController : NetworkBehaviour
{
	public float interactDist;

	public LayerMask dollLayer;

	private Player player;

	private float cd;

	private void Start()
	{
		this.player = base.GetComponent<Player>();
	}

	private void Update()
	{
		this.CheckForDolls();
	}

	private void CheckForDolls()
	{
		if (this.player == null || !this.player.isLocalPlayer)
		{
			return;
		}
		// Only the owning client acts, and only while its puppet is in the normal Puppet state.
		if (this.player.puppet.state != BehaviourPuppet.State.Puppet)
		{
			return;
		}
		// The cooldown counts down only while those checks pass.
		this.cd -= Time.deltaTime;
		RaycastHit raycastHit;
		if (Physics.Raycast(this.player.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)), out raycastHit, this.interactDist, this.dollLayer, QueryTriggerInteraction.Ignore) && raycastHit.collider.tag == "HauntedDoll" && this.cd <= 0f)
		{
			HauntedDoll doll = GameManager.GetDoll(raycastHit.collider.name);
			if (doll == null)
			{
				return;
			}
			this.player.UIHandler.ShowText(TextManager.InteractText + " (requires 1 key)");
			// The key is deducted locally before the command is sent, and the 5 s cooldown blocks
			// a second spend on the frames that follow.
			if (Input.GetKeyUp(KeyBindings.InteractKey) && this.player.chestAndDoorController.KeyAmount > 0)
			{
				this.cd = 5f;
				this.player.chestAndDoorController.SetKeyValue(this.player.chestAndDoorController.KeyAmount - 1);
				this.CmdDisplayRoll(this.player.name, doll.name);
			}
		}
	}

	/// <summary>
	/// Because requiresAuthority is false, any client may call this; the server only forwards the
	/// call to all clients.
	/// </summary>
	[Command(requiresAuthority = false)]
	private void CmdDisplayRoll(string playerID, string dollID)
	{
		this.RpcDisplayRoll(playerID, dollID);
	}

	[ClientRpc]
	private void RpcDisplayRoll(string playerID, string dollID)
	{
		HauntedDoll doll = GameManager.GetDoll(dollID);
		if (doll == null)
		{
			return;
		}
		doll.RollForRandomItem();
	}
}
