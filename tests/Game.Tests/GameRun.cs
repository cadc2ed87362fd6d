using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the host does, with PlayerPrefs in a file of the test's own and the printed
/// output kept, and plays it through the host's commands.
/// </summary>
public static class GameRun
{
    public static StringWriter Output { get; private set; }

    public static void Start()
    {
        string prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json");
        Output = new StringWriter();
        GameHost.Out = Output;
        UnityEngine.Random.InitState(7);
        GameHost.Start(prefs);
    }

    /// <summary>From the menu to a single-player match of the level, waiting until the fade is over
    /// and the players can move.</summary>
    public static Player SinglePlayer(int level)
    {
        Start();
        GameHost.Click("SinglePlayerButton");
        GameHost.Click("Level Button (" + level + ")");
        GameHost.Wait(3.2f);
        WaitUntil(() => GameStartManager.instance != null && !GameStartManager.instance.fadeScreen.gameObject.activeSelf, 20f);
        GameHost.Wait(1.2f);
        return GameManager.GetLocalPlayer();
    }

    /// <summary>From the menu to a lobby match of the level hosted here on the side ("Granny" or "Toddler"),
    /// with the members ("NAME SIDE") that the member command adds, waiting until the players can move.</summary>
    public static Player LobbyMatch(int level, string side, params string[] members)
    {
        Ready(level, side, members);
        WaitUntil(() => GameStartManager.instance != null && !GameStartManager.instance.fadeScreen.gameObject.activeSelf, 20f);
        GameHost.Wait(1.2f);
        return GameManager.GetLocalPlayer();
    }

    /// <summary>Hosts the lobby with the members, votes for the level and readies up on the side.</summary>
    public static void Ready(int level, string side, params string[] members)
    {
        Start();
        GameHost.Click("HostPublicButton");
        foreach (string member in members)
        {
            GameHost.Execute("member " + member);
        }
        GameHost.Click(side + "Button");
        GameHost.Click("Level Button (" + level + ")");
        GameHost.Click("ReadyButton");
    }

    /// <summary>The first player that another member's client asked for.</summary>
    public static Player Remote(TaskType side) => GameManager.playersList.Values.First(p => !p.isLocalPlayer && p.PlayerType == side);

    public static Player AiGranny => GameManager.playersList.Values.FirstOrDefault(p => p.IsAI);

    /// <summary>Runs frames until the condition holds; fails after the given seconds.</summary>
    public static void WaitUntil(Func<bool> condition, float seconds)
    {
        for (float t = 0; !condition(); t += EngineLoop.Step)
        {
            Assert.True(t < seconds, "timed out waiting");
            GameHost.Frame();
        }
    }

    /// <summary>The side's enabled task object (not a dementia bottle, not a key lying about).</summary>
    public static ITaskObject CurrentTask(TaskType side) => GameManager.taskObjects.Values.First(t => t.TaskType == side && !t.IsDementia &&
        !(t is ToddlerKey) && t.Tr.gameObject.activeInHierarchy && t.Tr.GetComponent<Collider>().enabled);

    public static void DoCurrentToddlerTask() => Do(CurrentTask(TaskType.Toddler));

    /// <summary>Walks to the task object and interacts with it until it is done.</summary>
    public static void Do(ITaskObject task)
    {
        GameHost.GoTo(task.Tr.name);
        if (task.OneTimeUse)
        {
            GameHost.Press(KeyCode.E);
        }
        else
        {
            GameHost.Hold(KeyCode.E, 2.5f);
        }
        GameHost.Wait(1.2f);
    }

    public static void NoExceptions() => Assert.DoesNotContain("[exception]", Output.ToString());
}
