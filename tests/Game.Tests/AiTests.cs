/*
 * Plays single-player matches against the AI granny and checks her behaviour from outside: her
 * GrannyAI state, the task manager's index, her health and the toddler's puppet state. Each test
 * starts a run with GameRun.SinglePlayer at a level and reads the granny from GameRun.AiGranny. It
 * then advances time with fixed GameHost waits or GameRun.WaitUntil polls, which give up after a
 * timeout. The helpers spawn items through NetworkServer and place the toddler along the granny's
 * facing, which triggers her close-range and ranged reactions.
 */
using Mirror;
using RootMotion.Dynamics;
using UnityEngine;
using Xunit;

public class AiTests
{
    /// <summary>
    /// Looks the component up on every call, so each assertion reads the current AI state.
    /// </summary>
    static GrannyAI Ai(Player granny) => granny.CharacterMeleeDemo.GetComponent<GrannyAI>();

    /// <summary>
    /// Spawns with no rotation and returns the object, so a test can deactivate it later.
    /// </summary>
    static GameObject Spawn(GameObject prefab, Vector3 position)
    {
        GameObject go = Object.Instantiate(prefab, position, Quaternion.identity);
        NetworkServer.Spawn(go);
        return go;
    }

    /// <summary>Puts the toddler's character at the spot in front of the granny.</summary>
    static void InFrontOf(Player granny, Player toddler, float distance)
    {
        // The spot lies distance metres along her forward: for a granny at the origin facing +Z
        // and a distance of 6, it is (0, 0, 6).
        Transform g = granny.CharacterMeleeDemo.transform;
        Vector3 spot = g.position + g.forward * distance;
        toddler.CharacterMeleeDemo.transform.position = spot;
        // The transform and the puppet are both moved, and the puppet is turned to face back along
        // -forward so the two characters face each other.
        toddler.PM.Teleport(spot, Quaternion.LookRotation(-g.forward), true);
        // Runs one frame so the move takes effect before the caller's next check.
        GameHost.Frame();
    }

    [Fact]
    public void AiGrannyWalksToHerTasksAndWinsLikeAPlayer()
    {
        GameRun.SinglePlayer(1);
        Player granny = GameRun.AiGranny;
        // Keeps her first target so the test can check that finishing the task deactivates it.
        Transform first = Ai(granny).currentTaskObject;
        Assert.Equal(GrannyAI.AIState.PURSUETASK, Ai(granny).aiState);

        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 1, 20f);
        Assert.False(first.gameObject.activeSelf);
        GameRun.WaitUntil(() => GameEndManager.instance.isOnEndScreen, 20f);
        // The end screen alone is not enough; the index must equal the task amount, so every task
        // was done.
        Assert.Equal(TaskManager.instance.GrannyTaskAmount, TaskManager.instance.GrannyTaskIndex);
        Assert.Equal("Granny wins!", GameEndManager.instance.whoWonText.text);
        GameRun.NoExceptions();
    }

    [Fact]
    public void HurtAiGrannyFetchesPainKillersThenGoesBackToHerTask()
    {
        GameRun.SinglePlayer(3);
        Player granny = GameRun.AiGranny;
        Spawn(ItemPrefabs.PainKillers, new Vector3(12, 0.1f, 12));
        GameHost.Wait(0.5f);
        Assert.Equal(300f, granny.health.CurrentHealth);

        // 300 minus 150 leaves 150 health, and she keeps tasking.
        granny.health.TakeDamage("", 150f, "", "");
        Assert.Equal(GrannyAI.AIState.PURSUETASK, Ai(granny).aiState);
        // Another 50 leaves 100, and she switches to fetching health, so the switch point lies
        // between 150 and 100.
        granny.health.TakeDamage("", 50f, "", "");
        Assert.Equal(GrannyAI.AIState.PURSUEHEALTH, Ai(granny).aiState);
        GameRun.WaitUntil(() => granny.health.CurrentHealth > 100f, 15f);
        // Exactly 200 means the pack gave back 100.
        Assert.Equal(200f, granny.health.CurrentHealth);
        GameRun.WaitUntil(() => Ai(granny).aiState == GrannyAI.AIState.PURSUETASK, 3f);
    }

    [Fact]
    public void HurtAiGrannyWhoseLastPainKillersLeaveHerBelowTheThresholdGoesBackToHerTask()
    {
        GameRun.SinglePlayer(3);
        Player granny = GameRun.AiGranny;
        // 300 minus 200 leaves 100; the wait for 200 means she has used the first pack.
        granny.health.TakeDamage("", 200f, "", "");
        GameRun.WaitUntil(() => granny.health.CurrentHealth == 200f, 15f);
        // 200 minus 170 leaves 30, and the wait for 130 is the second pack's 100. She ends still
        // hurt, with nothing left to fetch.
        granny.health.TakeDamage("", 170f, "", "");
        GameRun.WaitUntil(() => granny.health.CurrentHealth == 130f, 20f);
        // Her hips at the moment she heals mark the pack spot; moving 5 m away from it shows she
        // has left.
        Vector3 pack = granny.Hips.position;
        GameRun.WaitUntil(() => Vector3.Distance(pack, granny.Hips.position) > 5f, 10f);
        Assert.Equal(GrannyAI.AIState.PURSUETASK, Ai(granny).aiState);
    }

    [Fact]
    public void AiGrannyGivesUpBootsThatAreGoneAndGoesBackToTasking()
    {
        GameRun.SinglePlayer(3);
        Player granny = GameRun.AiGranny;
        // Two tasks done puts her mid-level, walking between tasks.
        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 2, 30f);
        GameObject boots = Spawn(ItemPrefabs.SteelToeBoots, new Vector3(8, 0.15f, 11));
        GameRun.WaitUntil(() => Ai(granny).aiState == GrannyAI.AIState.PURSUEBUFF, 2f);
        // Removing the boots while she heads for them must end the buff chase within 2 seconds.
        boots.SetActive(false);
        GameRun.WaitUntil(() => Ai(granny).aiState == GrannyAI.AIState.PURSUETASK, 2f);
    }

    [Fact]
    public void AiGrannyPicksUpAShootableAndTasesTheToddler()
    {
        Player toddler = GameRun.SinglePlayer(3);
        Player granny = GameRun.AiGranny;
        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 2, 30f);
        Transform hand = granny.HoldableItemManager.rightHand;
        // The taser lands 6 m to her right and 0.7 m below her hips, near the floor.
        Spawn(ItemPrefabs.Taser, granny.Hips.position + granny.CharacterMeleeDemo.transform.right * 6f - Vector3.up * 0.7f);
        GameHost.Wait(1.1f);
        Assert.Equal(GrannyAI.AIState.PURSUEWEAPON, Ai(granny).aiState);
        // One child under the right hand means she is holding the taser.
        GameRun.WaitUntil(() => hand.childCount == 1, 10f);
        ShootableItem taser = hand.GetChild(0).GetComponent<ShootableItem>();

        GameHost.Wait(4.5f);
        // At 6 m straight ahead the toddler is too far for a kick, so she has to shoot.
        InFrontOf(granny, toddler, 6f);
        GameRun.WaitUntil(() => Ai(granny).aiState == GrannyAI.AIState.SHOOT, 2f);
        GameRun.WaitUntil(() => toddler.puppet.state != BehaviourPuppet.State.Puppet, 8f);
        // Two rounds left matches the count after one player shot in the item tests, so she fired
        // once.
        Assert.Equal(2, taser.ammo);
    }

    [Fact]
    public void AiGrannyKicksTheToddlerEachTimeHeComesClose()
    {
        Player toddler = GameRun.SinglePlayer(3);
        Player granny = GameRun.AiGranny;
        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 2, 30f);
        for (int kick = 0; kick < 2; kick++)
        {
            // Waits 5 seconds before each placement so that every kick starts from a fresh
            // approach.
            GameHost.Wait(5f);
            InFrontOf(granny, toddler, 1.2f);
            Vector3 before = toddler.Hips.position;
            GameRun.WaitUntil(() => toddler.puppet.state == BehaviourPuppet.State.Unpinned, 3f);
            GameHost.Wait(1f);
            // The hips must travel more than 3 m within a second of the unpin.
            Assert.True(Vector3.Distance(before, toddler.Hips.position) > 3f, "the kick sends the toddler flying");
            // The next round begins only after the kick flag clears.
            GameRun.WaitUntil(() => !granny.animator.GetBool("KickToddler"), 4f);
        }
    }

    [Fact]
    public void AiGrannyWhoKicksWhileWaitingForTheCookiesStillTurnsOffTheOven()
    {
        Player toddler = GameRun.SinglePlayer(4);
        Player granny = GameRun.AiGranny;
        // Index 6 is the point in the level 4 run that this test uses for the cookie wait.
        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 6, 60f);
        GameHost.Wait(2f);
        InFrontOf(granny, toddler, 1.2f);
        GameRun.WaitUntil(() => toddler.puppet.state == BehaviourPuppet.State.Unpinned, 3f);
        // The kick must not advance or skip her current task.
        Assert.Equal(6, TaskManager.instance.GrannyTaskIndex);
        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 8, 40f);
        // Reaching index 8 with the oven text hidden shows the oven task still completed.
        Assert.False(HalloweenLevel4Controller.instance.ovenText.gameObject.activeSelf);
        GameRun.NoExceptions();
    }

    [Fact]
    public void AiGrannyThatHasNotMovedForAboutFortySecondsIsPutBackAtHerStart()
    {
        GameRun.SinglePlayer(3);
        Player granny = GameRun.AiGranny;
        GameRun.WaitUntil(() => TaskManager.instance.GrannyTaskIndex == 2, 30f);
        GameHost.Wait(1f);
        Vector3 idle = granny.CharacterMeleeDemo.transform.position;
        // She has to be idle away from her start, or the final check would pass without a reset.
        Assert.True(Vector3.Distance(idle, granny.StartPos) > 2f);

        GameHost.Wait(35f);
        // After 35 more seconds she is still within 0.1 m, so nothing has moved her yet.
        Assert.True(Vector3.Distance(idle, granny.CharacterMeleeDemo.transform.position) < 0.1f);
        // The reset lands within the next 20 seconds, which puts it roughly 35 to 55 seconds after
        // she stops.
        GameRun.WaitUntil(() => Vector3.Distance(granny.CharacterMeleeDemo.transform.position, granny.StartPos) < 0.5f, 20f);
    }

    [Fact]
    public void AiGrannyStartsAReplayWithTheThreeHundredHealthOfTheFirstRound()
    {
        Player toddler = GameRun.SinglePlayer(1);
        Player granny = GameRun.AiGranny;
        // Leaves her at 250 before the round ends.
        granny.health.TakeDamage(toddler.name, 50f, "", "");
        // The 1000 damage kills the toddler and ends the round.
        toddler.health.TakeDamage(granny.name, 1000f, "", "");
        GameHost.Frame();
        GameHost.Click("ReplayButton");
        GameHost.Wait(1f);

        // The replay restores the full 300 rather than carrying over 250, and the HUD text shows
        // the same value.
        Assert.Equal(300f, granny.health.MaxHealth);
        Assert.Equal(300f, granny.health.CurrentHealth);
        Assert.Equal("300", GameObject.Find("HealthText").GetComponent<TMPro.TextMeshProUGUI>().text);
    }
}
