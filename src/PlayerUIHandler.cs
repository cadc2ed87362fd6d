/*
 * Drives one player's HUD: the interaction hint, current task, task count and keys text, the
 * shared health bars of Granny-type players, and the local throw-power and energy bars. On Start
 * it gathers the bar objects under the menu's HealthBarHolder and asks the server, which needs no
 * authority, for the Granny player IDs. The server broadcasts them so every client renames and
 * activates its bars in order. Health changes take the same path: CmdSyncHealth relays to
 * RpcSyncHealth, which finds the bar whose object name matches the player ID. Each physics tick
 * the local player's bars are refreshed and every red bar eases toward its green bar.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using TMPro;
using RootMotion.Dynamics;

public class PlayerUIHandler : NetworkBehaviour
{
    private Player player;
    public TextMeshProUGUI interactionText;
    public TextMeshProUGUI currentTaskText;
    public TextMeshProUGUI taskTrackerText;
    public TextMeshProUGUI keysText;
    public GameObject playersPowerBar;
    public GameObject playersEnergyBar;

    /// <summary>
    /// Bar objects in hierarchy order; each shown bar's GameObject name is overwritten with its
    /// player ID, and UpdatePlayersHealth uses that name to find it.
    /// </summary>
    private List<GameObject> healthBars = new List<GameObject>();
    private void Start()
    {
        //Finds players within the health bar holder
        PopulateHealthBars();

        // Every instance sends this from its own Start, so each spawned player object makes all
        // clients rebuild their bar assignment.
        CmdUpdateHealthBarNames();

        player = GetComponent<Player>();
    }
    private void PopulateHealthBars()
    {
        // Only direct children of HealthBarHolder are read; the Contains check keeps a repeated
        // call from adding the same bar twice.
        foreach (Transform healthBar in MenuManager.instance.transform.Find("HealthBarHolder"))
        {
            if (!healthBars.Contains(healthBar.gameObject))
            {
                healthBars.Add(healthBar.gameObject);
            }
        }
    }

    [Command(requiresAuthority = false)]
    public void CmdUpdateHealthBarNames()
    {

        //Updates the healthbars for the players
        List<string> playerIDs = new List<string>();
        foreach (var playerKeyValue in GameManager.playersList)
        {
            // Only Granny-type players get bars, in the enumeration order of
            // GameManager.playersList.
            if (!playerIDs.Contains(playerKeyValue.Key) && playerKeyValue.Value.PlayerType == TaskType.Granny)
            {
                playerIDs.Add(playerKeyValue.Key);
            }
        }
        RpcUpdateHealthBarNames(playerIDs);
    }

    [ClientRpc]
    private void RpcUpdateHealthBarNames(List<string> playerIDs)
    {
        //Checks the amount of player healthbars to display
        int activatedHealthBars = 0;
        for (int i = 0; i < healthBars.Count; i++)
        {
            // More bars than IDs ends the loop here; with more IDs than bars the extra IDs are
            // never reached, since the loop is bounded by healthBars.Count.
            if (i >= playerIDs.Count)
            {
                break;
            }

            Player player = GameManager.GetPlayer(playerIDs[i]);
            //If player exists then set the healthbar text to their name, and activate the healthbar
            //Known players fill the bars in order, so one not known yet leaves no gap before the hidden ones
            if (player != null)
            {
                GameObject healthBar = healthBars[activatedHealthBars];
                activatedHealthBars++;
                healthBar.gameObject.SetActive(true);
                // This name is the lookup key UpdatePlayersHealth compares against playersID.
                healthBar.name = playerIDs[i];
                healthBar.transform.GetChild(0).Find("HealthTitleText").GetComponent<TextMeshProUGUI>().text = player.PlayersSteamName;
            }
        }
        //Deactivates the healthbars not to participate int the game
        for (int i = activatedHealthBars; i < healthBars.Count; i++)
        {
            // Example: with 4 bars and 2 IDs of which only one is known, bar 0 is shown and bars 1
            // to 3 are hidden.
            healthBars[i].gameObject.SetActive(false);
        }
    }
    public void ShowText(string newText)
    {
        interactionText.text = newText;
        //re-invokes the clearing of the text
        CancelInvoke(nameof(ResetText));
        // The 0.1 s clear restarts on every call, so the text stays only while ShowText keeps
        // being called faster than that.
        Invoke(nameof(ResetText), .1f);
    }
    public void ShowCurrentTaskText(string newText)
    {
        currentTaskText.text = newText;
    }
    public void UpdateTaskTracker(int current, int max)
    {
        // For example, 3 and 5 shows "3/5".
        taskTrackerText.text = current.ToString() + "/" + max.ToString();
    }
    private void ResetText()
    {
        interactionText.text = "";
    }
    public void UpdatePlayersKeys(int keys)
    {
        keysText.text = "Keys: " + keys.ToString();
    }

    [Command(requiresAuthority = false)]
    public void CmdSyncHealth(string playersID, float health, float maxHealth)
    {
        // The server only relays; every client, the sender included, applies the value through the
        // RPC.
        RpcSyncHealth(playersID, health, maxHealth);
    }
    [ClientRpc]
    private void RpcSyncHealth(string playersID, float health, float maxHealth)
    {
        UpdatePlayersHealth(playersID, health, maxHealth);
    }
    public void UpdatePlayersHealth(string playersID, float health, float maxHealth)
    {
        //Health that is almost zero but still alive is shown as 1
        if (health < .4f && health > 0f)
        {
            health = 1f;
        }

        //Negative health is clamped to 0
        if(health < 0)
        {
            health = 0;
        }

        //Goes through each health bar to find the active one and updates the health
        foreach (var healthBar in healthBars)
        {
            if (healthBar.name == playersID)
            {
                healthBar.transform.GetChild(0).Find("HealthText").GetComponent<TextMeshProUGUI>().text = Mathf.RoundToInt(health).ToString();
                Vector3 localscale = healthBar.transform.GetChild(0).Find("GreenHealthBar").transform.localScale;
                // Bar width is the health fraction; for example, 50 of 200 gives an x scale of
                // 0.25.
                healthBar.transform.GetChild(0).Find("GreenHealthBar").transform.localScale = new Vector3(health / maxHealth, localscale.y, localscale.z);
                break;
            }
        }
    }
    private void FixedUpdate()
    {
        if (player == null)
        {
            return;
        }
        // Only the local player's instance updates the power bar, the energy bar and the red-bar
        // easing.
        if (!player.isLocalPlayer)
        {
            return;
        }
        UpdatePlayersPowerBar();
        UpdatePlayersEnergyBar();

        LerpRedHealthBars();
    }
    public void UpdatePlayersPowerBar()
    {
        float throwPower = player.PlayerHoldableItemController.throwPower;
        // The bar is hidden while no throw is charging.
        if (throwPower <= 0)
        {
            playersPowerBar.SetActive(false);
            return;
        }
        float maxThrowPower = player.PlayerHoldableItemController.maxThrowPower;
        playersPowerBar.SetActive(true);
        Vector3 localscale = playersPowerBar.transform.Find("GreenBar").transform.localScale;
        playersPowerBar.transform.Find("GreenBar").transform.localScale = new Vector3(throwPower / maxThrowPower, localscale.y, localscale.z);
    }
    public void UpdatePlayersEnergyBar()
    {
        float energy = player.energy.PlayersEnergy;
        float maxEnergy = player.energy.MaxEnergy;
        playersEnergyBar.transform.Find("EnergyText").GetComponent<TextMeshProUGUI>().text = Mathf.RoundToInt(energy).ToString();

        Vector3 localscale = playersEnergyBar.transform.Find("EnergyBar").transform.localScale;
        playersEnergyBar.transform.Find("EnergyBar").transform.localScale = new Vector3(energy / maxEnergy, localscale.y, localscale.z);
    }
    private void LerpRedHealthBars()
    {

        foreach (var healthBar in healthBars)
        {
            if (healthBar != null)
            {
                Transform greenBar = healthBar.transform.GetChild(0).transform.Find("GreenHealthBar");
                Transform redBar = healthBar.transform.GetChild(0).transform.Find("RedHealthBar");
                // Each tick the red bar closes deltaTime times 0.8 of its gap to the green bar;
                // with a 0.02 s step that is 1.6 %, so it trails behind after damage.
                float t = Mathf.Lerp(redBar.localScale.x, greenBar.transform.localScale.x, Time.deltaTime * .8f);
                redBar.localScale = new Vector3(t, redBar.localScale.y, redBar.localScale.z);
            }
        }
    }
}
