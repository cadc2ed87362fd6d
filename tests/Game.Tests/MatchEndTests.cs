/*
 * Plays a single-player match on level 1 through its toddler tasks until the end screen shows,
 * then expects the grandson's win text and the local controller turned off.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchEndTests
{
    [Fact]
    public void TheLastToddlerTaskEndsTheMatchForTheToddlers()
    {
        GameRun.SinglePlayer(1);
        int tasks = TaskManager.instance.ToddlerTaskAmount;
        // The bound of four ends the loop even if the end screen never appears.
        for (int i = 0; i < 4 && !GameEndManager.instance.isOnEndScreen; i++)
        {
            GameRun.DoCurrentToddlerTask();
        }

        Assert.True(GameEndManager.instance.isOnEndScreen);
        Assert.Equal(tasks, TaskManager.instance.ToddlerTaskIndex);
        Assert.Equal("Grandson wins!", GameEndManager.instance.whoWonText.text);
        Assert.True(GameEndManager.instance.canvas.activeSelf);
        Assert.False(GameManager.GetLocalPlayer().UCTP.enabled);
    }
}
