/*
 * Runs one networked player character whose body is driven by a physics puppet. It covers
 * registration, name sync, replay reset, stun effects, kick camera, escape and chat. Each Cmd
 * method runs on the server and relays to a ClientRpc. That RPC looks up the target through
 * GameManager.GetPlayer and acts on that instance, so a player can change another player's state.
 * Timed recovery uses Invoke: OnReplayGame unfreezes through ResetFreeze after one second, and
 * stuns restore movement through ResetMovement after five seconds or on regaining balance.
 * GameManager.playersList is the shared state used for lantern reset, name resync and the escape
 * end check.
 */
using Mirror;
using RootMotion.Demos;
using RootMotion.Dynamics;
using UnityEngine.SceneManagement;
using UnityEngine;

public class Player : NetworkBehaviour
{
    
    /// <summary>
    /// Role switch: Granny loses jump and crouch, and a Toddler has its key value zeroed on replay
    /// and counts toward the escape end condition.
    /// </summary>
    [field:SerializeField] public TaskType PlayerType { get; private set; }

    public UserControlThirdPerson UCTP;

    //puppet
    public PuppetMaster PM;
    public BehaviourPuppet puppet;
    public BehaviourFall fall;

    /// <summary>
    /// Reads the first muscle's target, which is also what ResetCamera points the camera at.
    /// </summary>
    public Transform Hips => PM.muscles[0].target;

    public CharacterMeleeDemo CharacterMeleeDemo;

    public CharacterAnimationMeleeDemo CharacterAnimationMeleeDemo;

    public Animator animator;

    public Camera cam;

    public RootMotion.CameraController cameraController;

    public HoldableItemManager HoldableItemManager;

    public PlayerHoldableItemController PlayerHoldableItemController;
    public FootStepAudioController footStepAudioController;

    public ChestAndDoorController chestAndDoorController;

    public PlayerUIHandler UIHandler;

    public BuffController buffController;

    public Health health;

    public Energy energy;

    public FallAnimationController fallAnimationController;

    public StunController stunController;

    public RagDollEnforcer ragDollEnforcer;

    public SkinnedMeshController skinnedMeshController;

    public PlayerSkinController skinController;

    /// <summary>
    /// Captured once in Start from the character's position; OnReplayGame teleports back to it.
    /// </summary>
    public Vector3 StartPos { get; set; }

    public string PlayersSteamName { get; private set; }

    public UnpinnedSimulator unpinnedSimulator;

    /// <summary>
    /// False when UCTP is unassigned rather than throwing.
    /// </summary>
    public bool IsAI => UCTP != null && UCTP.isAI;

    /// <summary>
    /// Set by RpcEscape and cleared on replay; the server reads it across all Toddlers to decide
    /// whether the game ends.
    /// </summary>
    public bool HasEscaped { get; set; }

    private void Start()
    {
        // Registered under its network id so later RPC lookups can find this instance.
        GameManager.RegisterPlayer(GetComponent<NetworkIdentity>().netId.ToString(), this);

        // Regaining balance after being knocked over calls ResetMovement, which may restore
        // control before the FreezePlayer timer fires.
        puppet.onRegainBalance.unityEvent.AddListener(OnRegainBalance);
        SetPlayerSpecificValues();

        StartPos = CharacterMeleeDemo.transform.position;

        // Only the local player sends its own name and subscribes to replay, so OnReplayGame is
        // driven from the local instance.
        if (isLocalPlayer)
        {
            GenericAudioPlayer.instance.GetComponent<AudioSource>().Play();

            PlayersSteamName = GSimSteamLobby.instance.SteamUserName;
            CmdSetName(name, PlayersSteamName);

            GameEndManager.instance.onGameReplay.AddListener(OnReplayGame);
        }
        // In single player the Granny instance is given a fixed display name through the same sync
        // path.
        if (SinglePlayerManager.instance.IsSinglePlayer && PlayerType == TaskType.Granny) //set the server side name for single player
        {
            PlayersSteamName = "Granny's Health";
            CmdSetName(name, PlayersSteamName);
        }

        SetUCTPKeyBindings();
    }

    public void SetUCTPKeyBindings()
    {
        UCTP.SetKeyBindings(KeyBindings.CrouchKey, KeyBindings.JumpKey);
    }

    /// <summary>
    /// Disables input, movement and camera control and frees the cursor.
    /// </summary>
    public void OnEndGame()
    {
        UCTP.enabled = false;
        CharacterMeleeDemo.enabled = false;
        cameraController.enabled = false;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// Replay freezes physics, forces the puppet alive, teleports to StartPos, then schedules
    /// ResetFreeze one second later; CancelInvoke keeps a second replay from stacking timers.
    /// </summary>
    public void OnReplayGame()
    {
        if (isLocalPlayer)
        {
            cameraController.enabled = true;
        }

        HasEscaped = false;

        // Kinematic root and disabled muscle colliders stay this way until ResetFreeze re-enables
        // them.
        CharacterMeleeDemo.GetComponent<Rigidbody>().isKinematic = true;
        foreach (var bone in PM.muscles)
        {
            bone.transform.GetComponent<Collider>().enabled = false;
        }

        PM.enabled = true;
        PM.state = PuppetMaster.State.Alive;

        

        UCTP.enabled = false;
        CharacterMeleeDemo.enabled = false;



        CharacterMeleeDemo.transform.position = StartPos;
        PM.Teleport(StartPos, Quaternion.identity, false);
        puppet.Reset(StartPos, Quaternion.identity);

        if (PlayerType == TaskType.Toddler)
        {
            chestAndDoorController.SetKeyValue(0);
        }

        // Only the server instance starts the lantern reset, which then reaches every client.
        if (isServer)
        {
            CmdResetLanterns();
        }

        // The camera controller is left disabled here; ResetMovement is what enables it again.
        cameraController.enabled = false;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        health.OnReplayGame();
        stunController.OnReplay();

        CancelInvoke("ResetFreeze");
        Invoke("ResetFreeze", 1);
    }

    [Command(requiresAuthority = false)]
    void CmdResetLanterns()
    {
        RpcResetAllLanterns();
    }

    [ClientRpc]
    void RpcResetAllLanterns()
    {
        // Every client clears the lantern flag on every Granny's animator, skipping null entries.
        foreach (var player in GameManager.playersList)
        {
            if (player.Value != null && player.Value.PlayerType == TaskType.Granny)
            {
                player.Value.animator.SetBool("IsHoldingLantern", false);
            }
        }
    }

    /// <summary>
    /// Reverses the freeze from OnReplayGame in the opposite order, restoring control before
    /// physics.
    /// </summary>
    void ResetFreeze()
    {
        PM.enabled = true;
        PM.state = PuppetMaster.State.Alive;

        UCTP.enabled = true;
        CharacterMeleeDemo.enabled = true;

        CharacterMeleeDemo.GetComponent<Rigidbody>().isKinematic = false;
        foreach (var bone in PM.muscles)
        {
            bone.transform.GetComponent<Collider>().enabled = true;
        }
    }

    /// <summary>
    /// Before broadcasting the new name, the server resends every registered player's current name.
    /// For example, with players A and B, clients receive names for A and B, then RpcSetName for
    /// the sender.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdSetName(string playerID, string steamName)
    {        
        foreach (var player in GameManager.playersList)
        {
            if (player.Value != null)
            {
                ServerSetSteamNames(player.Key, player.Value.PlayersSteamName);
            }
        }
        RpcSetName(playerID, steamName);
    }

    [ClientRpc]
    void RpcSetName(string playerID, string steamName)
    {
        var player = GameManager.GetPlayer(playerID);
        if (player == null)
        {
            return;
        }        
        player.PlayersSteamName = steamName;
        // Only on a server instance is the health bar name refresh requested.
        if (player.isServer)
        {
            player.UIHandler.CmdUpdateHealthBarNames();
        }
    }

    [ClientRpc]
    void ServerSetSteamNames(string playerID, string steamName)
    {
        var player = GameManager.GetPlayer(playerID);
        if (player == null)
        {
            return;
        }
        player.PlayersSteamName = steamName;
    }
        

    void SetPlayerSpecificValues()
    {
        if(PlayerType == TaskType.Granny)
        {
            UCTP.canJump = false;
            UCTP.canCrouch = false;
        }
    }

    /// <summary>
    /// True only while the puppet is in the Puppet state; unpinned or any other state counts as
    /// unable.
    /// </summary>
    public bool IsPlayerAble()
    {
        bool ableToMove = true;
        if (puppet.state != BehaviourPuppet.State.Puppet) //currently stunned
        {
            ableToMove = false;
        }
        return ableToMove;
    }

    /// <summary>
    /// Moves the camera to the character's "KickCamPosition" child for 1.2 seconds; it does nothing
    /// for remote players or when that child is missing.
    /// </summary>
    public void SetCamToKickPosition()
    {
        if (!isLocalPlayer) return;

        var camPos = CharacterMeleeDemo.transform.Find("KickCamPosition");
        if (camPos == null)
        {
            return;
        }

        cameraController.enabled = false;
        cam.transform.SetParent(camPos);
        cam.transform.position = camPos.position;
        cam.transform.rotation = camPos.rotation;
        CancelInvoke("ResetCamera");
        Invoke("ResetCamera", 1.2f);
    }

    void ResetCamera()
    {
        // Re-targets the hips and reparents the camera to this object before re-enabling the
        // controller.
        cameraController.target = PM.muscles[0].target;
        cam.transform.SetParent(this.transform);
        cameraController.enabled = true;
    }

    /// <summary>
    /// Restarting the timer means a second freeze at 3 seconds pushes the unlock from 5 to 8
    /// seconds.
    /// </summary>
    public void FreezePlayer()
    {
        UCTP.canMove = false;
        CancelInvoke("ResetMovement");
        Invoke("ResetMovement", 5);
    }

    /// <summary>
    /// Reached from the timer or from regaining balance, whichever is first; dead players and the
    /// end screen are skipped so control is not restored there.
    /// </summary>
    public void ResetMovement()
    {
        //make sure we dont reset movement on death players
        if(health.IsDead)
        {
            return;
        }
        if (GameEndManager.instance.isOnEndScreen)
        {
            return;
        }

        //put the animator back to default on replay
        if (animator.transform.parent != CharacterAnimationMeleeDemo.transform)
        {
            animator.transform.SetParent(CharacterAnimationMeleeDemo.transform);

            animator.transform.position = CharacterAnimationMeleeDemo.transform.position;
            animator.transform.localEulerAngles = Vector3.zero;
        }
        
        UCTP.canMove = true;
        UCTP.enabled = true;

        CharacterMeleeDemo.enabled = true;
        cameraController.enabled = true;
        // Clears both stun flags; the OnFire animation flag is not cleared here.
        animator.SetBool("IsTased", false);
        animator.SetBool("IsMaced", false);
    }

    public void OnRegainBalance()
    {
        ResetMovement();
    }

    /// <summary>
    /// Effect names are relayed as strings; any name other than the three handled is ignored by the
    /// RPC.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdSetPlayerEffect(string playerID, string effect)
    {
        RpcSetPlayerEffect(playerID, effect);
    }

    [ClientRpc]
    void RpcSetPlayerEffect(string playerID, string effect)
    {
        var player = GameManager.GetPlayer(playerID);
        if (player == null)
        {
            return;
        }
        if (effect == "Tased")
        {
            player.OnTased();
        }
        else if (effect == "Maced")
        {
            player.OnMaced();
        }
        else if (effect == "OnFire")
        {
            player.OnFire();
        }

    }

    void OnTased()
    {
        // If the fall behaviour is already in this state, the hit is ignored, so repeated tasing
        // does not restart the freeze timer.
        if (fallAnimationController.FallBehaviour.stateName != "Tased")
        {
            puppet.SetState(BehaviourPuppet.State.Unpinned);
            GenericAudioPlayer.instance.PlayAudioAtPosition(CharacterMeleeDemo.transform.position, "ToddlerHurt");
            fallAnimationController.SetFallAnimation("IsTased");
            FreezePlayer();
        }
    }

    /// <summary>
    /// Same sequence as OnTased, keyed on the maced state and animation flag.
    /// </summary>
    void OnMaced()
    {
        if (fallAnimationController.FallBehaviour.stateName != "Maced")
        {
            puppet.SetState(BehaviourPuppet.State.Unpinned);
            GenericAudioPlayer.instance.PlayAudioAtPosition(CharacterMeleeDemo.transform.position, "ToddlerHurt");
            fallAnimationController.SetFallAnimation("IsMaced");
            FreezePlayer();
        }
    }

    /// <summary>
    /// Same sequence as OnTased, keyed on the fire state and animation flag.
    /// </summary>
    void OnFire()
    {
        if (fallAnimationController.FallBehaviour.stateName != "OnFire")
        {
            puppet.SetState(BehaviourPuppet.State.Unpinned);
            GenericAudioPlayer.instance.PlayAudioAtPosition(CharacterMeleeDemo.transform.position, "ToddlerHurt");
            fallAnimationController.SetFallAnimation("OnFire");
            FreezePlayer();
        }
    }

    /// <summary>
    /// The GameObject name is sent as the player ID.
    /// </summary>
    public void Escape()
    {
        CmdEscape(name);
    }

    [Command(requiresAuthority = false)]
    public void CmdEscape(string playerID)
    {
        RpcEscape(playerID);
    }

    [ClientRpc]
    public void RpcEscape(string playerID)
    {
        var player = GameManager.GetPlayer(playerID);
        if (player == null)
        {
            return;
        }
        // On every client the escaped player is marked, its puppet set dead and its skins hidden.
        player.HasEscaped = true;
        player.PM.state = PuppetMaster.State.Dead;

        player.skinnedMeshController.DisableSkins();

        //check if game should end

        if (isServer)
        {
            bool shouldEndGame = true;
            foreach (var item in GameManager.playersList)
            {
                if (item.Value.PlayerType == TaskType.Toddler && !item.Value.HasEscaped)
                {
                    shouldEndGame = false;
                    break;
                }
            }

            if (shouldEndGame)
            {
                GameEndManager.instance.CmdOnGameEnded(TaskType.Toddler);
            }
        }
    }

    /// <summary>
    /// Chat goes through the server so every client's Chat instance receives it.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdSendChat(string senderName, string message)
    {
        RpcSendChat(senderName, message);
    }

    [ClientRpc]
    void RpcSendChat(string senderName, string message)
    {
        Chat.instance.RecieveText(senderName, message);
    }
}
