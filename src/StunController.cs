/*
 * Stuns players by setting their PuppetMaster state to Dead for a time scaled by damage, then back
 * to Alive. StunPlayer passes on only hits tagged Head or Explosive to the server method, which
 * clamps the damage and broadcasts a duration; each client then ragdolls the hit player and
 * schedules SetPuppet. Regaining balance restores the fall and get-up durations captured in Start.
 * A replay sets every known player Alive on all clients.
 */
using System.Collections.Generic;
using UnityEngine;
using RootMotion.Dynamics;
using Mirror;

public class StunController : NetworkBehaviour
{
    private Player player;
    public float maxDamage;
    public float maxStunDuration;
    private float defaultFallDuration, defaultPuppetDuration;

    private void Start()
    {
        player = GetComponent<Player>();
        defaultFallDuration = player.fall.minTime;
        defaultPuppetDuration = player.puppet.minGetUpDuration;
        player.puppet.onRegainBalance.unityEvent.AddListener(ResetDuration);
    }

    public void OnReplay()
    {
        CmdOnReplay();
    }

    [Command(requiresAuthority = false)]
    private void CmdOnReplay()
    {
        RpcOnReplay();
    }

    [ClientRpc]
    private void RpcOnReplay()
    {
        foreach (KeyValuePair<string, Player> pair in GameManager.playersList)
        {
            // Every client revives every player in the list, not just this one.
            pair.Value.PM.state = PuppetMaster.State.Alive;
        }
    }

    private void ResetDuration()
    {
        player.fall.minTime = defaultFallDuration;
        player.puppet.minGetUpDuration = defaultPuppetDuration;
        // A dead player's ragdoll is kept Dead instead of standing up.
        if (player != null && player.health.IsDead)
        {
            player.PM.state = PuppetMaster.State.Dead;
            return;
        }
    }

    public void StunPlayer(string playerID, float _damage, string collTag)
    {
        if (GameManager.GetPlayer(playerID) == null)return;
        if (collTag == "Head" || collTag == "Explosive")
        {
            CmdStunPlayer(playerID, _damage);
        }
    }
    
    // Server only: its callers (Health.TakeDamage, BigThrowable) run on the server with its own
    // damage, so no client names the player or the damage.
    [Server]
    private void CmdStunPlayer(string playerID, float _damage)
    {
        if(_damage > maxDamage)_damage = maxDamage;
        // Duration scales linearly: with maxDamage 50 and maxStunDuration 4, damage 25 gives 2 s
        // and damage 80 is clamped to 50, giving 4 s.
        float duration = maxStunDuration * (_damage / maxDamage);
        
        RpcStunPlayer(playerID,duration);
    }

    [ClientRpc]
    private void RpcStunPlayer(string playerID, float _duration)
    {
        Player hitPlayer = GameManager.GetPlayer(playerID);
        if (hitPlayer != null)
        {
            // LimbCD is set to the stun length before the ragdoll goes limp.
            hitPlayer.ragDollEnforcer.LimbCD = _duration;
            hitPlayer.PM.state = PuppetMaster.State.Dead;
            // Recovery is scheduled on the hit player's own StunController, so its player and
            // maxStunDuration apply.
            hitPlayer.stunController.ResetPuppet(_duration);
        }
    }

    private void ResetPuppet(float _duration)
    {
        if (_duration > maxStunDuration)
            _duration = maxStunDuration;
        
        // A new stun restarts the timer, so a second hit replaces the remaining time rather than
        // adding to it.
        CancelInvoke(nameof(SetPuppet));
        Invoke(nameof(SetPuppet), _duration);
    }

    private void SetPuppet()
    {
        // A player who died while stunned stays Dead.
        if (player != null && player.health.IsDead)
        {
            player.PM.state = PuppetMaster.State.Dead;
            return;
        }

        player.PM.state = PuppetMaster.State.Alive;
    }
}
