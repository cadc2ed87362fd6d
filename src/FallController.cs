using RootMotion.Dynamics;
using UnityEngine;
using Mirror;

/// <summary>
/// Unpins the local puppet after it has been held above the ground by more than heightThreshold for
/// fallTimeThreshold seconds.
/// </summary>
public class FallController : NetworkBehaviour
{
    public float heightThreshold;
    public LayerMask groundLayer;
    public float fallTimeThreshold;
    private float fallTime = 0f;

    // references
    private Player player;
    private Transform characterTR;
    
    private void Start()
    {
        // assigning reference
        player = GetComponent<Player>();
        characterTR = player.CharacterMeleeDemo.transform;

        // make the falling component listen to if the player has fallen or not!
        player.puppet.onLoseBalance.unityEvent.AddListener(OnFall);
        // Both losing and regaining balance restart the airborne timer, so a recovered player must
        // stay over a gap for the full threshold again.
        player.puppet.onRegainBalance.unityEvent.AddListener(OnFall);

        // listen to when the game is reset
        GameEndManager.instance.onGameReplay.AddListener(OnReplayGame);
    }

    private void OnDestroy()
    {
        if (GameEndManager.instance != null)
        {
            GameEndManager.instance.onGameReplay.RemoveListener(OnReplayGame);
        }
    }

    bool canFall = true;
    /// <summary>
    /// Blocks fall checks for one second after a replay so repositioned players are not knocked
    /// over.
    /// </summary>
    void OnReplayGame()
    {
        canFall = false;
        CancelInvoke(nameof(ResetCanFall));
        Invoke(nameof(ResetCanFall), 1f);
    }

    void ResetCanFall()
    {
        canFall = true;
    }

    void OnFall()
    {
        fallTime = 0f;
    }

    private void FixedUpdate()
    {
        // dont do this stuff if the game has ended and it has been reset!
        if (!canFall) return;

        // only the local player (or single player) runs this code
        if (!isLocalPlayer && !SinglePlayerManager.instance.IsSinglePlayer) return;

        if (player != null)
        {
            // check the state of the puppet to see if the player is not falling
            if (player.puppet.state == BehaviourPuppet.State.Puppet)
            {
                // add offset so it doesnt hit beneath the player, although the layermask should handle that
                Vector3 offset = new Vector3(characterTR.position.x, characterTR.position.y + 1f, characterTR.position.z);
                // get ray hit
                RaycastHit hit;
                bool hasHit = Physics.Raycast(new Ray(offset, -characterTR.up * 100), out hit, 100f, groundLayer);

                // only run if the raytrace has hit the ground
                if (hasHit)
                {
                    // get the height offset between the raytrace hit and the player
                    float heightOffset = Mathf.Abs((offset.y - hit.point.y));

                    // check if the gap between the player and the ground is larger than the set threshold
                    // if it is then you may be falling!
                    if (heightOffset > heightThreshold)
                    {
                        // fallTime grows while over a gap; landing, the balance events or reaching
                        // the threshold clear it.
                        fallTime += Time.deltaTime;

                        if (fallTime >= fallTimeThreshold)
                        {
                            fallTime = 0;
                            // fall over!
                            player.puppet.SetState(BehaviourPuppet.State.Unpinned);
                        }
                    }
                    else
                    {
                        fallTime = 0f;
                    }
                }
            }
        }

    }
}
