/*
 * Turns the local player's key presses into charged throws and aimed shots of whatever sits in the
 * right hand, and hands the result to HoldableItemManager.HandleObject. Holding ThrowKey starts
 * the throw animation, freezes its speed and charges throwPower over time, limited by the player's
 * energy; releasing it throws along the camera's aim and resets everything through StopThrowing.
 * Holding AimWeaponKey enters shooting instead, and releasing ThrowKey while aiming fires a
 * ray-aimed shot. Throwing and shooting exclude each other: each eligibility check refuses while
 * the other flag is set.
 */
using UnityEngine;
using Mirror;
using RootMotion.Dynamics;

public class PlayerHoldableItemController : NetworkBehaviour
{
    public bool IsThrowing { get; private set; }
    public bool IsShooting { get; private set; }

    public float throwMultiplier;
    public float throwPower;
    public float maxThrowPower;

    public LayerMask throwLayer;

    Player player;
    /// <summary>
    /// Set to 1 by every StopThrowing and lowered only inside CanPlayerThrow, so throwing stays
    /// blocked for about a second after any stop or cancel.
    /// </summary>
    float cancelThrowCD;

    /// <summary>
    /// Item being charged, looked up once per charge and cleared by StopThrowing.
    /// </summary>
    IHoldable item;

    public LayerMask shootingLayer;

    private void Start()
    {
        player = GetComponent<Player>();
        // Losing balance cancels a charge through StopThrowing, which also starts the cooldown.
        player.puppet.onLoseBalance.unityEvent.AddListener(OnLoseBalance);
    }

    public void OnLoseBalance()
    {
        StopThrowing();
    }

    void BeginThrowing()
    {
        if (!player.animator.GetBool("IsThrowing"))
        {
            IsThrowing = true;
            player.animator.SetBool("IsThrowing", true);
            // Speed 0 holds the wind-up pose for as long as the key is held; StopThrowing restores
            // it to 1.
            player.animator.SetFloat("AnimationSpeed", 0);
        }
    }

    void StopThrowing()
    {
        cancelThrowCD = 1;
        IsThrowing = false;
        player.animator.SetBool("IsThrowing", false);
        player.animator.SetFloat("AnimationSpeed", 1);
        throwPower = 0;
        item = null;
    }

    private void Update()
    {
        // Input is read only on the owning client; other copies of this object do nothing here.
        if (!player.isLocalPlayer)
        {
            return;
        }

        CheckToThrow();
        CheckToShoot();
    }

    void CheckToThrow()
    {
        if (CanPlayerThrow())
        {           
            if (Input.GetKey(KeyBindings.ThrowKey))
            {
                BeginThrowing();
                if (item == null)
                {
                    if (GameManager.GetHoldableItem(player.HoldableItemManager.CurrentHeldItemID) is IHoldable holdableItem)
                    {
                        item = holdableItem;
                    }
                }

                if (item != null)
                {
                    var throwRatio = throwPower / maxThrowPower;
                    var playersEnergyRatio = player.energy.PlayersEnergy / player.energy.MaxEnergy;
                    // With energy above EnergyCost * 100 the charge grows freely; otherwise it
                    // grows only while the charge ratio is below the energy ratio. Example: 30 of
                    // 100 energy and maxThrowPower 20 means charging stops once throwPower reaches
                    // about 6, since 6 / 20 equals 0.3.
                    if (player.energy.PlayersEnergy > item.EnergyCost * 100)
                    {
                        throwPower += Time.deltaTime * throwMultiplier;
                    }
                    else if (throwRatio < playersEnergyRatio)
                    {
                        throwPower += Time.deltaTime * throwMultiplier;
                    }
                }

                // Clamp, since one frame's step can pass the maximum.
                if (throwPower > maxThrowPower)
                {
                    throwPower = maxThrowPower;
                }
            }

            if (Input.GetKeyDown(KeyBindings.CancelThrowKey))
            {
                StopThrowing();
            }

            if (Input.GetKeyUp(KeyBindings.ThrowKey))
            {
                // A cancel has already cleared the animator flag, so a later release throws
                // nothing but still resets.
                if (player.animator.GetBool("IsThrowing"))
                {
                    ThrowObject();
                }
                StopThrowing();
            }
        }
    }

    bool CanPlayerThrow()
    {
        bool canThrow = false;

        if (IsShooting)
        {
            return false;
        }

        if (player.HoldableItemManager.rightHand.childCount <= 0)
        {
            return false;
        }

        // An ongoing throw stays allowed even after the character leaves the grounded locomotion
        // state.
        if (player.animator.GetBool("IsThrowing"))
        {
            canThrow = true;
        }

        if (player.puppet.state == BehaviourPuppet.State.Puppet)
        {
            if (player.animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))
            {
                canThrow = true;
            }
        }

        // The cooldown ticks only when the check gets this far, so it pauses while shooting or
        // while the hand is empty.
        cancelThrowCD -= Time.deltaTime;

        if (cancelThrowCD > 0)
        {
            canThrow = false;
        }

        return canThrow;
    }

    void ThrowObject()
    {
        if (player.HoldableItemManager.IsHoldingObject)
        {
            Vector3 directionToThrow = player.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)).direction;

            // Camera centre ray against throwLayer, ignoring triggers; when it hits, the direction
            // becomes camera-to-hit-point, otherwise the plain ray direction stays.
            if (Physics.Raycast(player.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)).origin,
            player.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)).direction, out RaycastHit hit, 10000f,
            throwLayer, QueryTriggerInteraction.Ignore))
            {
                directionToThrow = (hit.point - player.cam.transform.position).normalized;
            }

            if (GameManager.GetHoldableItem(player.HoldableItemManager.CurrentHeldItemID) is IHoldable holdableItem)
            {
                // Energy cost scales with how full the charge was.
                player.energy.UseEnergy(throwPower / maxThrowPower, holdableItem.EnergyCost);
            }

            // The velocity has magnitude throwPower in the aimed direction.
            player.HoldableItemManager.HandleObject(player.HoldableItemManager.CurrentHeldItemID, "Throw", 
                directionToThrow.normalized * throwPower);
            throwPower = 0;
        }
    }

    void BeginShooting()
    {
        if (!player.animator.GetBool("IsShooting"))
        {
            IsShooting = true;
            player.animator.SetBool("IsShooting", true);
        }
    }

    void StopShooting()
    {
        IsShooting = false;
        player.animator.SetBool("IsShooting", false);
    }

    void CheckToShoot()
    {
        if (CanPlayerShoot())
        {
            // While aiming, IsShooting blocks CanPlayerThrow, so ThrowKey acts only as the fire
            // button.
            if (Input.GetKey(KeyBindings.AimWeaponKey))
            {
                BeginShooting();
                if (Input.GetKeyUp(KeyBindings.ThrowKey))
                {
                    Shoot();
                }
            }

            if (Input.GetKeyUp(KeyBindings.AimWeaponKey))
            {
                StopShooting();
            }
        }
    }

    bool CanPlayerShoot()
    {
        bool canShoot = false;

        // Mirror of the IsShooting check in CanPlayerThrow.
        if (IsThrowing)
        {
            return false;
        }

        if (player.HoldableItemManager.rightHand.childCount <= 0)
        {
            return false;
        }

        if (player.puppet.state == BehaviourPuppet.State.Puppet)
        {
            if (player.animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))
            {
                canShoot = true;
            }
        }

        return canShoot;
    }

    void Shoot()
    {
        if (player.HoldableItemManager.IsHoldingObject)
        {
            // The player's own capsule is switched off during the raycast so the aim ray cannot
            // stop on the shooter, and switched back on afterwards.
            player.CharacterMeleeDemo.GetComponent<CapsuleCollider>().enabled = false;

            Ray ray = player.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

            // A miss within 1000 units sends no shot at all.
            if (Physics.Raycast(ray, out RaycastHit aimHit, 1000, shootingLayer))
            {
                player.HoldableItemManager.HandleObject(player.HoldableItemManager.CurrentHeldItemID, "Shoot", aimHit.point);
            }

            player.CharacterMeleeDemo.GetComponent<CapsuleCollider>().enabled = true;
        }
    }
}
