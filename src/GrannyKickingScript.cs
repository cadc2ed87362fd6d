/*
 * Lets a granny kick the nearest visible toddler, launching its ragdoll with a velocity based on
 * kickForce or steelToeKickForce. On the owning client, Update looks for a toddler in range and,
 * when the kick key is released, sends CmdKickPlayer. The server picks the force, and
 * RpcKickPlayer makes every client freeze both players, turn them along the kick line and store
 * the kick direction. AddKickingForceToToddler then applies that direction to the toddler's
 * muscles, and timed resets end the animation and clear the stored IDs.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using RootMotion.Dynamics;

public class GrannyKickingScript : NetworkBehaviour
{
    private Player player;

    public float kickRange;

    private Player closestToddler;

    private bool isKicking = false;

    public float kickForce;
    public float steelToeKickForce;

    public float upwardsForce;

    public bool IsWearingSteelToes { get; set; }

    private string _granny;

    private string _toddler;

    public LayerMask visibleLayer;

    private Vector3 _ForceDir;

    private void Start()
    {
        player = GetComponent<Player>();
    }

    void Update()
    {
        if (player == null) { return; }

        if (!isLocalPlayer) { return; }

        // isKicking blocks another kick for two seconds and is cleared only by ResetKicking.
        if (isKicking) { return; }

        if(player.puppet.state != BehaviourPuppet.State.Puppet) { return; }

        CheckForToddlers();

        CheckToKick();
    }

    private void CheckForToddlers()
    {
        // 1000 means no toddler found. If none qualifies, the value stays above kickRange and
        // closestToddler is cleared below.
        float currentDelta = 1000;

        foreach (KeyValuePair<string, Player> pair in GameManager.playersList)
        {
            if (pair.Value != player && pair.Value.PlayerType == TaskType.Toddler)
            {
                // The height window is tighter than for grabbing: toddlers more than 1.2 units
                // above or below are skipped.
                if (Mathf.Abs(pair.Value.CharacterMeleeDemo.transform.position.y - player.CharacterMeleeDemo.transform.position.y) > 1.2f) { continue; }

                float d = Vector3.Distance(pair.Value.CharacterMeleeDemo.transform.position, player.CharacterMeleeDemo.transform.position);

                if (d < currentDelta)
                {
                    Vector3 dir = pair.Value.Hips.position - player.Hips.transform.position;
                    Ray ray = new Ray(player.Hips.transform.position, dir);
                    // The toddler counts only if a ray from the hips hits something on
                    // visibleLayer within kickRange. The hit is not checked to be that toddler.
                    if (Physics.Raycast(ray.origin, dir, kickRange, visibleLayer))
                    {
                        currentDelta = d;
                        closestToddler = pair.Value;
                    }         
                }
            }
        }

        if (currentDelta <= kickRange)
        {
            if (closestToddler != null)
            {
                player.UIHandler.ShowText(TextManager.KickingText);

            }

        }
        else
        {
            closestToddler = null;
        }
    }

    private void CheckToKick()
    {
        if (closestToddler == null) { return; }

        if (Input.GetKeyUp(KeyBindings.KickGrandsonKey))
        {
            // The granny's puppet is boosted locally at once and again in RpcKickPlayer;
            // boostFalloff 3 sets how quickly the boost fades.
            player.puppet.Boost(9999, 9999);

            player.puppet.boostFalloff = 3;

            isKicking = true;

            CancelInvoke("ResetKicking");
            Invoke("ResetKicking", 2f);

            CmdKickPlayer(closestToddler.name);
        }
    }

    private void ResetKicking()
    {
        isKicking = false;
    }

    // The kicking granny is this object and her boots are the server's own; a client other than her
    // owner is refused (the computer granny has no owner: the server kicks for her).
    [Command(requiresAuthority = false)]
    public void CmdKickPlayer(string toddlerID, NetworkConnectionToClient sender = null)
    {
        if (sender != null && sender.identity != GetComponent<NetworkIdentity>() && !player.IsAI) { return; }

        // The server chooses the force, so the value of IsWearingSteelToes on the server decides
        // it.
        float f = IsWearingSteelToes == true ? steelToeKickForce : kickForce;
        RpcKickPlayer(player.name, toddlerID, f);
    }

    [ClientRpc]
    void RpcKickPlayer(string grannyID, string toddlerID, float kForce)
    {
        Player granny = GameManager.GetPlayer(grannyID);
        Player toddler = GameManager.GetPlayer(toddlerID);

        if(granny == null || toddler == null) { return; }

        granny.FreezePlayer();
        toddler.FreezePlayer();

        Transform grannyTransform = granny.CharacterMeleeDemo.transform;
        Transform toddlerTransform = toddler.CharacterMeleeDemo.transform;

        Vector3 forceDir = toddlerTransform.position - grannyTransform.position;
        
        grannyTransform.forward = forceDir;
        toddlerTransform.forward = forceDir;

        grannyTransform.localEulerAngles = new Vector3(0, grannyTransform.localEulerAngles.y, 0);
        toddlerTransform.localEulerAngles = new Vector3(0, toddlerTransform.localEulerAngles.y, 0);

        // The force is the flattened facing times kForce plus a fixed upward part. With kForce 10,
        // upwardsForce 4 and facing (0,0,1), _ForceDir is (0,4,10).
        _ForceDir = (grannyTransform.forward.normalized * kForce) + new Vector3(0, upwardsForce, 0);

        // Both IDs are stored on every client's copy of this component for
        // AddKickingForceToToddler and the later resets.
        _toddler = toddlerID;
        _granny = grannyID;

        granny.animator.SetBool("KickToddler", true);

        toddler.SetCamToKickPosition();

        granny.puppet.Boost(9999, 9999);
        granny.puppet.boostFalloff = 3;
    }

    public void AddKickingForceToToddler()
    {
        // Uses the toddler and direction stored by RpcKickPlayer; it returns early when no toddler
        // is found for that ID.
        Player toddler = GameManager.GetPlayer(_toddler);

        if (toddler == null) { return; }

        player.puppet.Boost(9999, 9999);

        GenericAudioPlayer.instance.PlayAudioAtPosition(toddler.CharacterMeleeDemo.transform.position,
                    IsWearingSteelToes ? "KickWithBoots" : "KickWithShoes");
        GenericAudioPlayer.instance.PlayAudioAtPosition(toddler.CharacterMeleeDemo.transform.position, "ToddlerHurt");

        // The toddler is unpinned first so its muscles follow the new velocity instead of the
        // animation.
        toddler.puppet.SetState(BehaviourPuppet.State.Unpinned);

        foreach (Muscle m in toddler.PM.muscles)
        {
            // Every muscle gets twice _ForceDir, so the example above launches each at (0,8,20).
            m.rigidbody.velocity = _ForceDir * 2;
        }

        // Only the granny's owner or the AI ends the kick animation and movement freeze after 3
        // seconds. Every client clears the stored values at 3.3 seconds, after that reset.
        if (isLocalPlayer || player.IsAI)
        {
            CancelInvoke("ResetKick");
            Invoke("ResetKick", 3f);
        }

        CancelInvoke("ResetValues");
        Invoke("ResetValues", 3.3f);

    }

    private void ResetKick()
    {
        player.animator.SetBool("KickToddler", false);
        player.ResetMovement();
    }

    private void ResetValues()
    {
        _granny = "";
        _toddler = "";
        _ForceDir = Vector3.zero;
    }
}
