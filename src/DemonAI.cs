/*
 * Drives an AI attacker that, each frame while canKill is set, drops a dead or missing target,
 * picks the nearest living player of TargetType, steers toward it through the path components, and
 * starts a bite animation when close enough. destSetter.target is the single shared record of the
 * current target: CheckTargetsHealth clears it and FindTarget fills it. OnDemonAttack deals the
 * bite damage and schedules the Attack flag to be cleared. timeTakenToBite counts time since the
 * last bite; after 60 seconds the attack range is widened until the next bite restores it.
 */
using UnityEngine;
using Mirror;
using UnityEngine.AI;
using UnityEngine.Events;
using RootMotion.Demos;
using RootMotion.Dynamics;
using Pathfinding;

public class DemonAI : MonoBehaviour
{
    public AIPath aIPath;
    public AIDestinationSetter destSetter;
    public UserControlThirdPerson UCTP;
    public float movementLerpSpeed;
    public TaskType TargetType;
    private float findTargetCD;
    public float searchCD;
    private float healthCheckCD;
    public bool canKill;
    public float attackRange;
    private float attackCD;
    public Animator animator;
    public float biteDamage;
    private float timeTakenToBite;
    private float defaultAttackRange;
    bool canRotate = true;

    private void Start()
    {
        // Remembers the inspector range so OnDemonAttack can restore it after Update has widened
        // it to 50000.
        defaultAttackRange = attackRange;
    }

    public void OnDemonAttack()
    {
        if (destSetter.target == null) { return; }

        // Players are looked up by the root object name of the target transform, so the target
        // must sit under a root named like a player key.
        var player = GameManager.GetPlayer(destSetter.target.root.name);
        if (player == null) { return; }

        player.health.TakeDamage("Demon", biteDamage, "", "");
        GetComponent<AudioSource>().Play();

        // Cancelling first means repeated bites within one second leave only one pending reset,
        // which clears the Attack flag one second after the latest bite.
        CancelInvoke("ResetAttack"); 
        Invoke("ResetAttack", 1);

        // A landed bite restarts the 60-second timer and undoes any widened range.
        timeTakenToBite = 0;
        attackRange = defaultAttackRange;
    }

    void ResetAttack()
    {
        animator.SetBool("Attack", false);
    }

    void Update()
    {
        if (!canKill) { return; }

        timeTakenToBite += Time.deltaTime;

        if (timeTakenToBite >= 60) // If the Demon hasnt bitten by 60 seconds it will get a large attack range to stop bugs
        {
            if (destSetter.target != null)
            {
                attackRange = 50000;
            }
        }

        // The health check may null the target, which lets FindTarget choose a new one in the same
        // frame before movement and biting use it.
        CheckTargetsHealth();
        FindTarget();
        MoveToTarget();
        CheckToBite();
    }

    void CheckTargetsHealth()
    {
        // Runs at most once per second; a target whose player is dead, or can no longer be found,
        // is dropped.
        healthCheckCD -= Time.deltaTime;

        if (destSetter.target != null && healthCheckCD <= 0)
        {
            healthCheckCD = 1;
            Player player = GameManager.GetPlayer(destSetter.target.root.name);

            if (player != null)
            {
                if (player.health.IsDead)
                {
                    destSetter.target = null;
                }
            }
            else { destSetter.target = null; }
        }
    }

    void CheckToBite()
    {
        attackCD -= Time.deltaTime;

        if (attackCD <= 0 && destSetter.target != null)
        {
            // Distance is measured on the XZ plane, so height is ignored: the demon at (0,5,0) and
            // a target at (3,0,4) are 5 apart.
            var pos1 = new Vector3(aIPath.transform.position.x, 0f, aIPath.transform.position.z);
            var pos2 = new Vector3(destSetter.target.position.x, 0f, destSetter.target.position.z);

            if (Vector3.Distance(pos1, pos2) <= attackRange)
            {
                // Three seconds between attack triggers; the damage itself is applied in
                // OnDemonAttack.
                attackCD = 3;
                animator.SetBool("Attack", true);
            }
        }
    }

    void FindTarget()
    {
        if (destSetter.target == null)
        {
            // The search runs only while there is no target, once every searchCD seconds; a chosen
            // target is kept until CheckTargetsHealth clears it, even if another player comes
            // closer.
            findTargetCD -= Time.deltaTime;

            if (findTargetCD <= 0)
            {
                findTargetCD = searchCD;

                Player player = null;
                float distance = 10000; // Cant be a threat if all hunters are 10 kilometres away right?

                foreach (var p in GameManager.playersList)
                {
                    if (p.Value != null)
                    {
                        // Only living players of TargetType qualify; the strict comparison means a
                        // tie keeps the first one enumerated, and anyone 10000 or more away is
                        // never chosen.
                        if (p.Value.PlayerType == TargetType && p.Value.health.IsDead == false)
                        {
                            float d = Vector3.Distance(p.Value.CharacterMeleeDemo.transform.position, aIPath.transform.position);

                            if (d < distance)
                            {
                                distance = d;
                                player = p.Value;
                            }
                        }
                    }
                }

                if (player != null)
                {
                    destSetter.target = player.CharacterMeleeDemo.transform;
                }
            }
        }
    }

    void MoveToTarget()
    {
        float rotationSpeed = 2.5f;

        if (canRotate)
        {
            // Turns toward the path's targetDirection by 2.5 times deltaTime per frame, then
            // zeroes pitch and roll so it only yaws.
            Quaternion rot = Quaternion.LookRotation(aIPath.targetDirection);
            transform.rotation = Quaternion.Lerp(transform.rotation, rot, Time.deltaTime * rotationSpeed);
            transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
        }

        // With more than 3 units of path left the movement input heads for 1; within 3 units it
        // eases to 0 so the demon slows near the target.
        if (aIPath.remainingDistance > 3)
        {
            LerpToValue(1);
        }
        else
        {
            LerpToValue(0);
        }
    }
    void LerpToValue(float value)
    {
        // Moves UCTP._v a fraction movementLerpSpeed times deltaTime toward value each frame;
        // speed 5 at 60 frames per second closes about 8% of the gap per frame.
        UCTP._v = Mathf.Lerp(UCTP._v, value, Time.deltaTime * movementLerpSpeed);
    }
}
