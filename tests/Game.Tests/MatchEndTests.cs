using System.Linq;
using UnityEngine;
using Xunit;

public class MatchEndTests
{
    /// <summary>Walks to the toddlers' enabled task object and interacts with it until it is done.</summary>
    public static void DoCurrentToddlerTask()
    {
        ITaskObject task = GameManager.taskObjects.Values.First(t => t.TaskType == TaskType.Toddler && t.Tr.gameObject.activeInHierarchy &&
            t.Tr.GetComponent<Collider>().enabled);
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

    [Fact]
    public void TheLastToddlerTaskEndsTheMatchForTheToddlers()
    {
        GameRun.SinglePlayer(1);
        int tasks = TaskManager.instance.ToddlerTaskAmount;
        for (int i = 0; i < 4 && !GameEndManager.instance.isOnEndScreen; i++)
        {
            DoCurrentToddlerTask();
        }

        Assert.True(GameEndManager.instance.isOnEndScreen);
        Assert.Equal(tasks, TaskManager.instance.ToddlerTaskIndex);
        Assert.Equal("Grandson wins!", GameEndManager.instance.whoWonText.text);
        Assert.True(GameEndManager.instance.canvas.activeSelf);
        Assert.False(GameManager.GetLocalPlayer().UCTP.enabled);
    }
}
