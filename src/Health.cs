/*
 * Tracks one player's health and death and spreads them across the network. The server applies
 * damage according to player type, and each change or death goes out through a
 * Command-then-ClientRpc pair. The server ends the game once every member of one side is dead.
 * Replay resets every client's copy, and a throwing-knife kill of a Granny unlocks a skin for the
 * local Toddler.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class Health : NetworkBehaviour
{
	public GameObject skinUnlockedText;

	private Player player;

	public UnityEvent onDamagedEvent;

	public UnityEvent onHealthChangedEvent;

	public UnityEvent onDied;

	[field: SerializeField]
	public float MaxHealth { get; set; }

	[field: SerializeField]
	public float CurrentHealth { get; set; }

	public bool IsDead { get; private set; }

	private void Start()
	{
		// Moves the unlock notice onto the end-game canvas at sibling index 3 and triples its
		// scale so that it draws within that UI.
		this.skinUnlockedText.transform.SetParent(GameEndManager.instance.canvas.transform);
		this.skinUnlockedText.transform.SetSiblingIndex(3);
		this.skinUnlockedText.transform.localScale = Vector3.one * 3f;
		this.player = base.GetComponent<Player>();
		this.CurrentHealth = this.MaxHealth;
	}

	public void OnReplayGame()
	{
		this.CmdOnReplay();
	}

	[Command(requiresAuthority = false)]
	private void CmdOnReplay()
	{
		this.RpcOnReplay();
	}

	/// <summary>
	/// Runs on every client, clearing death and restoring MaxHealth to 100 before refilling; IsDead
	/// and MaxHealth are reset even when player is missing.
	/// </summary>
	[ClientRpc]
	private void RpcOnReplay()
	{
		this.IsDead = false;
		this.MaxHealth = 100f;
		if (this.player == null)
		{
			return;
		}
		this.CurrentHealth = this.MaxHealth;
		this.player.UIHandler.CmdSyncHealth(this.player.name, this.CurrentHealth, this.MaxHealth);
	}

	/// <summary>
	/// Clamps the result to MaxHealth: 80 plus 30 with MaxHealth 100 ends at 100. The new value is
	/// broadcast and the UI synced only on the server.
	/// </summary>
	public void AddHealth(float hpAmount)
	{
		this.CurrentHealth += hpAmount;
		if (this.CurrentHealth > this.MaxHealth)
		{
			this.CurrentHealth = this.MaxHealth;
		}
		if (base.isServer)
		{
			this.CmdSetHealthByServer(base.name, this.CurrentHealth, "PillBottle");
			this.player.UIHandler.CmdSyncHealth(this.player.name, this.CurrentHealth, this.MaxHealth);
		}
	}

	[Command(requiresAuthority = false)]
	public void CmdSetHealthByServer(string playerID, float h, string audioType)
	{
		this.RpcSetHealthByServer(playerID, h, audioType);
	}

	[ClientRpc]
	public void RpcSetHealthByServer(string playerID, float h, string audioType)
	{
		Player player = GameManager.GetPlayer(playerID);
		if (player == null)
		{
			return;
		}
		// Clients never show negative health: a hit that takes 20 down to -15 is stored as 0.
		if (h < 0f)
		{
			h = 0f;
		}
		player.health.CurrentHealth = h;
		GenericAudioPlayer.instance.PlayAudioAtPosition(player.CharacterMeleeDemo.transform.position, audioType);
		this.onHealthChangedEvent.Invoke();
	}

	public void TakeDamage(string attackerID, float _damage, string collTag, string weaponName)
	{
		// Damage is applied only on the server and is ignored once IsDead is set.
		if (!this.player.isServer)
		{
			return;
		}
		if (this.IsDead)
		{
			return;
		}
		this.player.stunController.StunPlayer(this.player.name, _damage, collTag);
		if (this.player.PlayerType == TaskType.Granny)
		{
			// Head hits on a Granny count double, so 25 becomes 50; the stun above still uses the
			// undoubled value.
			if (collTag == "Head")
			{
				_damage *= 2f;
			}
			this.GrannyTakeDamage(attackerID, _damage, weaponName);
			return;
		}
		if (this.player.PlayerType == TaskType.Toddler)
		{
			this.ToddlerTakeDamage(attackerID, _damage);
		}
	}

	private void GrannyTakeDamage(string attackerID, float _damage, string weaponName)
	{
		this.CurrentHealth -= _damage;
		this.player.UIHandler.CmdSyncHealth(this.player.name, this.CurrentHealth, this.MaxHealth);
		this.CmdSetHealthByServer(this.player.name, this.CurrentHealth, "GrannyHurt");
		this.onDamagedEvent.Invoke();
		if (this.CurrentHealth <= 0f)
		{
			this.KillGranny(attackerID, this.player.name, _damage, weaponName);
		}
	}

	private void KillGranny(string attackerID, string victimID, float damage, string weaponName)
	{
		// Because IsDead is set before the command, TakeDamage ignores further hits while the
		// death is being sent out.
		this.IsDead = true;
		this.CmdKillGranny(attackerID, victimID, weaponName);
	}

	[Command(requiresAuthority = false)]
	private void CmdKillGranny(string attackerID, string victimID, string weaponName)
	{
		this.RpcKillGranny(attackerID, victimID, weaponName);
	}

	[ClientRpc]
	private void RpcKillGranny(string attackerID, string victimID, string weaponName)
	{
		Player player = GameManager.GetPlayer(victimID);
		if (player != null)
		{
			player.health.IsDead = true;
			player.PM.state = global::RootMotion.Dynamics.PuppetMaster.State.Dead;
			player.cameraController.lockCursor = false;
			this.onDied.Invoke();
		}

		// Skin unlocking
		if (weaponName == "ThrowingKnife")
		{
			// This runs on every client, so only a client whose local player is a Toddler without
			// the skin saves NinjaSkin and shows the notice; CancelInvoke restarts its 4 s hide
			// timer.
			Player localPlayer = GameManager.GetLocalPlayer();
			if (localPlayer != null && localPlayer.PlayerType == TaskType.Toddler && PlayerPrefs.GetInt("NinjaSkin") <= 0)
			{
				PlayerPrefs.SetInt("NinjaSkin", 1);
				localPlayer.health.skinUnlockedText.gameObject.SetActive(true);
				localPlayer.health.CancelInvoke("ResetSkinUnlocked");
				localPlayer.health.Invoke("ResetSkinUnlocked", 4f);
			}
		}

		// The win check runs only on the server; the victim was already marked dead above, so the
		// death of the last living Granny ends the game with Toddler as the winner.
		if (!base.isServer)
		{
			return;
		}
		bool allGranniesDead = true;
		foreach (KeyValuePair<string, Player> keyValuePair in GameManager.playersList)
		{
			if (keyValuePair.Value.PlayerType == TaskType.Granny && !keyValuePair.Value.health.IsDead)
			{
				allGranniesDead = false;
				break;
			}
		}
		if (allGranniesDead)
		{
			GameEndManager.instance.CmdOnGameEnded(TaskType.Toddler);
		}
	}

	private void ResetSkinUnlocked()
	{
		this.skinUnlockedText.gameObject.SetActive(false);
	}

	/// <summary>
	/// Toddler damage changes only this instance's value and plays a sound; it is not sent to
	/// clients or to the health UI.
	/// </summary>
	private void ToddlerTakeDamage(string attackerID, float damage)
	{
		this.CurrentHealth -= damage;
		GenericAudioPlayer.instance.PlayAudioAtPosition(this.player.CharacterMeleeDemo.transform.position, "ToddlerHurt");
		if (this.CurrentHealth <= 0f)
		{
			this.KillToddler(attackerID, this.player.name, damage);
			return;
		}
	}

	private void KillToddler(string attackerID, string victimID, float damage)
	{
		this.IsDead = true;
		this.CmdKillToddler(attackerID, victimID);
	}

	[Command(requiresAuthority = false)]
	private void CmdKillToddler(string attackerID, string victimID)
	{
		this.RpcKillToddler(attackerID, victimID);
	}

	[ClientRpc]
	private void RpcKillToddler(string attackerID, string victimID)
	{
		Player player = GameManager.GetPlayer(victimID);
		if (player != null)
		{
			player.health.IsDead = true;
			player.PM.state = global::RootMotion.Dynamics.PuppetMaster.State.Dead;
		}
		// The same server-only check runs for Toddlers: when none is left alive, the game ends
		// with Granny as the winner.
		if (!base.isServer)
		{
			return;
		}
		bool allToddlersDead = true;
		foreach (KeyValuePair<string, Player> keyValuePair in GameManager.playersList)
		{
			if (keyValuePair.Value.PlayerType == TaskType.Toddler && !keyValuePair.Value.health.IsDead)
			{
				allToddlersDead = false;
				break;
			}
		}
		if (allToddlersDead)
		{
			GameEndManager.instance.CmdOnGameEnded(TaskType.Granny);
		}
	}
}
