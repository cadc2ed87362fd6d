/*
 * NPC that chases and shoots the first living Granny-type player. On every instance it turns
 * toward the pathfinding direction and eases the third-person controller's forward input. It stops
 * while the target is visible, within 8 units, or while the shot cooldown runs. Only the server
 * runs the shot check, which sets the animator's Shoot flag. OnShoot applies damage and resets the
 * 0.5 s cooldown on the server, and plays the clip on every instance that calls it.
 */
using Mirror;
using RootMotion.Demos;
using UnityEngine;
using Pathfinding;

public class PoliceAI : NetworkBehaviour
{
    public AIPath aIPath;
    public AIDestinationSetter destSetter;

    private Player granny;

    public float movementLerpSpeed;

    public UserControlThirdPerson UCTP;

    public LayerMask shootingLayer;
    public float shootingDist;
    public Transform fireTR;
    private float shootingCD;
    public float shootingDmg;

    public float maxMoveSpeed;

    public Animator animator;
    public AudioSource audioSource;
    public AudioClip shootingClip;

    private void Start()
    {
        FindGranny();
    }
    private void FindGranny()
    {
        foreach (var item in GameManager.playersList)
        {
            if (item.Value.PlayerType == TaskType.Granny)
            {
                // Dead Grannies are skipped; if none are alive, granny keeps its previous value.
                if (item.Value.health.CurrentHealth > 0)
                {
                    destSetter.target = item.Value.CharacterMeleeDemo.transform;
                    granny = item.Value;
                    break;
                }
            }
        }
    }
    private void Update()
    {
        if (granny == null)
        {
            FindGranny();
            return;
        }
        MoveToTarget();
        if(granny != null)
        {           
            if (granny.health.CurrentHealth <= 0)
            {
                // FindGranny only replaces the target when a living Granny exists, so while none
                // is alive this retries every frame.
                FindGranny();
            }
        }
        

        
        if (isServer == false)
        {
            return;
        }
        CheckToShoot();
    }
    private void CheckToShoot()
    {
        if (granny == null)
        {
            return;
        }
        // The cooldown counts down only on the server and only while a target is set.
        shootingCD -= Time.deltaTime;
        // No shot while the forward input is above 0.2, so it must nearly stop first.
        if (UCTP._v > .2f)
        {
            return;
        }
        if (shootingCD <= 0)
        {
            if (IsVisible())
            {
                Shoot();
            }
        }
       
    }
    private bool IsVisible()
    {
        RaycastHit hit;
        // The ray from the muzzle toward the hips is limited to shootingDist on shootingLayer, and
        // it counts only if the first hit belongs to the Granny's hierarchy. This also sets
        // IsAiming as a side effect, and both movement and shooting call it.
        if (Physics.Raycast(new Ray(fireTR.position, granny.Hips.position - fireTR.position), out hit, shootingDist, shootingLayer))
        {
            if (hit.collider.transform.root == granny.transform)
            {
                animator.SetBool("IsAiming",true);

                return true;
            }
        }
        animator.SetBool("IsAiming", false);
        return false;
    }
    private void Shoot()
    {
        animator.SetBool("Shoot",true);
    }
    public void OnShoot()
    {
        if(isServer == true)
        {
            shootingCD = .5f;
            granny.health.TakeDamage("", shootingDmg, "", "Police");
        }

        audioSource.PlayOneShot(shootingClip);
        CancelInvoke(nameof(ResetShoot));
        Invoke(nameof(ResetShoot), .25f);
    }
    private void ResetShoot()
    {
        animator.SetBool("Shoot", false);
    }

    private void MoveToTarget()
    {
        float speed = 5.5f;
        Quaternion lookRot = Quaternion.LookRotation(aIPath.targetDirection);

        aIPath.transform.rotation = Quaternion.Lerp(aIPath.transform.rotation, lookRot, Time.deltaTime * speed);
        // Only the yaw is kept so the body never tilts toward a target above or below.
        aIPath.transform.localEulerAngles = new Vector3(0, aIPath.transform.localEulerAngles.y, 0);
        if (IsVisible())
        {
            LerpToValue(0f);
            return;
        }
        if (aIPath.remainingDistance > 8f)
        {
            if (shootingCD > 0)
            {
                LerpToValue(0f);
                return;
            }
            LerpToValue(maxMoveSpeed);
            return;
        }
        LerpToValue(0f);
    }
    private void LerpToValue(float value)
    {
        // With movementLerpSpeed 5 at 60 fps, each frame closes about 8 % of the gap to the goal
        // speed.
        UCTP._v = Mathf.Lerp(UCTP._v, value, Time.deltaTime * movementLerpSpeed);
        animator.SetFloat("Forward", UCTP._v);
    }
}
