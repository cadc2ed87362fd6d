/*
 * Manages an item that players pick up, carry in the right hand and throw at each other. Pickup
 * parents it to the hand, makes it kinematic, applies per-character offsets and sets the collider
 * state between holder and item. A throw records the thrower, scales damage by throw strength and
 * hands the motion back to physics. On collision, the item plays a hit sound and may damage the
 * player it strikes, at most once per second. Start gives each instance a random size, and its
 * damage scales with it.
 */
using UnityEngine;
using Mirror;

public class ThrowableObject : NetworkBehaviour, IHoldable
{
    public string weaponName;

    [field: SerializeField] public TaskType ObjectType { get; set; } = TaskType.Generic;//default value as generic, i dont want to set it
    [field: SerializeField] public float EnergyCost { get; set; }

    public Vector3 grannyPos;
    public Vector3 grannyRot;

    public Vector3 toddlerPos;
    public Vector3 toddlerRot;

    public float Damage { get; private set; }
    [field: SerializeField] public float MaxDamage { get; set; }

    public string ItemID
    {
        get
        {
            return name;
        }
    }

    public bool CanBePickedUp { get; set; } = true;

    protected ItemAudioController m_Controller;

    public Transform Tr
    {
        get
        {
            return tt;
        }
    }
    Transform tt;

    public Rigidbody RB
    {
        get
        {
            if(rb == null)
            {
                rb = GetComponent<Rigidbody>();
            }
            return rb;
        }
    }
    Rigidbody rb;

    protected string throwerID;

    private void Awake()
    {
        tt = GetComponent<Transform>();
    }

    protected virtual void Start()
    {
        m_Controller = GetComponent<ItemAudioController>();
        RegisterHoldable();
        // Size and damage share one random factor, so 1.2 makes the object 20% larger and its
        // MaxDamage 20% higher.
        float sizeMultiplier = Random.Range(0.45f, 1.5f);
        gameObject.transform.localScale *= sizeMultiplier;
        MaxDamage *= sizeMultiplier;
    }

    public void RegisterHoldable()
    {
        GameManager.RegisterHoldable(GetComponent<NetworkBehaviour>().netId.ToString(), this);
    }

    public virtual void OnCollisionEnter(Collision coll)
    {
        //basic checks before we actually calc for damage and hit sounds v
        if (RB == null)
            return;
        // Held items have a parent, so they never deal damage or play hit sounds. The root-name
        // check skips contacts within the item's own hierarchy.
        if (Tr.parent != null)
            return;
        if (transform.root.name == coll.transform.root.name)//if same as us we skip v
            return;
        if (hasDealtDamage)
            return;
        // throwerID is only set by a throw, so an item that was never thrown deals no damage.
        if (throwerID == "" || string.IsNullOrEmpty(throwerID))
            return;
        //basic checks before we actually calc for damage and hit sounds ^

        if (RB.velocity.magnitude > 2)
        {
            m_Controller.ForcePlayAudio(coll.gameObject);
        }

        // Above 2 m/s a hit sound plays. Above 10 m/s damage is attempted and then locked out for
        // one second, so the several contacts of one impact cannot hit repeatedly.
        if (RB.velocity.magnitude > 10)
        {
            //attempt deal damage, use rigidbody velocity and not lastdropvelocity
            hasDealtDamage = true;
            CancelInvoke("ResetHasDealtDamage");
            Invoke("ResetHasDealtDamage", 1f);

            // Players are found by the root object's name, so a hit on any child collider of a
            // player counts, and the struck collider's tag is passed along with the damage.
            Player hitPlayer = GameManager.GetPlayer(coll.transform.root.name);
            if(hitPlayer != null)
            {
                hitPlayer.health.TakeDamage(throwerID, Damage, coll.transform.tag, weaponName);
            }
        }
    }
    protected bool hasDealtDamage;
    void ResetHasDealtDamage()
    {
        hasDealtDamage = false;
    }

    public virtual void DropHoldableItem(string playerID)
    {
        Player p = GameManager.GetPlayer(playerID);
        if (p != null)
        {
            Tr.SetParent(null);
            RB.isKinematic = false;
            ColliderManager.SetColliderStateBetweenEntities(playerID, ItemID, false);
        }
    }

    public virtual void PickUpHoldableItem(string playerID)
    {
        if (!CanBePickedUp)
            return;
        Player p = GameManager.GetPlayer(playerID);
        if (p != null)
        {
            // Zeroing damage on pickup means only a new throw gives the item damage again.
            Damage = 0;
            RB.isKinematic = true;
            Tr.SetParent(p.HoldableItemManager.rightHand);
            Tr.position = p.HoldableItemManager.rightHand.position;
            Tr.rotation = p.HoldableItemManager.rightHand.rotation;

            //offset pos for throwable objects so they line up with the players loacted hi
            if (p.PlayerType == TaskType.Granny)
            {
                Tr.transform.localPosition = grannyPos;
                Tr.localEulerAngles = grannyRot;
            }
            else if (p.PlayerType == TaskType.Toddler)
            {
                Tr.transform.localPosition = toddlerPos;
                Tr.localEulerAngles = toddlerRot;
            }

            if (Tr.childCount > 0)
            {
                ParticleSystem partSystem = GetComponentInChildren<ParticleSystem>();
                if (partSystem != null)
                    partSystem.gameObject.SetActive(false);
            }

            ColliderManager.SetColliderStateBetweenEntities(playerID, ItemID, true);
        }
    }

    public virtual void ThrowHoldableItem(string playerID, Vector3 dir)
    {
        Player p = GameManager.GetPlayer(playerID);
        if (p != null)
        {
            throwerID = playerID;

            float maxForce = p.PlayerHoldableItemController.maxThrowPower;
            // Damage scales linearly with throw strength. For example, MaxDamage 20, a dir of
            // length 15 and maxThrowPower 30 give 10.
            Damage = MaxDamage * dir.magnitude / maxForce;
            lastThrowDir = dir;

            RB.isKinematic = false;
            RB.velocity = dir;
            Tr.SetParent(null);

            // Pickup passes true for the collider state between holder and item. A throw applies
            // false only after 0.5 s, while a drop applies it at once.
            ColliderManager.instance.SetColliderStateBetweenEntitiesWithDelay(playerID, ItemID, false, 0.5f);
        }
    }
    protected Vector3 lastThrowDir;

    public virtual void ShootHoldableItem(string playerID, Vector3 dir)
    {
        Player p = GameManager.GetPlayer(playerID);
        if (p != null)
        {
        }
    }
}
