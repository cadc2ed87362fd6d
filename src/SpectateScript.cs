/*
 * Once the local player is dead or escaped, lets them cycle the camera through players still alive
 * and not escaped, using the bound right and left keys. Update shows or hides the spectate panel
 * each frame and keeps a living, active player's camera on their own hips.
 * SpectateDifferentCharacter wraps the index and retargets the camera with a toddler or granny
 * offset. Replay restores the offset saved at start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RootMotion;

public class SpectateScript : MonoBehaviour
{
    private Player player;
    private int characterIndex;
    private RootMotion.CameraController cameraController;
    private Transform spectateCanvas;

    private Vector3 defaultPos;

    void Start()
    {
        player = GetComponent<Player>();
        cameraController = GetComponent<Player>().cam.GetComponent<RootMotion.CameraController>();

        spectateCanvas = transform.Find("Canvas").Find("SpectateHolder");

        var nextPlayerText = spectateCanvas.Find("NextPlayerButton").GetComponent<TextMeshProUGUI>();
        nextPlayerText.text = $"Press \"{KeyBindings.RightKey}\" to spectate the next player";

        var previousPlayerText = spectateCanvas.Find("PreviousPlayer").GetComponent<TextMeshProUGUI>();
        previousPlayerText.text = $"Press \"{KeyBindings.LeftKey}\" to spectate the previous player";

        // Saved so OnReplay can undo the per-target offsets set while spectating.
        defaultPos = cameraController.offset;

        if (player.isLocalPlayer)
        {
            GameEndManager.instance.onGameReplay.AddListener(OnReplay);
        }
    }

    void OnReplay()
    {
        if (cameraController != null)
            cameraController.offset = defaultPos;
    }

    void Update()
    {
        if (player == null)
            return;

        if (player.isLocalPlayer == false)
            return;

        if (GameEndManager.instance.isOnEndScreen)
        {
            spectateCanvas.gameObject.SetActive(false);
            return;
        }

        if (player.health.IsDead)
        {
            if (!spectateCanvas.gameObject.activeInHierarchy)
                spectateCanvas.gameObject.SetActive(true);
        }
        else if (spectateCanvas.gameObject.activeInHierarchy)
        {
            spectateCanvas.gameObject.SetActive(false);
        }

        // Escaped players see the panel too, because the check above hides it for anyone not dead.
        if (player.HasEscaped && !spectateCanvas.gameObject.activeInHierarchy)
        {
            spectateCanvas.gameObject.SetActive(true);
        }

        // A player still in play stays on their own hips and can't switch targets.
        if (player.health.CurrentHealth > 0)
        {
            if (!player.HasEscaped && !player.health.IsDead)
            {
                if (player.cameraController.target != player.Hips.transform)
                {
                    player.cameraController.target = player.Hips.transform;
                }

                return;
            }
        }

        if (Input.GetKeyUp(KeyBindings.RightKey))
        {
            characterIndex++;
            SpectateDifferentCharacter();
        }
        else if (Input.GetKeyUp(KeyBindings.LeftKey))
        {
            characterIndex--;
            SpectateDifferentCharacter();
        }
    }

    /// <summary>
    /// Counts eligible players, wraps the index and then takes that position from a list built in
    /// the same order. With three eligible players, 3 wraps to 0 and -1 to 2. With none, -1 stays
    /// -1, no target is found and the index resets to 0 without moving the camera.
    /// </summary>
    private void SpectateDifferentCharacter()
    {
        int playersAlive = 0;
        foreach (var p in GameManager.playersList)
        {
            if (!p.Value.health.IsDead && !p.Value.HasEscaped)
                playersAlive++;
        }

        if (characterIndex < 0)
        {
            characterIndex = playersAlive - 1;
        }

        if (characterIndex >= playersAlive)
        {
            characterIndex = 0;
        }

        var list = new System.Collections.Generic.List<Player>();

        foreach (var p in GameManager.playersList)
        {
            if (!p.Value.health.IsDead && !p.Value.HasEscaped)
            {
                list.Add(p.Value);
            }
        }

        Player targetPlayer = null;

        for (int i = 0; i < list.Count; i++)
        {
            if (characterIndex == i)
            {
                targetPlayer = list[i];
                break;
            }
        }

        if (targetPlayer == null)
        {
            characterIndex = 0;
            return;
        }

        // Other player types keep the previous offset.
        if (targetPlayer.PlayerType == TaskType.Toddler)
        {
            cameraController.offset = new Vector3(0.3f, 0.73f, 0);
        }
        else if (targetPlayer.PlayerType == TaskType.Granny)
        {
            cameraController.offset = new Vector3(0.7f, 1.5f, 0f);
        }

        cameraController.rotationSpace = targetPlayer.transform;
        cameraController.target = targetPlayer.Hips.transform;
    }
}
