/*
 * Builds three networked prefabs in code: two computer-run characters and a fire object that
 * gameplay can copy. Build must run before the static fields are read, and each call replaces all
 * three. Police and demon share one setup: a controller child with a physics body, a capsule, a
 * user control flagged as AI, a melee character, a path component and a destination setter, plus
 * an animator child that holds the event listener and a body mesh. The AI component receives
 * references to those parts in its init lambda, so each AI reaches them directly.
 */
using Mirror;
using Pathfinding;
using RootMotion.Demos;
using UnityEngine;

/// <summary>
/// The computer-run figures the later levels spawn: the police officer (levels 3 and 5) and the demon
/// (level 4), each a character controller moved by its AI through the user control, with an animator
/// whose clips call back the shot and the bite; and level 4's fire, which spreads over the flammable
/// layer and is put out on the fire layer.
/// </summary>
public static class NpcPrefabs
{
    /// <summary>
    /// Null until Build runs, since nothing else assigns them.
    /// </summary>
    public static GameObject Police, Demon, Fire;

    /// <summary>
    /// The three builders share no state, so the order of these calls changes nothing.
    /// </summary>
    public static void Build()
    {
        Police = BuildPolice();
        Demon = BuildDemon();
        Fire = BuildFire();
    }

    static GameObject BuildPolice()
    {
        GameObject root = Make.Object("Police");
        Make.Add<NetworkIdentity>(root);
        // Capsule height 1.8 and move speed 2.5; the demon uses 1.7 and 4.
        GameObject controller = Character(root, 1.8f, 2.5f, out UserControlThirdPerson uctp, out AIPath path, out AIDestinationSetter setter);
        RuntimeAnimatorController clips = new RuntimeAnimatorController { name = "PoliceController" };
        // OnShoot fires 0.3 into the Shoot clip; Unity sends clip events to components on the
        // animator's object, where CharacterAnimator puts the listener.
        clips.AddClipEvent("Shoot", "OnShoot", 0.3f);
        Animator animator = CharacterAnimator(controller, clips);
        // The gun point hangs under the animator, 0.25 right, 1.4 up and 0.5 forward of it, so it
        // moves with the animated body.
        Transform gun = Make.Object("Gun", animator.transform, new Vector3(0.25f, 1.4f, 0.5f)).transform;
        // PoliceAI sits on the root, not the controller, and reaches the controller's parts only
        // through the references set below.
        Make.Add<PoliceAI>(root, p =>
        {
            p.aIPath = path;
            p.destSetter = setter;
            p.UCTP = uctp;
            p.movementLerpSpeed = 5f;
            // Shots test against default, ground, player and ragdoll layers out to 15 units.
            p.shootingLayer = Layers.Mask(Layers.Default, Layers.Ground, Layers.Player, Layers.Ragdoll);
            p.shootingDist = 15f;
            p.fireTR = gun;
            p.shootingDmg = 10f;
            p.maxMoveSpeed = 1f;
            p.animator = animator;
            p.audioSource = controller.GetComponent<AudioSource>();
            p.shootingClip = Make.Clip("PoliceShot", 0.5f);
        });
        return root;
    }

    static GameObject BuildDemon()
    {
        GameObject root = Make.Object("Demon");
        Make.Add<NetworkIdentity>(root);
        GameObject controller = Character(root, 1.7f, 4f, out UserControlThirdPerson uctp, out AIPath path, out AIDestinationSetter setter);
        // The bite clip goes on the controller's own audio source here, because DemonAI receives
        // no audio fields.
        controller.GetComponent<AudioSource>().clip = Make.Clip("DemonBite", 1f);
        RuntimeAnimatorController clips = new RuntimeAnimatorController { name = "DemonController" };
        clips.AddClipEvent("Attack", "OnDemonAttack", 0.5f);
        Animator animator = CharacterAnimator(controller, clips);
        // Unlike the police, the demon's AI sits on the controller itself.
        Make.Add<DemonAI>(controller, d =>
        {
            d.aIPath = path;
            d.destSetter = setter;
            d.UCTP = uctp;
            d.movementLerpSpeed = 5f;
            d.searchCD = 1f;
            d.attackRange = 3f;
            d.animator = animator;
            d.biteDamage = 50f;
        });
        return root;
    }

    /// <summary>A character controller moved along its forward by the AI's input, steered by its AI
    /// (the path only points the way).</summary>
    static GameObject Character(GameObject root, float height, float speed, out UserControlThirdPerson uctp, out AIPath path, out AIDestinationSetter setter)
    {
        // Raised 0.05 above the root.
        GameObject controller = Make.Object("Character Controller", root.transform, new Vector3(0, 0.05f, 0));
        Make.Add<Rigidbody>(controller);
        Make.Add<CapsuleCollider>(controller, c =>
        {
            c.radius = 0.35f;
            c.height = height;
            // Centring at half the height puts the capsule's base at the controller's origin; with
            // height 1.8 the centre is 0.9 and the capsule spans 0 to 1.8.
            c.center = new Vector3(0, height / 2f, 0);
        });
        uctp = Make.Add<UserControlThirdPerson>(controller, u => u.isAI = true);
        Make.Add<CharacterMeleeDemo>(controller, c =>
        {
            c.turnSpeed = 0f;
            c.moveSpeed = speed;
        });
        path = Make.Add<AIPath>(controller, a => a.canMove = false);
        setter = Make.Add<AIDestinationSetter>(controller);
        Make.Add<AudioSource>(controller);
        return controller;
    }

    static Animator CharacterAnimator(GameObject controller, RuntimeAnimatorController clips)
    {
        GameObject go = Make.Object("Animator", controller.transform);
        // The listener is added to this same object so that clip events find it.
        Animator animator = Make.Add<Animator>(go, a => a.runtimeAnimatorController = clips);
        Make.Add<AnimationEventListener>(go);
        Make.Add<SkinnedMeshRenderer>(Make.Object("Body", go.transform));
        return animator;
    }

    static GameObject BuildFire()
    {
        GameObject fire = Make.Object("Fire");
        // The object is on the Fire layer, which is also the flammable mask written below.
        fire.tag = "Fire";
        fire.layer = Layers.Fire;
        Make.Add<NetworkIdentity>(fire);
        Make.Add<BoxCollider>(fire, c =>
        {
            c.size = new Vector3(1.2f, 1.5f, 1.2f);
            // A 1.5-high box centred at -0.2 spans from -0.95 to 0.55 vertically; as a trigger it
            // reports overlaps without blocking movement.
            c.center = new Vector3(0, -0.2f, 0);
            c.isTrigger = true;
        });
        Make.Add<ParticleSystem>(Make.Object("Flames", fire.transform));
        FireConsequence consequence = Make.Add<FireConsequence>(fire, f =>
        {
            // Minimum and maximum spread timers of 2 and 4.
            f.minFireSpreadTimer = 2f;
            f.maxFireSpreadTimer = 4f;
        });
        // Set after Add, pointing the component at its own object.
        consequence.fire = fire;
        // These three fields are written by name through Make.Serialized rather than assigned
        // directly.
        Make.Serialized(consequence, "flammableLayer", (LayerMask)Layers.Mask(Layers.Fire));
        Make.Serialized(consequence, "fireSpreadRadius", 2.2f);
        Make.Serialized(consequence, "maxSpreadAmount", 1);
        return fire;
    }
}
