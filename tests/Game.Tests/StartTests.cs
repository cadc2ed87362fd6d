/*
 * Starts the game and enters level 1, either from the single-player menu or through the lobby,
 * then checks how the player starts. The toddler must appear at its spawn point and stay frozen
 * behind the fade screen, and in single player an AI granny must be spawned. GameHost and GameRun
 * count game time, so the waits below are game seconds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void SinglePlayerLevelSpawnsToddlerAndAiGrannyFrozenUntilTheFadeEnds()
    {
        GameRun.Start();
        GameHost.Click("SinglePlayerButton");
        GameHost.Click("Level Button (1)");
        // Gives the level time to load and spawn its players before any check runs.
        GameHost.Wait(3.1f);

        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Player toddler = GameManager.GetLocalPlayer();
        Assert.Equal(TaskType.Toddler, toddler.PlayerType);
        Transform toddlerPoints = GameObject.Find("StartPositions").transform.Find("ToddlerSpawnPoints");
        // Only the x coordinate is compared, to three decimals, against the first toddler spawn
        // point.
        Assert.Equal(toddlerPoints.GetChild(0).position.x, toddler.transform.position.x, 3);
        GameHost.Wait(1.1f);
        // The rigidbody is still kinematic and the fade still up about four seconds in, so the
        // toddler is held in place.
        Assert.True(toddler.CharacterMeleeDemo.GetComponent<Rigidbody>().isKinematic);
        Assert.True(GameStartManager.instance.fadeScreen.gameObject.activeSelf);

        Player granny = GameRun.AiGranny;
        Assert.Equal(TaskType.Granny, granny.PlayerType);
        Assert.True(granny.CharacterMeleeDemo.GetComponent<GrannyAI>().enabled);
        Transform grannyPoint = GameObject.Find("StartPositions").transform.Find("GrannySpawnPoints").GetChild(0);
        Assert.Equal(grannyPoint.position.z, granny.transform.position.z, 3);
        Assert.All(SinglePlayerManager.instance.transform.Find("Grid").GetComponentsInChildren<MeshRenderer>(), r => Assert.False(r.enabled));

        // Waits at most 10 s for the fade to close; after that the toddler can move and physics
        // drives it.
        GameRun.WaitUntil(() => !GameStartManager.instance.fadeScreen.gameObject.activeSelf, 10f);
        Assert.True(toddler.UCTP.canMove);
        Assert.False(toddler.CharacterMeleeDemo.GetComponent<Rigidbody>().isKinematic);
        GameRun.NoExceptions();
    }

    [Fact]
    public void LobbyLevelHoldsTheLocalPlayerStillBehindTheFadeEvenWithTheChatOn()
    {
        GameRun.Ready(1, "Toddler", "Gran Granny");
        GameRun.WaitUntil(() => GameManager.GetLocalPlayer() != null, 10f);
        Transform me = GameManager.GetLocalPlayer().CharacterMeleeDemo.transform;
        GameHost.Wait(1.2f);
        Vector3 start = me.position;
        // Holding S for a second behind the fade must move the character less than 0.1, so input
        // is ignored there.
        GameHost.Hold(KeyCode.S, 1f);
        Assert.True(GameStartManager.instance.fadeScreen.gameObject.activeSelf);
        Assert.True(Vector3.Distance(start, me.position) < 0.1f);

        GameRun.WaitUntil(() => !GameStartManager.instance.fadeScreen.gameObject.activeSelf, 10f);
        start = me.position;
        GameHost.Hold(KeyCode.S, 1f);
        // After the fade, the same one-second hold must carry it more than 1.
        Assert.True(Vector3.Distance(start, me.position) > 1f);
    }
}
