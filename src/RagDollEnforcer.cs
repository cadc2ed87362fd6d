/*
 * Keeps a networked ragdoll player inside the level and frees stuck limbs by checking its puppet
 * on every physics step and resetting it when needed. FixedUpdate runs the unpinned-time and
 * height checks on every step, and runs the out-of-bounds, stuck-limb and collision-mode checks
 * only when the LimbCD countdown runs out. Hard resets go from any client through CmdHardReset to
 * RpcHardReset, so every client moves the named player to the nearest reset point. Stuck limbs go
 * through CmdResetShit and RpcShitToReset to SoftReset. Every reset turns muscle colliders off and
 * schedules InvokeEnableColliders, which restores pin power, colliders and kinematic flags and
 * clears isReseting.
 */
using Mirror;
using RootMotion.Dynamics;
using System.Collections.Generic;
using UnityEngine;

public class RagDollEnforcer : NetworkBehaviour
{
    /// <summary>
    /// Seconds left before the next round of limb checks in FixedUpdate. Events raise it to delay
    /// those checks (2 at start, 1 after regaining balance, 50 on knockdown, 100 after a long
    /// unpinned spell), and routine rounds run 0.05 apart.
    /// </summary>
    public float LimbCD { get; set; }
    public Transform CharacterResetPoints { get; private set; }
    /// <summary>
    /// Muscles found too far from their animated targets. The Contains check keeps each muscle in
    /// the list only once, and SoftReset or ResetPuppetMaster empties the list.
    /// </summary>
    private List<Muscle> musclesToReset = new List<Muscle>();
    private void Start()
    {
        // The children of this scene object are the candidate points that HardReset picks from.
        // Their meshes are hidden so they act only as positions.
        CharacterResetPoints = GameObject.Find("CharacterResetPoints").transform;

        foreach (Transform trr in CharacterResetPoints)
        {
            trr.GetComponent<MeshRenderer>().enabled = false;
        }
        player = GetComponent<Player>();
        PM = player.PM;
        rb = player.CharacterMeleeDemo.GetComponent<Rigidbody>();
        // These defaults are read once so that InvokeEnableColliders can restore pin power after a
        // reset lowers it to 5 or 8, and OnUnfrozen can restore the falloff that OnReplayLevel
        // sets to zero.
        defaultPinPower = PM.pinPow;
        defaultPinPowerFallOff = PM.pinDistanceFalloff;
        GameEndManager.instance.onGameReplay.AddListener(OnReplayLevel);
        GameStartManager.instance.onPlayersUnFrozen.AddListener(OnUnfrozen);
        GameStartManager.instance.onPlayersUnFrozen.AddListener(ResetPM);
        LimbCD = 2f;
        player.puppet.onLoseBalance.unityEvent.AddListener(OnKnockedDown);
        player.puppet.onRegainBalance.unityEvent.AddListener(OnRegainBalance);
        // A change in health is handled like a knockdown: limb checks are pushed back by 50 s.
        player.health.onHealthChangedEvent.AddListener(OnKnockedDown);
    }

    /// <summary>
    /// The managers may already be destroyed during teardown, which is why each one is null-checked
    /// before unsubscribing.
    /// </summary>
    private void OnDestroy()
    {
        if (GameEndManager.instance != null)
        {
            GameEndManager.instance.onGameReplay.RemoveListener(OnReplayLevel);
        }
        if (GameStartManager.instance != null)
        {
            GameStartManager.instance.onPlayersUnFrozen.RemoveListener(OnUnfrozen);
            GameStartManager.instance.onPlayersUnFrozen.RemoveListener(ResetPM);
        }
    }

    /// <summary>
    /// Acts on the local player, not on this component's player, so every enforcer instance repeats
    /// it. CancelInvoke leaves only one pending re-enable, 0.1 s after the last call.
    /// </summary>
    void ResetPM()
    {
        Player localPlayer = GameManager.GetLocalPlayer();
        if (localPlayer.PlayerType == TaskType.Toddler)
        {
            localPlayer.PM.enabled = false;

            CancelInvoke("ResetPoop");
            Invoke("ResetPoop", 0.1f);
        }
    }
    private void ResetPoop() 
    {
        Player localPlayer = GameManager.GetLocalPlayer();
        if (localPlayer.PlayerType == TaskType.Toddler)
        {
            localPlayer.PM.enabled = true;
        }
    }
    void OnRegainBalance()
    {
        LimbCD = 1f;
        unpinnedDuration = 0f;
    }

    /// <summary>
    /// Runs InvokeEnableColliders at once and drops any scheduled run, so colliders and pin power
    /// come back immediately while limb checks wait 50 s.
    /// </summary>
    void OnKnockedDown()
    {
        CancelInvoke("InvokeEnableColliders");
        InvokeEnableColliders();
        LimbCD = 50f;
        unpinnedDuration = 0f;
    }
    /// <summary>
    /// Only the owning client freezes its character. It zeroes the falloff, makes the controller
    /// kinematic and stops the muscles before sending the character to StartPos.
    /// </summary>
    public void OnReplayLevel()
    {
        if (!base.isLocalPlayer) return;
        player.PM.pinDistanceFalloff = 0f;
        player.CharacterMeleeDemo.GetComponent<Rigidbody>().isKinematic = true;

        foreach (Muscle muscle in player.PM.muscles)
        {
            muscle.rigidbody.velocity = Vector3.zero;
        }
        ResetPuppetMaster();
    }
    /// <summary>
    /// Revives the local player at StartPos and undoes the kinematic and falloff changes made by
    /// OnReplayLevel. AnotherReset repeats the puppet reset 0.5 s later.
    /// </summary>
    public void OnUnfrozen()
    {
        if (!base.isLocalPlayer) return;
        player.PM.Resurrect();
        player.puppet.Resurrect();
        player.puppet.Reset(player.StartPos, Quaternion.identity);
        player.PM.pinDistanceFalloff = defaultPinPowerFallOff;
        player.PM.mode = PuppetMaster.Mode.Active;
        player.CharacterMeleeDemo.GetComponent<Rigidbody>().isKinematic = false;

        foreach (Muscle muscle in player.PM.muscles)
        {
            muscle.rigidbody.velocity = Vector3.zero;
            muscle.rigidbody.isKinematic = false;
        }
        CancelInvoke("AnotherReset");
        Invoke("AnotherReset", 0.5f);
    }

    void AnotherReset()
    {
        player.puppet.Reset(player.StartPos, Quaternion.identity);
    }

    private void FixedUpdate()
    {
        CheckUpinnedDuration();
        CheckIfTooFar();
        // Time.deltaTime returns the fixed step inside FixedUpdate. For example, after a knockdown
        // sets LimbCD to 50, the three checks below are skipped for about 50 s. After that, each
        // round resets the value to 0.05, giving about twenty rounds per second.
        if (LimbCD > 0) { LimbCD -= Time.deltaTime; return; }
        LimbCD = 0.05f;

        CheckCollisionDetection();
        CheckIfPlayerIsOutOfBounds();
        CheckIfLimbIsStuck();
    }

    public float maxPlayerDist;
    float farCheckCD;
    /// <summary>
    /// Runs at most every 0.1 s and asks for a networked hard reset near the hips once they reach
    /// maxYHeight or drop to maxYDepth. Both bounds count as reached when equal.
    /// </summary>
    private void CheckIfTooFar()
    {
        farCheckCD -= Time.deltaTime;
        if (farCheckCD > 0) return;
        if (player != null)
        {
            farCheckCD = 0.1f;
            if (player.Hips.position.y >= maxYHeight || player.Hips.position.y <= maxYDepth)
            {
                CmdHardReset(player.name, player.Hips.position);
            }
        }   
    }

    /// <summary>
    /// Counts time while the puppet is unpinned, and for a Bully also while its base animator layer
    /// is not in Grounded Directional. After 12 s without a break it hard-resets at the controller
    /// position and delays limb checks by 100 s. Grounded, pinned steps set the counter back to
    /// zero. While the player is dead the counter is frozen, not cleared.
    /// </summary>
    private void CheckUpinnedDuration()
    {

        bool inAir = false;
        if (player.PlayerType == TaskType.Bully)
        {
            if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))
            {
                inAir = true;
            }
        }   
        if (player.puppet.state == BehaviourPuppet.State.Unpinned || inAir)
        {
            if (player.health.IsDead) return;
            unpinnedDuration += Time.deltaTime;
            if (unpinnedDuration >= 12f)
            {
                LimbCD = 100f;
                CmdHardReset(player.name, player.CharacterMeleeDemo.transform.position);
                unpinnedDuration = 0f;
            }
        }     
        else
        {
            unpinnedDuration = 0f;
        }
    }

    /// <summary>
    /// With requiresAuthority false, any client may call this on the object, not only its owner.
    /// The server just relays the call to all clients.
    /// </summary>
    [Command(requiresAuthority =false)]
    public void CmdHardReset(string playerID, Vector3 pos)
    {
        RpcHardReset(playerID, pos);
    }

    [ClientRpc]
    private void RpcHardReset(string playerID, Vector3 pos)
    {
        // The player is found by name so that the reset runs on that player's own enforcer and its
        // fields.
        Player player = GameManager.GetPlayer(playerID);
        if (player == null) return;
        player.ragDollEnforcer.HardReset(pos);
    }

    /// <summary>
    /// A linear scan picks the reset point closest to pos. The starting value of 1000000 means any
    /// point nearer than that wins; for example, with points 3 m and 7 m away, the 3 m point is
    /// chosen. The controller stays kinematic and the muscle colliders stay off until
    /// InvokeEnableColliders runs 1 s later.
    /// </summary>
    private void HardReset(Vector3 pos)
    {
        float dist = 1000000;
        Transform closestTransform = null;
        rb.isKinematic = true;
        rb.velocity = Vector3.zero;
        player.puppet.canGetUp = true;

        foreach (Transform trr in CharacterResetPoints)
        {
            float tmpDist = Vector3.Distance(trr.position, pos);
            if (tmpDist < dist)
            {
                closestTransform = trr;
                dist = tmpDist;
            }
        }
        if (closestTransform == null)
        {
            Debug.LogError("Cant find pos");
            return;
        }

        // Pin power stays at 8 until InvokeEnableColliders restores defaultPinPower.
        player.PM.pinPow = 8;

        player.CharacterMeleeDemo.transform.position = closestTransform.position;
        player.PM.Teleport(closestTransform.position, Quaternion.identity, false);

        player.puppet.Reset(closestTransform.position, Quaternion.identity);

        foreach (Muscle muscle in PM.muscles)
        {
            muscle.ClearVelocities();
            muscle.transform.GetComponent<Collider>().enabled = false;
            muscle.rigidbody.velocity = Vector3.zero;
        }

        if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))
        {
            player.puppet.SetState(BehaviourPuppet.State.GetUp);
        }

        CancelInvoke("InvokeEnableColliders");
        Invoke("InvokeEnableColliders", 1f);
    }

    /// <summary>
    /// Set when a soft reset is requested and cleared by RpcShitToReset or InvokeEnableColliders,
    /// so only one request is sent while another is pending.
    /// </summary>
    bool isReseting = false;
    /// <summary>
    /// Runs only for a pinned puppet that is not in the Airborne state. A muscle counts as stuck
    /// once it is maxMuscleDistance or more away from its animated target.
    /// </summary>
    private void CheckIfLimbIsStuck()
    {
        if (player.puppet.state != BehaviourPuppet.State.Puppet) { return; }
        if (player.animator.GetCurrentAnimatorStateInfo(0).IsName("Airborne")) { return; }

        foreach (Muscle muscle in PM.muscles)
        {
            if (Vector3.Distance(muscle.transform.position, muscle.targetAnimatedPosition) >= maxMuscleDistance)
            {
                if (!musclesToReset.Contains(muscle))
                {
                    musclesToReset.Add(muscle);
                }              
            }
        }

        if (musclesToReset.Count > 0)
        {
            List<string> muscleNames = new List<string>();

            foreach (Muscle muscle in musclesToReset)
            {
                muscleNames.Add(muscle.name);
            }
            // On a copy of another client's player, the reset is done locally without a network
            // round trip.
            if (!player.isLocalPlayer)
            {
                if (!isReseting)
                {
                    isReseting = true;
                    SoftReset(muscleNames);
                }
                return;

            }

            if (!isReseting)
            {
                isReseting = true;
                CmdResetShit(player.name, muscleNames);
            }
        }
    }

    [Command(requiresAuthority=false)]
    private void CmdResetShit(string playerID, List<string> muscleNames)
    {
        RpcShitToReset(playerID, muscleNames);
    }

    [ClientRpc]
    private void RpcShitToReset(string playerID, List<string> muscleNames)
    {
        // Runs on every client. The flag is cleared before the lookup, so a missing player still
        // allows later requests.
        isReseting = false;
        Player player = GameManager.GetPlayer(playerID);
        if (player == null) return;
        player.ragDollEnforcer.SoftReset(muscleNames);
    }

    private void CheckCollisionDetection()
    {

        // Only the first muscle is tested, so once every muscle uses ContinuousSpeculative the
        // loop is skipped. An empty muscles array makes this index throw.
        if (player.PM.muscles[0].rigidbody.collisionDetectionMode != CollisionDetectionMode.ContinuousSpeculative)
        {
            foreach (Muscle muscle in player.PM.muscles)
            {
                muscle.rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            }
        }
    }

    

    public float maxMuscleDistance, maxRBDist;

    /// <summary>
    /// Hip height bounds used by CheckIfTooFar.
    /// </summary>
    public float maxYDepth;
    public float maxYHeight;

    private Rigidbody rb;
    protected PuppetMaster PM;
    private float defaultPinPower;
    private float defaultPinPowerFallOff;
    private float unpinnedDuration;
    Player player;
    /// <summary>
    /// Example: a controller at (0, 0, 260) is 260 from the origin, beyond 250, so the character
    /// goes back to StartPos. Dropping below y -30 or hips rising above y 400 trigger the same
    /// local reset, with no network call.
    /// </summary>
    private void CheckIfPlayerIsOutOfBounds()
    {
        float dist = Vector3.Distance(player.CharacterMeleeDemo.transform.position, Vector3.zero);
        if (player.CharacterMeleeDemo.transform.position.y < -30 ||(player.Hips.transform.position.y > 400) || dist > 250)
        {
            Debug.LogError(player.name + " CheckIfPlayerIsOutOfBounds");
            ResetPuppetMaster();
        }
    }

    /// <summary>
    /// Muscles are matched by name against each entry. Pin power drops to 5 and the matched
    /// colliders stay off until the re-enable 1 s later. Emptying the queue lets CheckIfLimbIsStuck
    /// collect a new set.
    /// </summary>
    private void SoftReset(List<string> muscleNames)
    {
        PM.pinPow = 5;
        foreach (string name in muscleNames)
        {
            foreach (Muscle muscle in PM.muscles)
            {
                if (muscle.name == name)
                {
                    muscle.ClearVelocities();
                    muscle.transform.GetComponent<Collider>().enabled = false;

                }
            }
        }
        CancelInvoke("InvokeEnableColliders");
        Invoke("InvokeEnableColliders", 1);
        musclesToReset.Clear();
    }

    /// <summary>
    /// Unlike HardReset, this sends the character to StartPos, makes every muscle kinematic and
    /// keeps colliders off for only 0.5 s. Only the owning client makes the controller kinematic.
    /// </summary>
    private void ResetPuppetMaster()
    {
        if (isLocalPlayer)
        {
            rb.isKinematic = true;
        }

        player.CharacterMeleeDemo.transform.position = player.StartPos;
        PM.Teleport(player.StartPos, Quaternion.identity, true);
        player.puppet.Reset(player.StartPos, Quaternion.identity);
        PM.FixMusclePositions();

        foreach (Muscle muscle in PM.muscles)
        {
            muscle.ClearVelocities();
            muscle.transform.GetComponent<Collider>().enabled = false;
            muscle.rigidbody.isKinematic = true;
        }
        CancelInvoke("InvokeEnableColliders");
        Invoke("InvokeEnableColliders", 0.5f);
        musclesToReset.Clear();
    }

    /// <summary>
    /// Final step of every reset. In single player the controller is also made non-kinematic on
    /// copies that are not local. Velocities are cleared before muscles become non-kinematic again.
    /// </summary>
    public void InvokeEnableColliders()
    {
        isReseting = false;
        PM.pinPow = defaultPinPower;
        if (isLocalPlayer)
        {
            rb.isKinematic = false;
        }
        if (SinglePlayerManager.instance.IsSinglePlayer)
        {
            rb.isKinematic = false;
        }
        foreach (Muscle muscle in PM.muscles)
        {
            muscle.ClearVelocities();
            muscle.rigidbody.isKinematic = false;
            muscle.transform.GetComponent<Collider>().enabled = true;
        }
    }
}
