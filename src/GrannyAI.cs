/*
 * Drives a computer-controlled granny player in single-player games. It uses a state machine over
 * AIState and steers through the pathfinding components AIPath and AIDestinationSetter. Start
 * freezes the granny, changes her stats and hooks events; movement begins once the unfreeze event
 * calls FindFirstTaskObject. Each frame Update runs FailSafe, then the handler for the current
 * state, then a once-per-second Search that can switch the state to buffs, weapons, shooting or
 * kicking, and finally rescales sprint speed. Handlers and searches share aiState,
 * destinationSetter.target, currentTaskObject and several countdown timers, and most of them give
 * up by calling FindTaskObject, which forces PURSUETASK and retargets the nearest task. Walking is
 * driven by easing the input value player.UCTP._v rather than moving the transform.
 */
using UnityEngine;
using RootMotion.Demos;
using UnityEngine.UI;
using Pathfinding;
using System.Collections.Generic;

public class GrannyAI : MonoBehaviour
{
    /// <summary>
    /// Update turns this component back on every frame it is found disabled.
    /// </summary>
    public CharacterAnimationMeleeDemo characterAnimationMeleeDemo;

    /// <summary>
    /// Update's sprint switch has no case for FREEZEMOVEMENT, so in that state only the
    /// health-based multiplier applies.
    /// </summary>
    public enum AIState
    {
        PURSUETASK,
        PURSUEHEALTH,
        PURSUEBUFF,
        PURSUEWEAPON,
        KICK,
        SHOOT,
        FREEZEMOVEMENT

    }
    /// <summary>
    /// Start overwrites this with FREEZEMOVEMENT, and it stays there until onPlayersUnFrozen runs
    /// FindFirstTaskObject.
    /// </summary>
    public AIState aiState = AIState.PURSUETASK;

    private AIPath aIPath;
    private AIDestinationSetter destinationSetter;
    public Transform currentTaskObject;

    private Player player;
    public Player toddler;
    /// <summary>
    /// Counts down only while PursueTask is still far from its target: the first recheck comes
    /// after 5 seconds, and later ones every 25 seconds.
    /// </summary>
    private float confirmCurrentTaskCD = 5f;
    /// <summary>
    /// Recomputed at the top of every Update; MoveToTarget turns the body only while this is true.
    /// </summary>
    private bool canRotate = false;

    /// <summary>
    /// Start multiplies this by 3, so an inspector value of 4 becomes a kicking range of 12.
    /// </summary>
    public float maxKickingDist; //max distance away from player before kicking
    /// <summary>
    /// Multiplied by Time.deltaTime in LerpToValue to set how fast the movement input eases toward
    /// its goal.
    /// </summary>
    public float movementLerpSpeed;
    /// <summary>
    /// Start overwrites the inspector value with 140, and PursueHealth compares against a literal
    /// 140 as well.
    /// </summary>
    public float healthSearchThreshold;
    public float maxWeaponSeachDist;
    /// <summary>
    /// Start multiplies this by 10; SearchForToddler and Shoot both use the scaled value.
    /// </summary>
    public float maxShootDist;
    public float maxChaseDuration; //granny will chase you around for this long after you are out of range
    public float maxYHeightDifferenceToKick;
    /// <summary>
    /// Serves as the starting best distance in SearchForBuffs, so only buffs strictly closer than
    /// this can be chosen.
    /// </summary>
    public float maxBuffDistance;
    /// <summary>
    /// Only decreases while Shoot runs, so it carries over between shooting episodes. It is set to
    /// 4 after a shot, or to 10 when the toddler is already knocked over.
    /// </summary>
    public float shootingCD;
    /// <summary>
    /// Normally reloaded to 1 second by Search. Kick sets it to 4.5 and PursueWeapon to 4 so that
    /// the next search cannot override the state right away.
    /// </summary>
    float specificSearchTimer;
    /// <summary>
    /// Shared by ProgressTask, which uses it as a 2-second retry gap, and by PursueHealth, which
    /// uses it as a 1-second check gap.
    /// </summary>
    float taskSearchTimer;
    /// <summary>
    /// Set to maxChaseDuration each time SearchForToddler picks KICK or SHOOT; Kick and Shoot
    /// return to tasks when it runs out.
    /// </summary>
    float chaseDuration = 0f;
    Vector3 lastPos;
    /// <summary>
    /// Counts consecutive 5-second FailSafe samples in which the hips moved less than 2 units.
    /// </summary>
    int distChecks = 0;
    float failSafeCD = 0f;

    /// <summary>
    /// GetComponents must run first, because every later line here dereferences player.
    /// </summary>
    void Start()
    {
        aiState = AIState.FREEZEMOVEMENT;
        GetComponents();
        // Cancelling before invoking keeps only one delayed FindPlayer pending.
        CancelInvoke("FindPlayer");
        Invoke("FindPlayer", 1f);

        // Makes the Mirror rigidbody and transform components on this player sync from server to
        // clients.
        player.GetComponent<Mirror.NetworkRigidbodyReliable>().syncDirection = Mirror.SyncDirection.ServerToClient;
        player.GetComponent<Mirror.NetworkTransformReliable>().syncDirection = Mirror.SyncDirection.ServerToClient;
        // OnDamaged switches to PURSUEHEALTH once health falls to healthSearchThreshold.
        player.health.onDamagedEvent.AddListener(OnDamaged);
        GameStartManager.instance.onPlayersUnFrozen.AddListener(FindFirstTaskObject);

        GameEndManager.instance.onGameReplay.AddListener(OnReplayGame);

        // These multiplications run once, so inspector values act as base units for the ranges
        // used in the searches.
        maxShootDist *= 10f;
        maxKickingDist *= 3f;
        maxYHeightDifferenceToKick *= 10f;
        player.health.MaxHealth = 300f;
        player.health.AddHealth(200f);
        healthSearchThreshold = 140f;

        player.energy.SetEngeryMultiplier(4f);
    }

    /// <summary>
    /// Restores the puppet, position, health and stun state for a replay; aiState and the timers
    /// are left as they are here.
    /// </summary>
    void OnReplayGame()
    {
        player.PM.state = RootMotion.Dynamics.PuppetMaster.State.Alive;

        player.CharacterMeleeDemo.transform.position = player.StartPos;
        // Moves both the character root and the puppet to StartPos so that the two stay together.
        player.PM.Teleport(player.StartPos, Quaternion.identity, false);
        player.OnReplayGame();
        player.health.MaxHealth = 300f;
        player.health.AddHealth(200f);
        player.stunController.OnReplay();
    }
    /// <summary>
    /// Finds the Player on a parent and the pathfinding components on this object, then marks the
    /// player as AI-driven.
    /// </summary>
    void GetComponents()
    {
        player = GetComponentInParent<Player>();
        aIPath = GetComponent<AIPath>();
        destinationSetter = GetComponent<AIDestinationSetter>();

        // Setting turnSpeed to 0 leaves all turning to the rotation code in MoveToTarget.
        player.CharacterMeleeDemo.turnSpeed = 0f;
        player.UCTP.isAI = true;
        aIPath.enabled = true;
        destinationSetter.enabled = true;
        player.CharacterMeleeDemo.GetComponentInChildren<CharacterAnimationMeleeDemo>().enabled = true;

    }

    /// <summary>
    /// Called by name through Invoke, so renaming it breaks the string calls. In multiplayer it
    /// disables the whole component, which also stops Update.
    /// </summary>
    void FindPlayer()
    {
        if (!SinglePlayerManager.instance.IsSinglePlayer)
        {
            enabled = false;
            return;
        }
        // Takes the first player whose type is Toddler, in dictionary enumeration order.
        foreach (KeyValuePair<string, Player> pair in GameManager.playersList)
        {
            if (pair.Value.PlayerType == TaskType.Toddler)
            {
                toddler = pair.Value;
                return;
            }
        }
        // When no toddler is found, it logs an error and retries every second until one is.
        if (toddler == null)
        {
            Debug.LogError("Couldnt find player");
            CancelInvoke("FindPlayer");
            Invoke("FindPlayer", 1f);
        }
    }

    /// <summary>
    /// These are the functions that get task objects after everyone gets unfrozen
    /// </summary>
    void FindFirstTaskObject()
    {
        // Retries every second through Invoke until a task object exists; FindTaskObject has
        // already set the target, and the next two lines repeat that.
        aiState = AIState.PURSUETASK;
        ITaskObject taskObject = FindTaskObject();
        if (taskObject == null)
        {
            CancelInvoke("FindFirstTaskObject");
            Invoke("FindFirstTaskObject", 1f);
            return;
        }
        destinationSetter.target = taskObject.Tr;
        currentTaskObject = taskObject.Tr;
    }

    void Update()
    {
        if (!characterAnimationMeleeDemo.enabled)
        {
            characterAnimationMeleeDemo.enabled = true;
        }

        //this is to prevent GrannyAI from being able to turn in animations to prevent flick turns
        if (player.animator.GetCurrentAnimatorStateInfo(0).IsName("KickingAnimation") || player.puppet.state != RootMotion.Dynamics.BehaviourPuppet.State.Puppet)
        {
            canRotate = false;
        }
        else
        {
            canRotate = true;
        }
        // The state handler runs before Search, so a state chosen by Search is acted on by the
        // next frame's handler, although this frame's sprint switch already uses it.
        FailSafe();
        HandleCurrentAIState();
        Search();

        //this modifies the sprinting speed of the Player based on current granny health
        GrannySprintingController gsC = player.GetComponent<GrannySprintingController>();
        // Base multiplier is 0.33 + 0.66 × health / 33. For example, 100 health gives 0.33 + 2 =
        // 2.33, and 300 health gives 6.33. Each state below then sets it again from
        // gsC.SprintAnimationMultiplier times a state factor.
        gsC.SetSprintMulitplier(0.33f + (0.66f * player.health.CurrentHealth / 33f));
        switch (aiState)
        {
            case AIState.PURSUETASK:
                gsC.SetSprintMulitplier(gsC.SprintAnimationMultiplier * 0.6f);
                break;

            case AIState.PURSUEHEALTH:
                gsC.SetSprintMulitplier(gsC.SprintAnimationMultiplier * 0.5f);
                break;

            case AIState.PURSUEBUFF:
                gsC.SetSprintMulitplier(gsC.SprintAnimationMultiplier * 0.7f);
                break;

            case AIState.PURSUEWEAPON:
                gsC.SetSprintMulitplier(gsC.SprintAnimationMultiplier * 0.65f);
                break;

            case AIState.KICK:
                gsC.SetSprintMulitplier(gsC.SprintAnimationMultiplier * 1.5f);
                break;

            case AIState.SHOOT:
                gsC.SetSprintMulitplier(gsC.SprintAnimationMultiplier * 1.33f);
                break;
        }
    }

    /// <summary>
    /// Samples the hips every 5 seconds. After more than 8 samples in a row with less than 2 units
    /// of movement (the 9th, about 45 seconds), it teleports the granny to StartPos and re-runs the
    /// ragdoll setup, with OnUnfrozen following 2 seconds later. Any larger move resets the count.
    /// </summary>
    void FailSafe()
    {
        failSafeCD -= Time.deltaTime;
        if (failSafeCD <= 0f)
        {
            failSafeCD = 5f;
            if (Vector3.Distance(player.Hips.position, lastPos) < 2f)
            {
                distChecks++;
                if (distChecks > 8)
                {
                    player.CharacterMeleeDemo.transform.position = player.StartPos;
                    player.ragDollEnforcer.OnReplayLevel();
                    // Invoke is called by method name on ragdollEnforcer, so that method must keep
                    // the name OnUnfrozen.
                    player.ragDollEnforcer.Invoke("OnUnfrozen", 2f);
                    distChecks = 0;
                    lastPos = Vector3.zero;
                }

            }
            else
            {
                distChecks = 0;
            }
            // The very first sample compares against the default Vector3.zero because failSafeCD
            // starts at 0.
            lastPos = player.Hips.position;
        }
    }
    /// <summary>
    /// Handles action based on AI State
    /// </summary>
    void HandleCurrentAIState()
    {

        // Handlers can change aiState themselves, often through FindTaskObject, and the new state
        // takes effect on the next frame.
        switch (aiState)
        {
            case AIState.PURSUETASK:
                PursueTask();
                break;

            case AIState.PURSUEHEALTH:
                PursueHealth();
                break;

            case AIState.PURSUEBUFF:
                PursueBuff();
                break;

            case AIState.PURSUEWEAPON:
                PursueWeapon();
                break;

            case AIState.KICK:
                Kick();
                break;

            case AIState.SHOOT:
                Shoot();
                break;
            case AIState.FREEZEMOVEMENT:
                FreezeMovement();
                break;

        }
    }

    //these are functions that constatly search for certain things whilst the AI is busy getting other things
    void Search()
    {
        // The three searches run in a fixed order, and each can overwrite the state set by the one
        // before: a weapon overrides a buff, and the toddler overrides both.
        specificSearchTimer -= Time.deltaTime;
        if (specificSearchTimer <= 0f)
        {
            specificSearchTimer = 1f;
            SearchForBuffs();
            SearchForWeapons();
            SearchForToddler();
        }

    }

    void SearchForBuffs()
    {
        // While seeking health, buffs are ignored so that the health pursuit is not interrupted.
        if (aiState == AIState.PURSUEHEALTH) return;
        float bestDist = maxBuffDistance;
        IBuffObject buff = null;
        foreach (KeyValuePair<string, IBuffObject> pair in GameManager.buffObjects)
        {
            if (pair.Value != null && pair.Value.Tr != null && pair.Value.Tr.gameObject.activeInHierarchy)
            {
                // Health packs are left to PursueHealth and never chosen as an ordinary buff.
                if (pair.Value.BuffName == "Health") continue;
                float dist = Vector3.Distance(pair.Value.Tr.position, player.Hips.position);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    buff = pair.Value;
                }
            }
        }


        if (buff != null)
        {
            // A buff 5 or more units above or below the hips is rejected; FindTaskObject then
            // resets the state to PURSUETASK and retargets a task.
            if (Mathf.Abs(player.Hips.transform.position.y - buff.Tr.position.y) >= 5f)
            {
                FindTaskObject();
                return;
            }
            destinationSetter.target = buff.Tr;
            aiState = AIState.PURSUEBUFF;
        }
    }

    void SearchForWeapons()
    {
        if (aiState == AIState.PURSUEHEALTH) return;
        // Only looks for a weapon when the right hand is empty.
        if (player.HoldableItemManager.rightHand.childCount > 0) return;
        foreach (KeyValuePair<string, IHoldable> pair in GameManager.holdables)
        {
            if (pair.Value != null && pair.Value.Tr != null && pair.Value.Tr.gameObject.activeInHierarchy)
            {
                ShootableItem shootableItem = pair.Value.Tr.GetComponent<ShootableItem>();
                // There is no distance comparison between candidates, so the last matching
                // shootable in enumeration order becomes the target, not the nearest one.
                if (shootableItem != null && shootableItem.ammo > 0f && Vector3.Distance(shootableItem.Tr.position, player.Hips.position) < maxWeaponSeachDist && Mathf.Abs(shootableItem.Tr.position.y - player.Hips.position.y) < 3f)
                {
                    aiState = AIState.PURSUEWEAPON;
                    destinationSetter.target = shootableItem.Tr;
                }
            }
        }

    }

    void SearchForToddler()
    {

        if (toddler != null && player != null)
        {
            float dist = Vector3.Distance(toddler.Hips.position, player.Hips.position);
            // Shooting is preferred: it needs a ShootableItem in the right hand, an upright
            // toddler, and a clear ray from the muzzle point fireTR.
            if (dist < maxShootDist)
            {
                if (player.HoldableItemManager.rightHand.childCount > 0)
                {
                    // While already in SHOOT with an item in hand, the method returns here, so the
                    // kick check below is also skipped.
                    if (aiState == AIState.SHOOT) return;
                    IHoldable holdable = player.HoldableItemManager.rightHand.GetChild(0).GetComponent<IHoldable>();
                    if (holdable != null)
                    {
                        if (holdable.Tr != null)
                        {
                            ShootableItem shootableItem = holdable.Tr.GetComponent<ShootableItem>();
                            if (shootableItem != null)
                            {
                                if (toddler.puppet.state == RootMotion.Dynamics.BehaviourPuppet.State.Puppet)
                                {
                                    Vector3 dir = (toddler.Hips.position - shootableItem.fireTR.position) * 100f;
                                    Ray r = new Ray(shootableItem.fireTR.position, dir);
                                    if (shootableItem.IsPlayerVisible(r))
                                    {
                                        destinationSetter.target = toddler.Hips;
                                        chaseDuration = maxChaseDuration;
                                        aiState = AIState.SHOOT;

                                        return;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            // Falls through to kicking when shooting was not chosen. Both the range and the
            // vertical gap must be under their scaled limits, and each success refills
            // chaseDuration.
            if (dist < maxKickingDist && Mathf.Abs(toddler.Hips.position.y - player.Hips.position.y) < maxYHeightDifferenceToKick)
            {
                destinationSetter.target = toddler.Hips;
                chaseDuration = maxChaseDuration;
                aiState = AIState.KICK;
            }

        }

    }

    /// <summary>
    /// Keeps following the toddler's hips until chaseDuration runs out. It kicks only when the
    /// granny is upright, the animator is in "Grounded Directional", the path is under 7 units long
    /// and the direct distance is under 10.
    /// </summary>
    void Kick()
    {
        MoveToTarget();
        chaseDuration -= Time.deltaTime;
        if (chaseDuration <= 0f)
        {
            FindTaskObject();
            return;
        }

        if (player.puppet.state != RootMotion.Dynamics.BehaviourPuppet.State.Puppet) return;

        if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional")) return;

        if (aIPath.remainingDistance < 7f && Vector3.Distance(toddler.Hips.position, player.Hips.position) < 10f)
        {
            player.GetComponent<GrannyKickingScript>().CmdKickPlayer(toddler.name);
            // After a kick it returns to the remembered task and holds off searches for 4.5
            // seconds, so the toddler is not chosen again at once.
            destinationSetter.target = currentTaskObject;
            aiState = AIState.PURSUETASK;
            specificSearchTimer = 4.5f;
            CancelInvoke("ResetValueAfterKicking");
            Invoke("ResetValueAfterKicking", 0.2f);
        }
    }

    /// <summary>
    /// This is to make sure Granny does not suddenly flick turn after she kicks
    /// </summary>
    void ResetValueAfterKicking()
    {
        // Reached only through Invoke("ResetValueAfterKicking"), so the name must stay in step
        // with that string.
        player.ResetMovement();
    }

    /// <summary>
    /// Keeps chasing the toddler. It sets the shooting animation while the cooldown is at or below
    /// 8, and fires once the cooldown reaches 0. For example, after a shot at a knocked-over
    /// toddler the cooldown is 10, so the next 2 seconds of SHOOT show no shooting pose.
    /// </summary>
    void Shoot()
    {
        MoveToTarget();
        chaseDuration -= Time.deltaTime;
        if (chaseDuration <= 0f)
        {
            FindTaskObject();
            return;
        }
        if (shootingCD <= 8f)
        {
            player.animator.SetBool("IsShooting", true);
        }
        else
        {
            player.animator.SetBool("IsShooting", false);
        }
        CancelInvoke("ResetShooting");
        // Re-invoked every frame, so ResetShooting only runs one second after Shoot stops being
        // called.
        Invoke("ResetShooting", 1f);
        shootingCD -= Time.deltaTime;
        if (shootingCD > 0f) return;

        // An empty weapon is dropped before the range check, and nothing more happens until the
        // next frame.
        if (player.HoldableItemManager.rightHand.childCount > 0)
        {
            IHoldable h = player.HoldableItemManager.rightHand.GetChild(0).GetComponent<IHoldable>();
            if (h != null)
            {
                ShootableItem item = h.Tr.GetComponent<ShootableItem>();
                if (item != null)
                {
                    if (item.ammo <= 0f)
                    {
                        player.HoldableItemManager.DropHeldObject();
                        return;
                    }
                }
            }
        }
        // remainingDistance here is the path length to the toddler's hips, compared with the
        // scaled shooting range.
        if (aIPath.remainingDistance < maxShootDist)
        {
            if (player.HoldableItemManager.rightHand.childCount <= 0)
            {
                FindTaskObject();
                return;
            }
            IHoldable holdable = player.HoldableItemManager.rightHand.GetChild(0).GetComponent<IHoldable>();
            if (holdable != null)
            {
                ShootableItem shootableItem = holdable.Tr.GetComponent<ShootableItem>();
                if (shootableItem != null)
                {
                    if (shootableItem.ammo <= 0f)
                    {
                        player.HoldableItemManager.DropHeldObject();
                        return;
                    }
                    shootingCD = 4f;
                    // Unlike the visibility ray in SearchForToddler, the direction passed to the
                    // weapon here is normalized.
                    Vector3 dir = (toddler.Hips.position - shootableItem.fireTR.position).normalized;
                    shootableItem.AIShootHoldableItem(player.name, dir);

                    //animation
                    if (shootableItem._particleSystem != null)
                    {
                        if (shootableItem._particleSystem.isEmitting)
                        {
                            player.animator.SetBool("IsShooting", true);
                        }
                    }
                    if (toddler.puppet.state != RootMotion.Dynamics.BehaviourPuppet.State.Puppet)
                    {
                        shootingCD = 10f;
                    }

                    // After firing, it switches to kicking if the toddler is within kicking range;
                    // otherwise FindTaskObject sends the granny back to tasks.
                    if (Vector3.Distance(toddler.Hips.position, player.Hips.position) <= maxKickingDist)
                    {
                        aiState = AIState.KICK;
                    }
                    else
                    {
                        FindTaskObject();
                    }
                }
            }
        }
    }

    void ResetShooting()
    {
        player.animator.SetBool("IsShooting", false);
    }
    void PursueTask()
    {

        // Within 3 units the movement input eases toward zero and ProgressTask tries to interact,
        // both when the path has no target and when the target is a task object whose path is not
        // still pending.
        if (aIPath.remainingDistance < 3f)
        {
            LerpToValue(0f);
            if (aIPath.target == null) ProgressTask();
            if (aIPath.target != null)
            {
                if (aIPath.pathPending)
                {
                    Debug.LogError("Pending");
                }
                else
                {
                    if (aIPath.target.GetComponent<ITaskObject>() != null)
                    {
                        ProgressTask();
                    }
                }
            }
        }
        else //if we are still far away from the task object, we are still eligible to change to other things e.g buffs, health and weapons
        {
            //this is a confirmation process so that granny does not just default to a Wardrobe or something if she cant find 
            //its assigned task bject
            confirmCurrentTaskCD -= Time.deltaTime;
            // FindTaskObject may pick a nearer task object and replace both currentTaskObject and
            // the path target.
            if (confirmCurrentTaskCD < 0f)
            {
                confirmCurrentTaskCD = 25f;
                FindTaskObject();
            }

            MoveToTarget();

        }

    }

    /// <summary>
    /// When the current task is missing, inactive or has its collider off, it searches for a new
    /// one at most every 2 seconds. Otherwise it calls OnInteract on each call while the hips are
    /// within 5 units of the task.
    /// </summary>
    public void ProgressTask()
    {
        if (currentTaskObject == null || !currentTaskObject.gameObject.activeInHierarchy || !currentTaskObject.GetComponent<Collider>().enabled)
        {
            taskSearchTimer -= Time.deltaTime;
            if (taskSearchTimer <= 0f)
            {
                taskSearchTimer = 2f;
                FindTaskObject();
            }
            return;
        }

        // The task is looked up by its transform's name, so task objects need names GameManager
        // can resolve.
        ITaskObject taskObject = GameManager.GetTaskObject(currentTaskObject.name);
        if (taskObject != null && currentTaskObject.gameObject.activeInHierarchy && Vector3.Distance(currentTaskObject.transform.position, player.Hips.transform.position) < 5f)
        {
            taskSearchTimer = 1f;
            taskObject.OnInteract(player.name);
            if (taskObject.OneTimeUse)
            {
                // Turning off a one-time task's collider makes the next call take the first branch
                // and search for another task.
                taskObject.Tr.GetComponent<Collider>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Tries to find a task object that is assigned to this Player
    /// </summary>
    /// <returns>ITaskObject</returns>
    ITaskObject FindTaskObject()
    {
        // Forces PURSUETASK and clears currentTaskObject even when nothing is found; the path
        // target is changed only when a task is found.
        aiState = AIState.PURSUETASK;
        ITaskObject bestTaskObject = null;
        currentTaskObject = null;
        float bestDist = 100000f;
        // In dementia mode it scans every registered task for active Granny dementia tasks.
        // Otherwise it only scans the spawned objects of the granny's current task, and returns
        // null once GrannyTaskIndex runs past the children of GrannyTaskParent.
        if (TaskManager.instance.isDementiaTask)
        {
            foreach (KeyValuePair<string, ITaskObject> pair in GameManager.taskObjects)
            {
                if (pair.Value.Tr.gameObject.activeInHierarchy)
                {
                    if (pair.Value.TaskType == TaskType.Granny && pair.Value.IsDementia)
                    {
                        float dist = Vector3.Distance(pair.Value.Tr.position, player.Hips.position);
                        if (dist < bestDist)
                        {
                            bestDist = dist;
                            bestTaskObject = pair.Value;
                        }
                    }
                }
            }
        }
        else
        {
            int index = TaskManager.instance.GrannyTaskIndex;
            if (index >= TaskManager.instance.GrannyTaskParent.childCount) return null;
            foreach (GameObject t in TaskManager.instance.GrannyTaskParent.GetChild(index).GetComponent<Task>().spawnedTasks)
            {
                if (t.activeInHierarchy && t.GetComponent<ITaskObject>() != null && t.GetComponent<Collider>().enabled)
                {
                    float dist = Vector3.Distance(t.transform.position, player.Hips.position);
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        bestTaskObject = t.GetComponent<ITaskObject>();
                    }
                }
            }
        }



        if (bestTaskObject != null)
        {
            currentTaskObject = bestTaskObject.Tr;
            destinationSetter.target = bestTaskObject.Tr;

        }
        return bestTaskObject;
    }

    void FreezeMovement()
    {
        // Clears the path target every frame while frozen, so the granny stands still until
        // FindFirstTaskObject sets a new target.
        if (destinationSetter != null)
        {
            destinationSetter.target = null;
        }
    }

    void OnDamaged()
    {
        // Triggers from any damage event, even mid-kick or mid-shot, once health is at or below
        // the threshold of 140.
        if (player != null && player.health.CurrentHealth <= healthSearchThreshold)
        {
            aiState = AIState.PURSUEHEALTH;
        }
    }
    /// <summary>
    /// Works once per second through taskSearchTimer. It leaves for tasks when health is back to
    /// 140 or more, otherwise it keeps or picks up the current Health pack, or moves to the nearest
    /// active one.
    /// </summary>
    void PursueHealth()
    {
        MoveToTarget();
        taskSearchTimer -= Time.deltaTime;
        if (taskSearchTimer <= 0f)
        {
            //Confirm player is still not yet 140 hp, because they can pick up other health packs
            if (player.health.CurrentHealth >= 140f)
            {
                destinationSetter.target = null;
                FindTaskObject();
                aiState = AIState.PURSUETASK;
                return;
            }
            taskSearchTimer = 1f;
            bool findNewHealth = true;
            //we have found a Health pickup
            if (destinationSetter.target != null && destinationSetter.target.gameObject.activeInHierarchy && destinationSetter.target.GetComponent<BuffObject>() != null && destinationSetter.target.GetComponent<BuffObject>().BuffName == "Health")
            {
                //so dont find a new health pickup
                findNewHealth = false;

                //are we near it?
                if (aIPath.remainingDistance <= 3f)
                {
                    // If the pickup still leaves health below 140, for example at 130,
                    // findNewHealth is set again and the nearest remaining pack is searched for in
                    // the same pass.
                    destinationSetter.target.GetComponent<IBuffObject>().TryToPickUpBuffItem(player.name);
                    if (player.health.CurrentHealth >= 140f)
                    {
                        destinationSetter.target = null;
                        FindTaskObject();
                        aiState = AIState.PURSUETASK;
                    }
                    else
                        findNewHealth = true;

                }
            }
            if (findNewHealth)
            {
                float bestDist = 10000f;
                Transform bestHealthObject = null;
                foreach (KeyValuePair<string, IBuffObject> pair in GameManager.buffObjects)
                {
                    if (pair.Value.BuffName == "Health")
                    {
                        if (pair.Value.Tr.gameObject.activeInHierarchy)
                        {
                            float dist = Vector3.Distance(pair.Value.Tr.position, player.Hips.position);
                            if (dist < bestDist)
                            {
                                bestDist = dist;
                                bestHealthObject = pair.Value.Tr;
                            }
                        }
                    }
                }
                // With no pack left she returns to PURSUETASK and heads for her task.
                if (bestHealthObject == null)
                {
                    //if there are no health pickup, just go back to regular tasking
                    destinationSetter.target = null;
                    FindTaskObject();
                    aiState = AIState.PURSUETASK;
                }
                else
                {
                    destinationSetter.target = bestHealthObject;
                }
            }


            //nullify any null target misses
            if (destinationSetter.target == null)
            {
                aiState = AIState.PURSUETASK;
                return;
            }
        }


    }

    /// <summary>
    /// Search can still retarget to a nearer buff each second while this state is active.
    /// </summary>
    void PursueBuff()
    {
        MoveToTarget();

        if (destinationSetter.target != null)
        {
            if (destinationSetter.target.gameObject.activeInHierarchy)
            {
                if (destinationSetter.target.GetComponent<BuffObject>() != null)
                {
                    // Within 3 units it tries to pick up the buff and then returns to tasks,
                    // whether or not the pickup succeeded.
                    if (aIPath.remainingDistance <= 3f)
                    {
                        IBuffObject buff = destinationSetter.target.GetComponent<IBuffObject>();
                        if (buff != null)
                        {
                            buff.TryToPickUpBuffItem(player.name);
                            FindTaskObject();
                        }
                        else
                        {
                            FindTaskObject();
                        }
                    }
                }
            }
            else
            {
                // The buff was picked up or deactivated by someone else.
                FindTaskObject();
            }
        }
        else
        {
            FindTaskObject();
        }
    }

    void PursueWeapon()
    {
        MoveToTarget();
        // Nothing is checked until the path is within 3 units. A picked-up weapon delays the next
        // search by 4 seconds before the state goes back to tasks.
        if (aIPath.remainingDistance <= 3f)
        {
            if (destinationSetter.target != null)
            {
                if (destinationSetter.target.gameObject.activeInHierarchy)
                {
                    if (destinationSetter.target.GetComponent<IHoldable>() != null)
                    {
                        if (aIPath.remainingDistance <= 3f)
                        {
                            IHoldable holdable = destinationSetter.target.GetComponent<IHoldable>();
                            if (holdable != null)
                            {
                                specificSearchTimer = 4f;
                                holdable.PickUpHoldableItem(player.name);
                                FindTaskObject();
                            }
                            else
                            {
                                FindTaskObject();
                            }
                        }
                    }
                }
            }
            else
            {
                // A cleared target near the end of the path sends the granny back to tasks.
                FindTaskObject();
            }
        }
    }


    /// <summary>
    /// Handles the movement of the player using "a and d" And also rotating characer to face target.
    /// </summary>
    void MoveToTarget()
    {
        //https://docs.unity3d.com/ScriptReference/Quaternion.Lerp.html

        const float rotationSpeed = 6f;
        // Turns only around Y. At 60 fps the factor 6 × deltaTime is 0.1, so each frame closes
        // about a tenth of the remaining angle.
        if (canRotate)
        {
            var to = Quaternion.LookRotation(aIPath.targetDirection);
            transform.rotation = Quaternion.Lerp(transform.rotation, to, Time.deltaTime * rotationSpeed);
            transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);
        }




        // The input value is eased to 1 while the path has 3 or more units left, and to 0 when it
        // is closer.
        if (aIPath.remainingDistance >= 3f)
        {
            LerpToValue(1f);
        }
        else
        {
            LerpToValue(0f);
        }
    }

    void LerpToValue(float value)
    {
        // Eases toward the goal by a fixed fraction of the gap each frame. With movementLerpSpeed
        // 5 at 60 fps that is 1/12, so from 0 the first step reaches about 0.083.
        player.UCTP._v = Mathf.Lerp(player.UCTP._v, value, Time.deltaTime * movementLerpSpeed);
        // Sprint is requested whenever the value is at least 0.9, including while it is still
        // easing down toward 0.
        if (player.UCTP._v >= 0.9f)
        {
            player.GetComponent<GrannySprintingController>().Sprint();
        }
    }

}
