using Torleno.ProjectileToolkit;
using UnityEngine;
using Xunit;

public class ToolkitTests
{
    [Fact]
    public void VelocityByTimeLandsOnTheEndPointAfterThatTime()
    {
        Vector3 start = new Vector3(1, 2, 3);
        Vector3 end = new Vector3(7, 0, -5);
        Vector3 v = Projectile.VelocityByTime(start, end, 3f);

        Vector3 landed = start + v * 3f + Physics.gravity * (0.5f * 9f);
        Assert.True(Vector3.Distance(end, landed) < 1e-3f);
    }

    [Fact]
    public void PredictorDrawsTheArcToTheTargetAndJumpsTheCharacterThere()
    {
        GameRun.Start();
        LineRenderer line = null;
        Rigidbody character = null;
        Rigidbody target = null;
        EngineLoop.Build(() =>
        {
            GameObject go = new GameObject("Predictor");
            line = go.AddComponent<LineRenderer>();
            target = new GameObject("Target").AddComponent<Rigidbody>();
            target.isKinematic = true;
            target.transform.position = new Vector3(6, 0, 8);
            character = new GameObject("Character").AddComponent<Rigidbody>();
            character.useGravity = false;
            TrajectoryPredictor predictor = go.AddComponent<TrajectoryPredictor>();
            Make.Serialized(predictor, "line", line);
            Make.Serialized(predictor, "tp", predictor);
            Make.Serialized(predictor, "rb", target);
            predictor.characterRB = character;
        });
        Input.SetKey(KeyCode.Mouse1, true);
        GameHost.Frame();
        Input.SetKey(KeyCode.Mouse1, false);
        GameHost.Frame();

        Vector3 v = Projectile.VelocityByTime(Vector3.zero, target.position, 3f);
        Assert.True(Vector3.Distance(v, character.velocity) < 1e-3f);
        GameHost.Frame();
        Assert.Equal(16, line.positionCount);
        Assert.Equal(Vector3.zero, line.GetPosition(0));
        Vector3 last = line.GetPosition(15);
        Assert.True(Vector3.Distance(target.position, last) < 0.05f, "the arc ends on the target: " + last);
    }
}
