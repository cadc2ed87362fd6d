/*
 * Exercises the characters, mostly as the single-player toddler with the AI granny held still, and
 * sometimes as a lobby granny against a remote toddler. Spawn, Place and PickUp set up a scene: an
 * item is built and spawned on the server, a character is teleported, and the local player walks
 * to the item and presses interact. ThrowAtGrannysHead and Sounds build on these for the hit, kick
 * and sound tests. SoundsPlayed reads the text a console command adds to GameRun.Output.
 */
using System.Linq;
using Mirror;
using RootMotion.Dynamics;
using UnityEngine;
using Xunit;

/// <summary>
/// The players' jobs in the level scenes: health, energy and sprint, falls and resets, the granny's
/// kick, spectating, skins and sounds.
/// </summary>
public class PlayerTests
{
    /// <summary>A lobby match of level 1 hosted as the granny, against a member's toddler.</summary>
    static Player GrannyMatch(out Player toddler)
    {
        Player granny = GameRun.LobbyMatch(1, "Granny", "Friend Toddler");
        toddler = GameRun.Remote(TaskType.Toddler);
        return granny;
    }

    static GameObject Spawn(GameObject prefab, Vector3 at)
    {
        GameObject go = null;
        // go is assigned inside the lambda so the object EngineLoop.Build creates can be returned,
        // and the next frame lets the spawn take effect.
        EngineLoop.Build(() => NetworkServer.Spawn(go = Object.Instantiate(prefab, at, Quaternion.identity)));
        GameHost.Frame();
        return go;
    }

    /// <summary>The single-player granny, her AI stopped so that she stays where a test puts her.</summary>
    static Player StillGranny()
    {
        Player granny = GameRun.AiGranny;
        // Disables the GrannyAI component and sets _v to zero.
        granny.CharacterMeleeDemo.GetComponent<GrannyAI>().enabled = false;
        granny.UCTP._v = 0f;
        return granny;
    }

    /// <summary>
    /// Teleports through PM, turning the character by yaw around the vertical axis only.
    /// </summary>
    static void Place(Player p, Vector3 at, float yaw = 0f) => p.PM.Teleport(at, Quaternion.Euler(0, yaw, 0), true);

    /// <summary>Puts the item in front of the local player, walks up to it and presses the interact key.</summary>
    static GameObject PickUp(GameObject prefab)
    {
        Transform c = GameManager.GetLocalPlayer().CharacterMeleeDemo.transform;
        // The item appears one unit ahead of the character and 0.3 units up, close enough to walk
        // to.
        GameObject item = Spawn(prefab, c.position + c.forward + Vector3.up * 0.3f);
        GameHost.GoTo(item.name);
        GameHost.Press(KeyCode.E);
        return item;
    }

    /// <summary>The single-player toddler picks up the item and throws it over the still granny's head,
    /// aimed so that the arc meets her head. The prefab is read once the game has started and built it.</summary>
    static ThrowableObject ThrowAtGrannysHead(System.Func<GameObject> prefab, out Player granny)
    {
        Player toddler = GameRun.SinglePlayer(1);
        Player target = granny = StillGranny();
        // The two stand six units apart along z, and yaw 0 faces the toddler toward the granny.
        Place(granny, new Vector3(-12, 0.05f, 17));
        Place(toddler, new Vector3(-12, 0.05f, 11));
        ThrowableObject item = PickUp(prefab()).GetComponent<ThrowableObject>();
        // The camera is aimed 1.2 units above muscle 2 so the thrown arc meets her head.
        toddler.cam.transform.LookAt(granny.PM.muscles[2].transform.position + Vector3.up * 1.2f);
        GameHost.Hold(KeyCode.Mouse0, 0.5f);
        // The hit is marked by her puppet leaving the Puppet state, waited for up to a second.
        GameRun.WaitUntil(() => target.puppet.state != BehaviourPuppet.State.Puppet, 1f);
        return item;
    }

    /// <summary>The clips that the pooled sound sources play, with where they play.</summary>
    static (string clip, Vector3 at)[] Sounds() => GenericAudioPlayer.instance.transform.Cast<Transform>()
        .Select(t => t.GetComponent<AudioSource>()).Where(a => a.isPlaying).Select(a => (a.lastPlayed.name, a.transform.position)).ToArray();

    [Fact]
    public void RockOnTheGrannysHeadCountsDoubleAndStunsHer()
    {
        ThrowableObject rock = ThrowAtGrannysHead(() => ItemPrefabs.Rock, out Player granny);

        // A head hit takes twice the rock's Damage: with a Damage of 10, health would go from 300
        // to 280.
        Assert.Equal(300f - 2f * rock.Damage, granny.health.CurrentHealth, 3);
        Assert.Equal(PuppetMaster.State.Dead, granny.PM.state);
        Assert.Equal(BehaviourPuppet.State.Unpinned, granny.puppet.state);
        // Three seconds later the granny is alive again and back in Puppet state.
        GameHost.Wait(3f);
        Assert.Equal(PuppetMaster.State.Alive, granny.PM.state);
        Assert.Equal(BehaviourPuppet.State.Puppet, granny.puppet.state);
        GameRun.NoExceptions();
    }

    [Theory]
    [InlineData(true, "Grandson wins!")]
    [InlineData(false, "Granny wins!")]
    public void DeathEndsTheMatchForTheOtherSide(bool grannyDies, string winner)
    {
        Player granny = GrannyMatch(out Player toddler);
        Player victim = grannyDies ? granny : toddler;
        // 150 damage kills either side, and it is credited to the player on the other side.
        victim.health.TakeDamage(grannyDies ? toddler.name : granny.name, 150f, "", "");
        GameHost.Frame();

        Assert.True(victim.health.IsDead);
        Assert.Equal(PuppetMaster.State.Dead, victim.PM.state);
        Assert.True(GameEndManager.instance.isOnEndScreen);
        Assert.Equal(winner, GameEndManager.instance.whoWonText.text);
    }

    [Fact]
    public void PainKillersHealTheGrannyUpToHerMaximumAfterAReplayToo()
    {
        Player granny = GrannyMatch(out Player toddler);
        // The toddler is killed to end the round, then the replay runs and six seconds pass before
        // the granny is hurt.
        toddler.health.TakeDamage(granny.name, 150f, "", "");
        GameHost.Frame();
        GameHost.Click("ReplayButton");
        GameHost.Wait(6f);
        // After 30 damage, the pills bring health back to the maximum of 100 and no higher.
        granny.health.TakeDamage(toddler.name, 30f, "", "");

        GameObject pills = PickUp(ItemPrefabs.PainKillers);
        Assert.False(pills.activeSelf);
        Assert.Equal(100f, granny.health.MaxHealth);
        Assert.Equal(100f, granny.health.CurrentHealth);
        GameRun.NoExceptions();
    }

    [Fact]
    public void ThrowCostsEnergyThatComesBackAndSprintEasesTheFloats()
    {
        Player granny = GrannyMatch(out _);
        Rigidbody body = granny.CharacterMeleeDemo.GetComponent<Rigidbody>();
        PickUp(ItemPrefabs.Rock);
        GameHost.Hold(KeyCode.Mouse0, 1f);
        // One second of throwing leaves energy between 80 and 86, and two seconds later it is back
        // at 100.
        Assert.InRange(granny.energy.PlayersEnergy, 80f, 86f);
        GameHost.Wait(2f);
        Assert.Equal(100f, granny.energy.PlayersEnergy);

        // Yawing the camera 180 makes W walk along negative z.
        granny.cam.transform.rotation = Quaternion.Euler(0, 180, 0);
        Input.SetKey(KeyCode.W, true);
        GameHost.Wait(0.5f);
        // Half a second of walking sets the reference speed for the sprint check.
        float walk = body.velocity.magnitude;
        Input.SetKey(KeyCode.LeftShift, true);
        GameHost.Wait(1f);
        // After a second of sprint, Sprint nears 1, SprintMultiplier nears 2, and speed passes 1.8
        // times the walk; a second after release both fall back near 0 and 1.
        Assert.InRange(granny.animator.GetFloat("Sprint"), 0.9f, 1f);
        Assert.InRange(granny.animator.GetFloat("SprintMultiplier"), 1.9f, 2f);
        Assert.True(body.velocity.magnitude > walk * 1.8f);
        Input.SetKey(KeyCode.LeftShift, false);
        Input.SetKey(KeyCode.W, false);
        GameHost.Wait(1f);
        Assert.InRange(granny.animator.GetFloat("Sprint"), 0f, 0.05f);
        Assert.InRange(granny.animator.GetFloat("SprintMultiplier"), 1f, 1.05f);
    }

    [Fact]
    public void ToddlerHeldHighForASecondFallsOver()
    {
        Player toddler = GameRun.SinglePlayer(1);
        // a shorter hop first: landing starts the count again
        Place(toddler, new Vector3(0, 10, 0));
        // 0.6 seconds up is short of the second, 0.2 on the ground restarts the count, and 0.9
        // seconds up still leaves the toddler a puppet; the fall must come within 0.3 more while
        // it is still above y = 2.
        GameHost.Wait(0.6f);
        Place(toddler, new Vector3(0, 0.05f, 0));
        GameHost.Wait(0.2f);
        Place(toddler, new Vector3(0, 10, 0));
        GameHost.Wait(0.9f);
        Assert.Equal(BehaviourPuppet.State.Puppet, toddler.puppet.state);
        GameRun.WaitUntil(() => toddler.puppet.state == BehaviourPuppet.State.Unpinned, 0.3f);
        Assert.True(toddler.CharacterMeleeDemo.transform.position.y > 2f);
    }

    [Fact]
    public void OutOfBoundsToddlerGoesToTheResetPointNearestItsHips()
    {
        Player toddler = GameRun.SinglePlayer(1);
        // Far below the ground; within 0.3 seconds the toddler is moved to (14, 0.05, 14), the
        // reset point nearest hips that started at x 10, z 12.
        Place(toddler, new Vector3(10, -12, 12));
        GameHost.Wait(0.3f);
        Assert.Equal(new Vector3(14, 0.05f, 14), toddler.CharacterMeleeDemo.transform.position);
    }

    [Fact]
    public void PuppetDownForTwelveSecondsIsResetAndGetsUpAgain()
    {
        Player toddler = GameRun.SinglePlayer(1);
        StillGranny();
        Place(toddler, new Vector3(10, 0.05f, 6));
        // canGetUp false keeps the unpinned puppet on the ground.
        toddler.puppet.canGetUp = false;
        toddler.puppet.SetState(BehaviourPuppet.State.Unpinned);
        // At 11.5 seconds it is still down; by 12.5 it has been moved to the reset point, can get
        // up again and is a puppet once more.
        GameHost.Wait(11.5f);
        Assert.Equal(BehaviourPuppet.State.Unpinned, toddler.puppet.state);
        GameHost.Wait(1f);
        Assert.Equal(new Vector3(14, 0.05f, 14), toddler.CharacterMeleeDemo.transform.position);
        Assert.True(toddler.puppet.canGetUp);
        Assert.Equal(BehaviourPuppet.State.Puppet, toddler.puppet.state);
    }

    [Fact]
    public void WalkingIntoThePondSendsTheToddlerToTheNearestResetPoint()
    {
        Player toddler = GameRun.SinglePlayer(1);
        StillGranny();
        // The toddler starts at x 8, z -15.5 facing along negative z and walks for 1.5 seconds; it
        // ends at (14, 0.05, -14), the reset point nearest this southern spot.
        Place(toddler, new Vector3(8, 0.05f, -15.5f), 180f);
        toddler.cam.transform.rotation = Quaternion.Euler(0, 180, 0);
        Input.SetKey(KeyCode.W, true);
        GameHost.Wait(1.5f);
        Input.SetKey(KeyCode.W, false);
        Assert.Equal(new Vector3(14, 0.05f, -14), toddler.CharacterMeleeDemo.transform.position);
    }

    [Fact]
    public void BottleOnTheHeadKnocksTheGrannysHeadAlongTheThrow()
    {
        ThrowAtGrannysHead(() => ItemPrefabs.BeerBottle, out Player granny);
        GameHost.Frame();
        Assert.Equal(BehaviourPuppet.State.Unpinned, granny.puppet.state);
        // The granny stands at z 17, so the head past 18.5 has moved along the throw, while muscle
        // 0 stays below 17.5.
        Assert.True(granny.PM.muscles[2].transform.position.z > 18.5f);
        Assert.True(granny.PM.muscles[0].transform.position.z < 17.5f);
    }

    [Fact]
    public void GrannyKicksTheToddlerAndBootsKickHarder()
    {
        Player granny = GrannyMatch(out Player toddler);
        foreach (bool boots in new[] { false, true })
        {
            if (boots)
            {
                GameHost.Wait(4f);
                // The second pass wears steel-toe boots, four seconds after the first kick.
                PickUp(ItemPrefabs.SteelToeBoots);
            }
            Vector3 at = toddler.CharacterMeleeDemo.transform.position;
            // The granny is put 1.2 units along z from the toddler and turned 180 to face it,
            // where the kicking prompt must show.
            Place(granny, at + new Vector3(0, 0, 1.2f), 180f);
            GameHost.Frame();
            Assert.Equal(TextManager.KickingText, granny.UIHandler.interactionText.text);
            GameHost.Press(KeyCode.E);
            // Both characters are frozen while the kick animation plays.
            Assert.False(granny.UCTP.canMove);
            Assert.False(toddler.UCTP.canMove);
            Assert.True(granny.animator.GetCurrentAnimatorStateInfo(0).IsName("KickingAnimation"));

            GameRun.WaitUntil(() => toddler.puppet.state == BehaviourPuppet.State.Unpinned, 1f);
            // Muscle 0 leaves at -12 along z in shoes and at -24 with boots, twice as hard.
            Assert.Equal(boots ? -24f : -12f, toddler.PM.muscles[0].rigidbody.velocity.z, 1);
            // Trailing 1 and 2 are trimmed from clip names so either numbered variant matches, and
            // both sounds must play within half a unit of where the toddler stood.
            Assert.Equal(new[] { boots ? "kickWithBootsClip" : "kickWithShoesClip", "toddlerDamageClip" }, Sounds().Select(x => x.clip.TrimEnd('1', '2')));
            Assert.All(Sounds(), x => Assert.True(Vector3.Distance(at, x.at) < 0.5f));
        }
        GameRun.NoExceptions();
    }

    /// <summary>A lobby match of a toddler here, a member's granny and another member's toddler, the
    /// local toddler out of play.</summary>
    static (Player local, Player granny, Player other) SpectatingToddler(bool escaped)
    {
        Player local = GameRun.LobbyMatch(1, "Toddler", "Gran Granny", "Friend Toddler");
        Player granny = GameRun.Remote(TaskType.Granny);
        Player other = GameRun.Remote(TaskType.Toddler);
        if (escaped)
        {
            local.Escape();
        }
        else
        {
            // 100 damage from the granny takes the local toddler out instead of an escape.
            local.health.TakeDamage(granny.name, 100f, "", "");
        }
        GameHost.Frame();
        return (local, granny, other);
    }

    [Fact]
    public void DeadToddlerSpectatesTheLivingPlayersInTurn()
    {
        (Player local, Player granny, Player other) = SpectatingToddler(false);
        // One toddler out of play doesn't end the match while the other toddler is still in it.
        Assert.False(GameEndManager.instance.isOnEndScreen);
        Assert.True(local.transform.Find("Canvas/SpectateHolder").gameObject.activeSelf);

        // D steps forward through the players still in play, the other toddler and then the
        // granny; A steps back. Spectating the granny uses the offset (0.7, 1.5, 0).
        GameHost.Press(KeyCode.D);
        Assert.Same(other.Hips, local.cameraController.target);
        GameHost.Press(KeyCode.D);
        Assert.Same(granny.Hips, local.cameraController.target);
        Assert.Equal(new Vector3(0.7f, 1.5f, 0f), local.cameraController.offset);
        GameHost.Press(KeyCode.A);
        Assert.Same(other.Hips, local.cameraController.target);
    }

    [Fact]
    public void EscapedToddlerReachesEveryPlayerStillInPlay()
    {
        (Player local, Player granny, Player other) = SpectatingToddler(true);
        // The escaped toddler's body has no visible meshes left.
        Assert.Empty(Shown(local));
        Assert.True(local.transform.Find("Canvas/SpectateHolder").gameObject.activeSelf);
        string[] seen = new string[3];
        // Three D presses wrap round the two players still in play: other, granny, other.
        for (int i = 0; i < 3; i++)
        {
            GameHost.Press(KeyCode.D);
            seen[i] = local.cameraController.target.root.name;
        }
        Assert.Equal(new[] { other.name, granny.name, other.name }, seen);
    }

    /// <summary>
    /// Names of the skinned mesh renderers under the animator that are enabled.
    /// </summary>
    static string[] Shown(Player p) => p.animator.GetComponentsInChildren<SkinnedMeshRenderer>().Where(r => r.enabled).Select(r => r.name).ToArray();

    [Fact]
    public void EatenToddlerLosesBodyPartsInThreeStages()
    {
        Player toddler = GameRun.SinglePlayer(1);
        Player granny = StillGranny();
        // 2.1 seconds after the eating command, the parts listed are the ones still shown;
        // LeftAnkle is left out of the comparison.
        granny.GetComponent<GrannyCannibleController>().CmdEatPlayer(granny.name, toddler.name);
        GameHost.Wait(2.1f);
        Assert.Equal(new[] { "Eyes", "Head", "Pants", "RightAnkle", "RightHand", "Shirt", "shoes02Mesh", "Shoulder" },
            Shown(toddler).Where(n => n != "LeftAnkle"));
        // Each OnEaten call removes another stage: first the shoulder, then the head and eyes,
        // while the shirt stays.
        toddler.skinnedMeshController.OnEaten();
        Assert.DoesNotContain("Shoulder", Shown(toddler));
        Assert.Contains("Head", Shown(toddler));
        toddler.skinnedMeshController.OnEaten();
        Assert.DoesNotContain("Head", Shown(toddler));
        Assert.DoesNotContain("Eyes", Shown(toddler));
        Assert.Contains("Shirt", Shown(toddler));
    }

    [Fact]
    public void StepsFollowTheSurfaceAndRagdollImpactsSoundOnlyWhileDown()
    {
        Player toddler = GameRun.SinglePlayer(1);
        StillGranny();
        AudioSource feet = toddler.CharacterMeleeDemo.GetComponent<AudioSource>();
        toddler.cam.transform.rotation = Quaternion.identity;
        // Wood lies at z -14 and grass at z -19.5; after a 0.6 second walk on each, the last step
        // clip must start with that surface's name.
        foreach ((Vector3 at, string clip) in new[] { (new Vector3(-12, 0.05f, -14), "WoodStep"), (new Vector3(-12, 0.05f, -19.5f), "GrassStep") })
        {
            Place(toddler, at);
            Input.SetKey(KeyCode.W, true);
            GameHost.Wait(0.6f);
            Input.SetKey(KeyCode.W, false);
            Assert.StartsWith(clip, feet.lastPlayed.name);
        }

        // Drops a rock from one unit above the toddler's head, waits a second, removes it, and
        // returns the sound log the command printed.
        string RockOnTheHead()
        {
            GameObject rock = Spawn(ItemPrefabs.Rock, toddler.PM.muscles[2].transform.position + Vector3.up);
            GameHost.Wait(1f);
            Object.Destroy(rock);
            return SoundsPlayed();
        }
        // A standing toddler hit by the rock logs no RagdollImpact.
        Assert.DoesNotContain("RagdollImpact", RockOnTheHead());

        // Tased plays exactly one sound, the toddler damage clip, at the character's position.
        toddler.CmdSetPlayerEffect(toddler.name, "Tased");
        (string clip, Vector3 at) hurt = Assert.Single(Sounds());
        Assert.StartsWith("toddlerDamageClip", hurt.clip);
        Assert.Equal(toddler.CharacterMeleeDemo.transform.position, hurt.at);
        // Four seconds later the toddler is a puppet again and the log holds RagdollImpact from
        // its time down; a fresh rock after that logs none.
        GameHost.Wait(4f);
        Assert.Equal(BehaviourPuppet.State.Puppet, toddler.puppet.state);
        Assert.Contains("RagdollImpact", SoundsPlayed());
        Assert.DoesNotContain("RagdollImpact", RockOnTheHead());
        GameRun.NoExceptions();
    }

    /// <summary>What the sounds command prints.</summary>
    static string SoundsPlayed()
    {
        // The output length is noted first so that only the command's new text is returned.
        int from = GameRun.Output.GetStringBuilder().Length;
        GameHost.Execute("sounds");
        return GameRun.Output.ToString().Substring(from);
    }
}
