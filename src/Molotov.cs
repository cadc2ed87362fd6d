/*
 * A throwable bottle that shatters on a hard impact and sets nearby players on fire. The server
 * handles collisions: a hit with a throw vector of magnitude 50 or more demolishes the RayFire
 * rigid and calls Explode. Explode gathers the distinct player roots within radius and sends them
 * through RpcExplode. Each client then requests the OnFire effect for those players and shows the
 * fire particles at the blast point, while the server runs DealDamgeOverTime, which damages each
 * listed player for tickAmount ticks spaced tickDelay seconds apart.
 */
using System.Collections.Generic;
using UnityEngine;
using RayFire;
using Mirror;

public class Molotov : ThrowableObject
{
    public int tickAmount;
    public float tickDelay;
    int currentTick;
    
    public float radius;
    public LayerMask explosionLayerMask;

    /// <summary>
    /// Set by each throw and credited as the source of every damage tick.
    /// </summary>
    string playerThatThrewUs;

    /// <summary>
    /// Set by each throw and cleared by Explode, so each throw explodes at most once.
    /// </summary>
    bool canExplode;

    public GameObject particleGO;

    /// <summary>
    /// Assigned from the hit list in RpcExplode; on the server, the damage ticks read it.
    /// </summary>
    List<string> playersToHurt = new List<string>();
    public override void ThrowHoldableItem(string playerID, Vector3 dir) {
        base.ThrowHoldableItem(playerID, dir);

        playerThatThrewUs = playerID;

        canExplode = true;



    }

    public override void OnCollisionEnter(Collision coll) {
        if (!isServer)
            return;

        // A zero vector (never thrown) or a weak throw does nothing; for example, magnitude 40
        // bounces off, while 60 shatters the bottle.
        if(lastThrowDir != Vector3.zero && lastThrowDir.magnitude >= 50) {

            GenericAudioPlayer.instance.PlayAudioAtPosition(Tr.position, "SmallGlassObject");
            RayfireRigid rigid = GetComponent<RayfireRigid>();

            if(rigid != null) {
                rigid.Demolish();
                // The broken bottle can no longer be picked up, even when it has already exploded
                // once.
                CanBePickedUp = false;
                if(canExplode) {
                    Explode();
                }
                    
            }

        }
    }

    void Explode(){
        canExplode = false;
        Collider[] cols = Physics.OverlapSphere(transform.position, radius, explosionLayerMask, QueryTriggerInteraction.Ignore);
        Vector3 hitPos = Vector3.zero;

        List<string> playersHit = new List<string>();
        
        for (int i = 0; i < cols.Length; i++)
        {
            // Colliders are reduced to their root objects tagged Player, each listed once by name,
            // and that name is the ID later passed to GameManager.GetPlayer. A player with three
            // colliders in range appears only once.
            if(cols[i].transform.root.tag == "Player" && !playersHit.Contains(cols[i].transform.root.name)) {
                    playersHit.Add(cols[i].transform.root.name);
            }
        }

        // The server's own object name serves as the holdable ID that clients look up.
        RpcExplode(playersHit, Tr.position, Tr.name, playerThatThrewUs);
    }

    [Command(requiresAuthority = false)]
    void CmdExplode(List<string> playersHit, Vector3 explosionPos, string holdableID, string _playerThatThrewUs) {
        // The server works out the hit players, position and thrower from its own state.
        if (!canExplode)
            return;

        Explode();
    }


    [ClientRpc]
    void RpcExplode(List<string> playersHit, Vector3 explosionPos, string holdableID, string _playerThatThrewUs) {
        Vector3 hitPos = Vector3.zero;

        foreach (string playerID in playersHit)
        {
            Player plyr = GameManager.GetPlayer(playerID);

            if(plyr != null) {
                // This runs on every client that receives the RPC, so each client asks for the
                // effect on every hit player.
                plyr.CmdSetPlayerEffect(plyr.name, "OnFire");
            }

        }

        playersToHurt = playersHit;

        IHoldable matchThrown = GameManager.GetHoldableItem(holdableID);

        if(matchThrown != null) {
            Molotov molotov = matchThrown.Tr.GetComponent<Molotov>();

            RayfireRigid rigid = molotov.GetComponent<RayfireRigid>();


            if(molotov != null) {

                // The server already played the sound and demolished the bottle in
                // OnCollisionEnter, so only clients that aren't the server do it here.
                if(!isServer) {
                    GenericAudioPlayer.instance.PlayAudioAtPosition(Tr.position, "SmallGlassObject");
                    rigid.Demolish();
                }            

                molotov.SetParticlePos(explosionPos); //Sets it at explosion point instead of center
            }
        }

        // Only the server applies damage, and the first tick runs immediately.
        if (isServer) {
             DealDamgeOverTime();
        }



    }

    void SetParticlePos(Vector3 pos) {
        particleGO.transform.position = pos;

        particleGO.gameObject.SetActive(true);
    }

    void DealDamgeOverTime() {
        // currentTick is not reset anywhere here, so a bottle deals at most tickAmount ticks; with
        // tickAmount 5 and tickDelay 1, damage lands at 0, 1, 2, 3 and 4 seconds.
        if (currentTick >= tickAmount)
            return;

    foreach (string playerID in playersToHurt) {
       
       Player plyr = GameManager.GetPlayer(playerID);

       if(plyr != null) {
           // Only players whose type is PLAYER take MaxDamage each tick.
           if(plyr.PlayerType == TaskType.PLAYER) {
               plyr.health.TakeDamage(playerThatThrewUs, MaxDamage, "", "Molotov");
            } 

        }
    }
       



        currentTick++;

        // Cancelling first keeps at most one pending tick scheduled.
        CancelInvoke("DealDamgeOverTime");
        Invoke("DealDamgeOverTime", tickDelay);
    }

}
