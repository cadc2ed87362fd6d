/*
 * Builds the toddler and granny player prefabs through one routine, BuildPlayer, whose granny flag
 * switches capsule size, skin list, animator controller, camera offset and the extra granny
 * components. The root holds Player and the gameplay components, and its children hold the HUD
 * canvas, the character controller with animator, skins and bone rig, the puppet with its muscles,
 * the behaviours and the camera. Each part built along the way is handed to a Player field, so
 * Player ends up linking them all. Later Find calls depend on the child names the skin loop
 * creates, and some private fields are written by name through Make.Serialized.
 */
using Mirror;
using Pathfinding;
using RootMotion;
using RootMotion.Demos;
using RootMotion.Dynamics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The toddler and granny prefabs: a root with Player and the game's player scripts, a character
/// controller that carries the animated character (bones and skin meshes), a puppet whose muscles
/// follow the bones, the puppet behaviours, the player's camera and HUD canvas. The granny carries
/// her AI, disabled until SinglePlayerManager enables it.
/// </summary>
public static class PlayerPrefabs
{
    /// <summary>
    /// Both stay null until Build runs.
    /// </summary>
    public static GameObject Toddler;
    public static GameObject Granny;

    /// <summary>
    /// Each name becomes a child object with a skinned mesh under the animator object; later Find
    /// calls look up shoes02Mesh, LeftAnkle, RightAnkle and Head by these names.
    /// </summary>
    static readonly string[] ToddlerSkins =
    {
        "Eyes", "Head", "LeftAnkle", "LeftArm", "LeftHand", "Pants", "RightAnkle", "RightHand", "Shirt", "shoes02Mesh", "Shoulder",
        "BabyDollSkin", "NinjaSkin", "VenDollSkin"
    };

    static readonly string[] GrannySkins =
    {
        "Eyes", "female_elegantsuit01Mesh", "granny01Mesh", "Head", "Neck", "shoes01Mesh", "LeftHand", "LeftArm", "Shoulder", "LeftBoot", "RightBoot"
    };

    /// <summary>
    /// One list serves both characters: a skin named here starts with its renderer off, and every
    /// other skin starts on.
    /// </summary>
    static readonly string[] DefaultOff = { "BabyDollSkin", "NinjaSkin", "VenDollSkin", "LeftBoot", "RightBoot" };

    public static void Build()
    {
        // The height argument (1 for the toddler, 1.7 for the granny) drives the rig, the fire
        // effect and the kick camera; capsule sizes are chosen separately from the flag.
        Toddler = BuildPlayer("Toddler", TaskType.Toddler, 1f);
        Granny = BuildPlayer("Granny", TaskType.Granny, 1.7f);
    }

    static GameObject BuildPlayer(string name, TaskType type, float height)
    {
        bool granny = type == TaskType.Granny;
        GameObject root = Make.Object(name);
        root.tag = "Player";
        Make.Add<NetworkIdentity>(root);
        Player player = Make.Add<Player>(root);
        // Writes the Player's PlayerType field by name.
        SetPlayerType(player, type);

        // The HUD first, so that it is the first Canvas found in the player.
        Canvas canvas = Make.Add<Canvas>(Make.Ui("Canvas", root.transform));
        Transform hud = canvas.transform;
        PlayerUIHandler ui = Make.Add<PlayerUIHandler>(root);
        ui.interactionText = Make.Text("InteractionText", hud);
        ui.currentTaskText = Make.Text("CurrentTaskText", hud);
        ui.taskTrackerText = Make.Text("TaskTrackerText", hud);
        ui.keysText = Make.Text("KeysText", hud);
        ui.playersPowerBar = Make.Ui("PowerBar", hud);
        Make.Image("GreenBar", ui.playersPowerBar.transform);
        // The power bar starts hidden, while the energy bar stays shown.
        ui.playersPowerBar.SetActive(false);
        ui.playersEnergyBar = Make.Ui("EnergyBarHolder", hud);
        Make.Text("EnergyText", ui.playersEnergyBar.transform);
        Make.Image("EnergyBar", ui.playersEnergyBar.transform);
        Make.Image("GreenMaceScreen", hud).gameObject.SetActive(false);
        GameObject spectate = Make.Ui("SpectateHolder", hud);
        Make.Text("NextPlayerButton", spectate.transform);
        Make.Text("PreviousPlayer", spectate.transform);
        spectate.SetActive(false);
        // This text is handed to Health further down.
        GameObject skinUnlocked = Make.Text("SkinUnlockedText", hud, "New skin unlocked!").gameObject;
        skinUnlocked.SetActive(false);

        // The character controller, moved by the user control, carrying the animated character.
        GameObject controller = Make.Object("Character Controller", root.transform, new Vector3(0, 0.05f, 0));
        controller.layer = Layers.Player;
        Make.Add<Rigidbody>(controller);
        // The radius also sets the hand bone offsets and the muscle box sizes.
        float radius = granny ? 0.35f : 0.25f;
        float capsuleHeight = granny ? 1.6f : 1f;
        Make.Add<CapsuleCollider>(controller, c =>
        {
            c.radius = radius;
            c.height = capsuleHeight;
            // Half the height puts the capsule's base at the controller's origin; for the toddler
            // the centre is 0.5.
            c.center = new Vector3(0, capsuleHeight / 2f, 0);
        });
        UserControlThirdPerson uctp = Make.Add<UserControlThirdPerson>(controller);
        CharacterMeleeDemo character = Make.Add<CharacterMeleeDemo>(controller);
        CharacterAnimationMeleeDemo characterAnimation = Make.Add<CharacterAnimationMeleeDemo>(controller);
        Make.Add<AudioSource>(controller);
        FootStepAudioController steps = Make.Add<FootStepAudioController>(controller);
        steps.groundLayer = Layers.Mask(Layers.Ground);
        steps.audioVolume = 0.5f;
        steps.woodSteps = new[] { Make.Clip("WoodStep1", 0.3f), Make.Clip("WoodStep2", 0.3f) };
        steps.grassSteps = new[] { Make.Clip("GrassStep", 0.3f) };
        steps.concreteSteps = new[] { Make.Clip("ConcreteStep", 0.3f) };
        steps.carpetSteps = new[] { Make.Clip("CarpetStep", 0.3f) };
        steps.metalSteps = new[] { Make.Clip("MetalStep", 0.3f) };
        // The fire effect sits at half the height (0.85 for the granny), and its flames start
        // inactive.
        GameObject fire = Make.Object("FireEffect", controller.transform, new Vector3(0, height / 2f, 0));
        Make.Add<ParticleSystem>(Make.Object("Flames", fire.transform)).gameObject.SetActive(false);
        GameObject kickCam = Make.Object("KickCamPosition", controller.transform, new Vector3(1.5f, height, -2f));
        // The kick camera sits 1.5 to the side, 2 behind and at full height, and is aimed at the
        // character's mid-height using the controller's position at build time.
        kickCam.transform.LookAt(controller.transform.position + new Vector3(0, height / 2f, 0));

        GameObject animatorObject = Make.Object("Animator", controller.transform);
        Animator animator = Make.Add<Animator>(animatorObject);
        animator.runtimeAnimatorController = granny ? GrannyController() : ToddlerController();
        animator.defaultState = "Grounded Directional";
        Make.Add<AnimationEventListener>(animatorObject);
        foreach (string skin in granny ? GrannySkins : ToddlerSkins)
        {
            SkinnedMeshRenderer mesh = Make.Add<SkinnedMeshRenderer>(Make.Object(skin, animatorObject.transform));
            // IndexOf returns -1 for names missing from DefaultOff, so Shirt stays enabled while
            // NinjaSkin starts off.
            mesh.enabled = System.Array.IndexOf(DefaultOff, skin) < 0;
        }
        Transform rig = Make.Object("Rig", animatorObject.transform).transform;
        // Each bone is offset from its parent: hips at half the height, spine 0.22 of it higher
        // and head 0.3 higher. For the toddler that gives 0.5, 0.72 and 1.02; for the granny 0.85,
        // 1.224 and 1.734.
        Transform hips = Make.Object("Hips", rig, new Vector3(0, height * 0.5f, 0)).transform;
        Transform spine = Make.Object("Spine", hips, new Vector3(0, height * 0.22f, 0)).transform;
        Transform head = Make.Object("Head", spine, new Vector3(0, height * 0.3f, 0)).transform;
        // Hands sit one radius to each side and 0.6 radius forward, so the granny's are at ±0.35
        // and 0.21.
        Transform rightHand = Make.Object("RightHandBone", spine, new Vector3(radius, 0, radius * 0.6f)).transform;
        Transform leftHand = Make.Object("LeftHandBone", spine, new Vector3(-radius, 0, radius * 0.6f)).transform;
        // The hidden pumpkin hangs under the head bone and is handed to the skin controller.
        GameObject pumpkin = Make.Object("Pumpkin", head);
        pumpkin.SetActive(false);

        // The puppet: one muscle for each bone it follows; the hips come first.
        GameObject puppetObject = Make.Object("PuppetMaster", root.transform);
        PuppetMaster pm = Make.Add<PuppetMaster>(puppetObject);
        // Box sizes scale with radius and height: for the toddler the hips box is 0.3 by 0.2 by
        // 0.2. Only the head uses a fixed 0.3 cube and the Head tag.
        pm.muscles = new[]
        {
            MakeMuscle(puppetObject.transform, hips, new Vector3(radius * 1.2f, height * 0.2f, radius * 0.8f), Muscle.Group.Hips, false),
            MakeMuscle(puppetObject.transform, spine, new Vector3(radius * 1.2f, height * 0.3f, radius * 0.8f), Muscle.Group.Spine, false),
            MakeMuscle(puppetObject.transform, head, new Vector3(0.3f, 0.3f, 0.3f), Muscle.Group.Head, true)
        };
        pm.pinPow = 4f;
        pm.pinDistanceFalloff = 5f;
        pm.muscleSpring = 100f;
        Transform behaviours = Make.Object("Behaviours", root.transform).transform;
        BehaviourPuppet puppet = Make.Add<BehaviourPuppet>(Make.Object("Puppet", behaviours));
        // Both behaviours drive the same puppet.
        puppet.puppetMaster = pm;
        puppet.minGetUpDuration = 1.5f;
        puppet.canGetUp = true;
        BehaviourFall fall = Make.Add<BehaviourFall>(Make.Object("Fall", behaviours));
        fall.puppetMaster = pm;
        fall.minTime = 1f;

        GameObject camObject = Make.Object("Camera", root.transform);
        camObject.tag = "MainCamera";
        Camera cam = Make.Add<Camera>(camObject);
        CameraController cameraController = Make.Add<CameraController>(camObject);
        // The camera follows the animated hips bone, not a ragdoll muscle.
        cameraController.target = hips;
        cameraController.offset = granny ? new Vector3(0.7f, 1.5f, 0f) : new Vector3(0.3f, 0.73f, 0);
        cameraController.lockCursor = true;
        // The starting local position is the hips' local position plus the offset: (0.3, 1.23, 0)
        // for the toddler and (0.7, 2.35, 0) for the granny.
        camObject.transform.localPosition = hips.localPosition + cameraController.offset;

        player.UCTP = uctp;
        player.PM = pm;
        player.puppet = puppet;
        player.fall = fall;
        player.CharacterMeleeDemo = character;
        player.CharacterAnimationMeleeDemo = characterAnimation;
        player.animator = animator;
        player.cam = cam;
        player.cameraController = cameraController;
        player.footStepAudioController = steps;
        player.UIHandler = ui;

        Make.Add<LocalScriptsHandler>(root);
        Make.Add<NetworkTransformReliable>(root);
        Make.Add<NetworkRigidbodyReliable>(root);
        Make.Add<PlayerTaskController>(root).taskLayer = Layers.Mask(Layers.TaskObject, Layers.Default);
        player.HoldableItemManager = Make.Add<HoldableItemManager>(root, h =>
        {
            h.rightHand = rightHand;
            h.leftHand = leftHand;
            h.interactableLayer = Layers.Mask(Layers.Interactable, Layers.BigItem, Layers.Default);
        });
        // One shared mask is used for both throwing and shooting.
        int aimLayers = Layers.Mask(Layers.Default, Layers.Ground, Layers.Player, Layers.Ragdoll, Layers.Openable, Layers.Breakable, Layers.BigItem,
            Layers.TaskObject, Layers.Fire);
        player.PlayerHoldableItemController = Make.Add<PlayerHoldableItemController>(root, c =>
        {
            c.throwMultiplier = 40f;
            c.maxThrowPower = 51f;
            c.throwLayer = aimLayers;
            c.shootingLayer = aimLayers;
        });
        player.chestAndDoorController = Make.Add<ChestAndDoorController>(root, c =>
            c.interactableLayer = Layers.Mask(Layers.Openable, Layers.Interactable, Layers.TaskObject, Layers.Default));
        player.buffController = Make.Add<BuffController>(root, b =>
        {
            b.buffLayerMask = Layers.Mask(Layers.Buff, Layers.Default);
            // Looks up skin objects made by the loop above. The toddler has no boot meshes, so its
            // ankles serve as boots, while the granny's boots start disabled through DefaultOff.
            b.shoes = animatorObject.transform.Find(granny ? "shoes01Mesh" : "shoes02Mesh").gameObject;
            b.leftBoot = animatorObject.transform.Find(granny ? "LeftBoot" : "LeftAnkle").gameObject;
            b.rightBoot = animatorObject.transform.Find(granny ? "RightBoot" : "RightAnkle").gameObject;
        });
        // Only the toddler gets the doll controller.
        if (!granny)
        {
            Make.Add<HauntedDollController>(root, d =>
            {
                d.interactDist = 7f;
                d.dollLayer = Layers.Mask(Layers.Doll);
            });
        }
        player.health = Make.Add<Health>(root, h =>
        {
            h.skinUnlockedText = skinUnlocked;
            h.MaxHealth = 100f;
        });
        player.energy = Make.Add<Energy>(root);
        // The maximum is 100 and starting energy equals it, with a multiplier of 10.
        SetEnergy(player.energy, 100f, 10f);
        player.fallAnimationController = Make.Add<FallAnimationController>(root, f =>
        {
            f.fireEffectDuration = 4f;
            f.tasedEffectDuration = 3f;
            f.macedEffectDuration = 4f;
            f.effectAudioClips.Add(Make.Clip("Tased"));
            f.muscleWeightDefaultValue = 0.3f;
            f.fireMuscleSpring = 50f;
            f.tasedMuscleSpring = 20f;
            f.macedMuscleSpring = 60f;
        });
        player.stunController = Make.Add<StunController>(root, s =>
        {
            s.maxDamage = 50f;
            s.maxStunDuration = 3f;
        });
        player.ragDollEnforcer = Make.Add<RagDollEnforcer>(root, r =>
        {
            r.maxMuscleDistance = 2f;
            r.maxRBDist = 5f;
            r.maxYDepth = -10f;
            r.maxYHeight = 50f;
            r.maxPlayerDist = 100f;
        });
        player.skinnedMeshController = Make.Add<SkinnedMeshController>(root, s => s.insanityEyes = new Material("InsanityEyes"));
        player.skinController = Make.Add<PlayerSkinController>(root, s =>
        {
            s.skinHolder = animatorObject.transform;
            s.pumpkin = pumpkin;
            // Transform.Find with a plain name searches direct children only, so this returns the
            // Head skin mesh, not the Head bone nested under Rig, Hips and Spine.
            s.grannyHead = animatorObject.transform.Find("Head").GetComponent<SkinnedMeshRenderer>();
            s.invisibleHeadGrannyMat = new Material("InvisibleHead");
        });
        player.unpinnedSimulator = Make.Add<UnpinnedSimulator>(root, u =>
        {
            u.maxForce = 300f;
            u.maxUnpin = 1f;
        });
        Make.Add<SpectateScript>(root);
        Make.Add<FallController>(root, f =>
        {
            f.heightThreshold = 3f;
            f.fallTimeThreshold = 1f;
            f.groundLayer = Layers.Mask(Layers.Ground, Layers.Default);
        });
        Make.Add<RagDollAudioImpactController>(root);

        // The granny scripts are added last, because AddGrannyScripts reads player.animator, which
        // is assigned above.
        if (granny)
        {
            AddGrannyScripts(root, player, controller, characterAnimation);
        }
        return root;
    }

    static Muscle MakeMuscle(Transform puppet, Transform bone, Vector3 size, Muscle.Group group, bool isHead)
    {
        // The muscle object is created under the puppet at the bone's world position and placed on
        // the Ragdoll layer.
        GameObject go = Make.Object(bone.name, puppet, bone.position);
        go.layer = Layers.Ragdoll;
        if (isHead)
        {
            go.tag = "Head";
        }
        Make.Add<Rigidbody>(go);
        Make.Add<BoxCollider>(go, c => c.size = size);
        Make.Add<AudioSource>(go, s => s.clip = Make.Clip("RagdollImpact", 0.3f));
        Make.Add<Impact.Triggers.ImpactCollisionTriggerWithCooldown3D>(go);
        // Pairs the physics body with the bone it follows and records its muscle group.
        return new Muscle { transform = go.transform, target = bone, props = new Muscle.Props { group = group } };
    }

    static void AddGrannyScripts(GameObject root, Player player, GameObject controller, CharacterAnimationMeleeDemo characterAnimation)
    {
        // The kick, grab and steroid grab all test against this same mask.
        int visible = Layers.Mask(Layers.Ragdoll, Layers.Player, Layers.Default, Layers.Ground);
        Make.Add<GrannyKickingScript>(root, k =>
        {
            k.kickRange = 2f;
            k.kickForce = 6f;
            k.steelToeKickForce = 12f;
            k.upwardsForce = 3f;
            k.visibleLayer = visible;
        });
        Make.Add<GrannySprintingController>(root, s => s.sprintLerpSpeed = 5f);
        Make.Add<GrannyCannibleController>(root, c =>
        {
            c.grabRange = 2f;
            c.visibleLayer = visible;
            c.toddlerPosition = new Vector3(0, 0, 0.3f);
            c.maxInsanityTimer = 60f;
        });
        // A separate audio source on the root carries the steroid sounds, apart from the
        // controller's footstep source.
        AudioSource breathing = Make.Add<AudioSource>(root);
        Make.Add<SteroidHandler>(root, s =>
        {
            // Keeps the normal controller so it can be swapped back after the steroid controller.
            s.defaultController = player.animator.runtimeAnimatorController;
            s.steroidController = SteroidController();
            s.grabRange = 2f;
            s.punchForce = 10f;
            s.grabLayer = visible;
            s.upwardsForce = 4f;
            s.toddlerPosition = new Vector3(0, 0, 0.3f);
            s.newMaxHealth = 300f;
            s.healthLerpSpeed = 20f;
            s.maxGrabHeight = 1.5f;
            s.source = breathing;
            s.sprintingClip = Make.Clip("SteroidSprinting");
            s.idleBreathingClip = Make.Clip("SteroidBreathing");
            s.steroidThrowClip = Make.Clip("SteroidThrow");
        });
        // The path has movement turned off and a top speed of 3; a destination setter sits beside
        // it on the controller.
        Make.Add<AIPath>(controller, a =>
        {
            a.canMove = false;
            a.maxSpeed = 3f;
        });
        Make.Add<AIDestinationSetter>(controller);
        GrannyAI ai = Make.Add<GrannyAI>(controller, g =>
        {
            g.characterAnimationMeleeDemo = characterAnimation;
            g.maxKickingDist = 0.6f;
            g.movementLerpSpeed = 5f;
            g.maxWeaponSeachDist = 15f;
            g.maxShootDist = 1f;
            g.maxChaseDuration = 5f;
            g.maxYHeightDifferenceToKick = 0.15f;
            g.maxBuffDistance = 15f;
            g.shootingCD = 3f;
        });
        // The lambda has already filled in its settings, so turning the AI on later needs no
        // further setup.
        ai.enabled = false;
    }

    static RuntimeAnimatorController ToddlerController()
    {
        RuntimeAnimatorController c = new RuntimeAnimatorController { name = "ToddlerController" };
        // The toddler's step event fires 0.4 into Forward, and the granny's fires at 0.5.
        c.AddClipEvent("Forward", "OnStep", 0.4f, true);
        return c;
    }

    static RuntimeAnimatorController GrannyController()
    {
        RuntimeAnimatorController c = new RuntimeAnimatorController { name = "GrannyController" };
        c.AddClipEvent("Forward", "OnStep", 0.5f, true);
        c.AddState("KickToddler", "KickingAnimation");
        // The grab clip raises OnGrab, Chomp, BoneCrack and OnRelease at 0.4, 1, 1.3 and 2 along
        // it, in that order.
        c.AddClipEvent("KickToddler", "AddKickingForceToToddler", 0.6f);
        c.AddState("GrabToddler", "GrabbingAnimation");
        c.AddClipEvent("GrabToddler", "OnGrab", 0.4f);
        c.AddClipEvent("GrabToddler", "Chomp", 1f);
        c.AddClipEvent("GrabToddler", "BoneCrack", 1.3f);
        c.AddClipEvent("GrabToddler", "OnRelease", 2f);
        return c;
    }

    static RuntimeAnimatorController SteroidController()
    {
        RuntimeAnimatorController c = new RuntimeAnimatorController { name = "SteroidController" };
        c.AddClipEvent("Forward", "OnStep", 0.4f, true);
        // The state keeps the name KickToddler but plays SteroidGrabAndThrow, and two events share
        // the 0.85 mark.
        c.AddState("KickToddler", "SteroidGrabAndThrow");
        c.AddClipEvent("KickToddler", "OnSteroidGrab", 0.3f);
        c.AddClipEvent("KickToddler", "OnSteroidThrow", 0.7f);
        c.AddClipEvent("KickToddler", "OnSteroidRelease", 0.8f);
        c.AddClipEvent("KickToddler", "AddSteroidThrowForceToToddler", 0.85f);
        c.AddClipEvent("KickToddler", "AddKickingForceToToddler", 0.85f);
        return c;
    }

    /// <summary>
    /// Writes the Player's PlayerType field by name.
    /// </summary>
    static void SetPlayerType(Player player, TaskType type) => Make.Serialized(player, "PlayerType", type);

    static void SetEnergy(Energy energy, float max, float multiplier)
    {
        Make.Serialized(energy, "MaxEnergy", max);
        // Current energy is set to the maximum, so the player starts full.
        Make.Serialized(energy, "PlayersEnergy", max);
        Make.Serialized(energy, "EnergyMultiplier", multiplier);
    }
}
