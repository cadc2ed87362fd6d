/*
 * Checks the projectile toolkit's ballistic math and the scripts that act through physics, input
 * and timers: the trajectory predictor, click-to-jump, WASD movement, translation, RayFire rigid
 * adding and damage, deferred A* graph updates, the pumpkin emission pulse and the menu item
 * thrower. Most tests first empty the scene and build their own objects inside EngineLoop.Build,
 * wiring fields through Make. They then set Input directly and step frames or seconds with
 * GameHost before checking positions and state.
 */
using System.Collections.Generic;
using System.Linq;
using RayFire;
using Torleno.ProjectileToolkit;
using Torleno.ProjectileToolkit.Demo;
using Torleno.Universal;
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

        // With t = 3 the landing point is start + v·t + g·t²/2, and 0.5 × 9 is t²/2, so the
        // velocity must carry the projectile exactly onto end.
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
            // Make.Serialized fills serialized fields by name: "rb" is the target rigidbody the
            // arc aims at, and "tp" points the predictor at itself.
            Make.Serialized(predictor, "line", line);
            Make.Serialized(predictor, "tp", predictor);
            Make.Serialized(predictor, "rb", target);
            // The character has gravity off, so the velocity read one frame after the jump is
            // still the launch velocity.
            predictor.characterRB = character;
        });
        // Mouse1 is held for one frame and released on the next, and the jump is checked after the
        // release frame.
        Input.SetKey(KeyCode.Mouse1, true);
        GameHost.Frame();
        Input.SetKey(KeyCode.Mouse1, false);
        GameHost.Frame();

        // From (0, 0, 0) to (6, 0, 8) in 3 s with gravity 9.81 down: 6 / 3 and 8 / 3 across, and
        // 0 = vy * 3 - 9.81 * 3 * 3 / 2 up, so vy = 14.715.
        Assert.True(Vector3.Distance(new Vector3(2f, 14.715f, 8f / 3f), character.velocity) < 1e-3f, "jump " + character.velocity);
        GameHost.Frame();
        // Sixteen positions are the start plus 15 equal steps across the 3 s flight, 0.2 s apart.
        Assert.Equal(16, line.positionCount);
        Assert.Equal(Vector3.zero, line.GetPosition(0));
        // Point 5 of 15 is one second into the 3 s flight: (2, 14.715 - 9.81 / 2, 8 / 3).
        Assert.True(Vector3.Distance(new Vector3(2f, 9.81f, 8f / 3f), line.GetPosition(5)) < 1e-3f, "one second in: " + line.GetPosition(5));
        Vector3 last = line.GetPosition(15);
        Assert.True(Vector3.Distance(target.position, last) < 0.05f, "the arc ends on the target: " + last);
    }

    /// <summary>A fresh start with an empty scene, for the tools that a test places itself.</summary>
    static void EmptyScene()
    {
        GameRun.Start();
        EngineLoop.Reset();
    }

    static JumpTester Cube(string name, float x)
    {
        // A unit box centred at y = 0.52 rests 0.02 above a ground box whose top is at y = 0.
        GameObject cube = Make.Box(name, null, new Vector3(x, 0.52f, 0), Vector3.one);
        Make.Add<Rigidbody>(cube);
        return Make.Add<JumpTester>(cube);
    }

    /// <summary>Where the camera's ray through the screen point meets the ground plane y = 0.</summary>
    static Vector3 Ground(Vector3 mouse)
    {
        Ray ray = Camera.main.ScreenPointToRay(mouse);
        // Steps back along the ray by origin.y / direction.y to reach y = 0. With the camera at
        // (0, 10, 0) looking straight down, the direction is (0, −1, 0), the factor is −10, and
        // the result is (0, 0, 0). The ray must not run parallel to the ground.
        return ray.origin - ray.direction * (ray.origin.y / ray.direction.y);
    }

    [Fact]
    public void ClickToJumpSendsTheSelectedCubeOntoTheClickedPoint()
    {
        EmptyScene();
        JumpTester cube1 = null;
        JumpTester cube2 = null;
        EngineLoop.Build(() =>
        {
            GameObject cam = Make.Object("Main Camera", null, new Vector3(0, 10, 0));
            cam.tag = "MainCamera";
            // A 90° pitch about X points the camera straight down, and the MainCamera tag lets
            // Camera.main find it for Ground.
            cam.transform.rotation = Quaternion.Euler(90, 0, 0);
            Make.Add<Camera>(cam);
            Make.Box("Ground", null, new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
            cube1 = Cube("Cube1", -3);
            cube2 = Cube("Cube2", 3);
            Make.Add<ClickToJump>(Make.Object("ClickToJump"), c =>
            {
                c.cube1 = cube1;
                c.cube2 = cube2;
            });
        });
        GameHost.Wait(0.2f);
        (KeyCode key, Vector3 mouse, JumpTester jumper, JumpTester still)[] clicks =
        {
            (KeyCode.None, new Vector3(960, 540, 0), cube1, cube2),
            (KeyCode.Alpha2, new Vector3(960, 810, 0), cube2, cube1),
            (KeyCode.Alpha1, new Vector3(480, 540, 0), cube1, cube2),
        };
        // The first click has no key, so cube1 answers as the default selection. Alpha2 then
        // selects cube2 and Alpha1 returns to cube1, and each round also checks that the other
        // cube stays put.
        foreach ((KeyCode key, Vector3 mouse, JumpTester jumper, JumpTester still) in clicks)
        {
            GameHost.Press(key);
            Vector3 stays = still.transform.position;
            Input.mousePosition = mouse;
            GameHost.Press(KeyCode.Mouse0);
            // the release frame is the first step of the 1 s flight
            GameHost.Wait(0.98f);
            // The selected cube's centre should land halfHeight above the ground point under the
            // mouse.
            Vector3 landing = Ground(mouse) + new Vector3(0, jumper.halfHeight, 0);
            Assert.True(Vector3.Distance(landing, jumper.transform.position) < 0.05f, key + ": " + jumper.transform.position + " for " + landing);
            // One more second lets any late motion show before checking that the unselected cube
            // moved less than 0.01.
            GameHost.Wait(1f);
            Assert.True(Vector3.Distance(stays, still.transform.position) < 0.01f, key + " still " + stays + " " + still.transform.position);
        }
        GameRun.NoExceptions();
    }

    [Fact]
    public void WasdMovesTheCharacterAndJumpJumpsItOnlyOnThePressWhileGrounded()
    {
        EmptyScene();
        Rigidbody body = null;
        EngineLoop.Build(() =>
        {
            Make.Box("Ground", null, new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
            // The box is 2 tall and centred at 1.02, so its bottom starts 0.02 above the ground.
            GameObject character = Make.Box("Character", null, new Vector3(0, 1.02f, 0), new Vector3(1, 2, 1));
            body = Make.Add<Rigidbody>(character);
            CharacterMovement mover = Make.Add<CharacterMovement>(character);
            // InputManagerControl reads the keys and drives the CharacterMovement through its
            // serialized mover field.
            Make.Serialized(Make.Add<InputManagerControl>(character), "mover", mover);
        });
        GameHost.Wait(0.2f);
        Input.SetKey(KeyCode.W, true);
        Input.SetKey(KeyCode.D, true);
        GameHost.Wait(1f);
        Vector3 v = body.velocity;
        // W and D together give (1, 0, 1) normalised and scaled to speed 5, about 3.536 along each
        // axis.
        Assert.True(Vector3.Distance(new Vector3(1, 0, 1).normalized * 5f, new Vector3(v.x, 0, v.z)) < 1e-3f, "velocity " + v);
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(KeyCode.D, false);
        GameHost.Frame();
        Vector3 walked = body.position;
        // About a second at that velocity covers close to 3.54 on each axis, so x equals z and
        // falls between 3.3 and 3.8.
        Assert.True(Mathf.Abs(walked.x - walked.z) < 1e-3f && walked.x > 3.3f && walked.x < 3.8f, "walked to " + walked);
        Input.SetKey(KeyCode.Space, true);
        GameHost.Wait(0.5f);
        // Half a second after Space is pressed, the centre is above 2.2, more than 1.18 over its
        // start.
        Assert.True(body.position.y > 2.2f, "jumped to " + body.position);
        GameHost.Wait(1.5f);
        Input.SetKey(KeyCode.Space, false);
        // Space stays down for 2 s in all. Ending at rest below 1.05 and within 0.05 of where the
        // walk stopped shows the held key jumped only once.
        Assert.True(body.position.y < 1.05f && Vector3.Distance(walked, body.position) < 0.05f, "held jump key jumps once: " + body.position);
        GameRun.NoExceptions();
    }

    [Fact]
    public void TranslateScriptMovesRightByEitherMode()
    {
        EmptyScene();
        TranslateScript byBody = null;
        TranslateScript byTransform = null;
        EngineLoop.Build(() =>
        {
            GameObject body = Make.Object("ByBody");
            Make.Add<Rigidbody>(body, r => r.isKinematic = true);
            // The kinematic body is moved with MovePosition, and the plain object is moved with
            // Translate.
            byBody = Make.Add<TranslateScript>(body, t => t.moveType = TranslateScript.MoveType.MovePosition);
            byTransform = Make.Add<TranslateScript>(Make.Object("ByTransform", null, new Vector3(0, 0, 2)), t => t.moveType = TranslateScript.MoveType.Translate);
        });
        GameHost.Wait(1f);
        Assert.True(Vector3.Distance(new Vector3(5, 0, 0), byBody.transform.position) < 1e-3f, "speed 5 a second: " + byBody.transform.position);
        // Translate covers 2.5 in one second, which at 0.05 a frame means 50 frames in that
        // second.
        Assert.True(Vector3.Distance(new Vector3(2.5f, 0, 2), byTransform.transform.position) < 1e-3f, "0.05 a frame: " + byTransform.transform.position);
        GameRun.NoExceptions();
    }

    [Fact]
    public void SpaceAddsAnInitializedRuntimeRigidToTheTarget()
    {
        EmptyScene();
        GameObject wall = null;
        EngineLoop.Build(() =>
        {
            wall = Make.Box("Wall", null, Vector3.zero, Vector3.one);
            Make.Add<AddRigidComponent>(Make.Object("RigidAdder"), a => a.targetObject = wall);
        });
        GameHost.Frame();
        // No rigid exists before Space is pressed.
        Assert.Null(wall.GetComponent<RayfireRigid>());
        GameHost.Press(KeyCode.Space);
        RayfireRigid rigid = wall.GetComponent<RayfireRigid>();
        Assert.True(rigid.initialized);
        Assert.Equal((SimType.Dynamic, DemolitionType.Runtime, ObjectType.Mesh), (rigid.simulationType, rigid.demolitionType, rigid.objectType));
        GameRun.NoExceptions();
    }

    [Fact]
    public void SpaceDamagesTheRigidUntilItIsDemolished()
    {
        EmptyScene();
        RayfireRigid rigid = null;
        EngineLoop.Build(() =>
        {
            GameObject vase = Make.Box("Vase", null, Vector3.zero, Vector3.one);
            rigid = Make.Add<RayfireRigid>(vase);
            Transform point = Make.Object("DamagePoint", vase.transform, new Vector3(0, 0.5f, 0)).transform;
            Make.Add<ApplyDamageScript>(Make.Object("Damager"), d =>
            {
                d.rigid = rigid;
                d.damagePoint = point;
                d.coll = vase.GetComponent<Collider>();
            });
        });
        GameHost.Press(KeyCode.Space);
        // One press adds 50 damage and leaves the vase active.
        Assert.Equal(50f, rigid.damage);
        Assert.True(rigid.gameObject.activeSelf);
        GameHost.Press(KeyCode.Space);
        // A second press demolishes the vase and deactivates its object.
        Assert.True(rigid.demolished && !rigid.gameObject.activeSelf);
        GameRun.NoExceptions();
    }

    [Fact]
    public void UpdateGraphUpdatesOverTheRightCollidersTwoSecondsAfterTheLastAsk()
    {
        EmptyScene();
        AstarPath astar = null;
        GameObject big = null;
        UpdateGraph closet = null;
        UpdateGraph gate = null;
        EngineLoop.Build(() =>
        {
            astar = Make.Add<AstarPath>(Make.Object("A*"));
            big = Make.Box("BigThrowable", null, new Vector3(5, 0.5f, 0), Vector3.one);
            // The trigger child Obstacle is expected to be switched off once the big throwable's
            // graph update runs.
            Make.Box("Obstacle", big.transform, Vector3.zero, Vector3.one).GetComponent<Collider>().isTrigger = true;
            Make.Add<UpdateGraph>(big, u => u.isBigThrowable = true);
            closet = Make.Add<UpdateGraph>(Make.Box("TallCabinet", null, new Vector3(-5, 1, 0), new Vector3(1, 2, 0.6f)));
            Make.Box("ClosetDoor", closet.transform, new Vector3(-0.25f, 0, 0.32f), new Vector3(0.5f, 2, 0.04f));
            Make.Box("ClosetDoor.001", closet.transform, new Vector3(0.25f, 0, 0.32f), new Vector3(0.5f, 2, 0.04f));
            gate = Make.Add<UpdateGraph>(Make.Object("Gate", null, new Vector3(0, 0, 8)), u => u.isLevel5Gate = true);
            Make.Box("Door1", gate.transform, new Vector3(-1, 1, 0), new Vector3(2, 2, 0.2f));
            Make.Box("Door", gate.transform, new Vector3(1, 1, 0), new Vector3(2, 2, 0.2f));
        });
        // Returns collider bounds in the order given, where "" means the transform's own collider
        // and any other name means a child.
        Bounds[] Of(Transform t, params string[] names) => names.Select(n => (n == "" ? t : t.Find(n)).GetComponent<Collider>().bounds).ToArray();
        // Closet and gate ask at 1 s. Nothing has updated by 1.9 s, and by 2.1 s only the big
        // throwable has, though the test never asks it. The closet then asks again at 2.1 s.
        GameHost.Wait(1f);
        closet.UpdateGrid();
        gate.UpdateGrid();
        GameHost.Wait(0.9f);
        Assert.Empty(astar.graphUpdates);
        GameHost.Wait(0.2f);
        Assert.Equal(Of(big.transform, ""), astar.graphUpdates.Select(u => u.bounds));
        Assert.False(big.transform.Find("Obstacle").GetComponent<Collider>().enabled);
        closet.UpdateGrid();
        GameHost.Wait(1f);
        // By 3.1 s the gate, asked at 1 s, has added its two doors, while the closet's repeat ask
        // has pushed its own update back.
        Assert.Equal(Of(big.transform, "").Concat(Of(gate.transform, "Door1", "Door")), astar.graphUpdates.Select(u => u.bounds));
        GameHost.Wait(1f);
        // By 4.1 s, 2 s after its last ask, the closet updates its own collider and then both
        // doors, after the first three entries.
        Assert.Equal(Of(closet.transform, "", "ClosetDoor", "ClosetDoor.001"), astar.graphUpdates.Skip(3).Select(u => u.bounds));
        GameRun.NoExceptions();
    }

    [Fact]
    public void PumpkinEmissionPulsesBetweenItsLimits()
    {
        EmptyScene();
        Material orange = new Material("OrangePumpkin");
        Material green = new Material("GreenPumpkin");
        EngineLoop.Build(() => Make.Add<PumpkinEmissionLerpScript>(Make.Object("PumpkinEmission"), p =>
        {
            p.orangePumpkinMat = orange;
            p.greenPumpkinMat = green;
            p.orangeNoEmissionColor = new Color32(255, 128, 0, 255);
            p.greenNoEmissionColor = new Color32(0, 255, 0, 255);
            p.multiplyer = 1f;
            p.minEmission = 0f;
            p.maxEmission = 1f;
        }));
        List<float> levels = new List<float>();
        for (int i = 0; i < 125; i++)
        {
            GameHost.Frame();
            Color o = orange.GetColor("_EmissionColor");
            levels.Add(o.r);
            // Each frame the orange emission is its base colour times the level, so its green is
            // 128/255 of its red, and the green material's green equals the same level.
            Assert.True(Mathf.Abs(o.g - o.r * 128f / 255f) < 1e-4f && Mathf.Abs(green.GetColor("_EmissionColor").g - o.r) < 1e-4f);
        }
        // The level is lowest at frame 0, peaks near frame 50, reaches its next low near frame 100
        // and is climbing again by frame 124.
        Assert.Equal(0, levels.IndexOf(levels.Take(50).Min()));
        Assert.InRange(levels.IndexOf(levels.Max()), 48, 51);
        Assert.InRange(levels.IndexOf(levels.Skip(50).Min()), 98, 103);
        Assert.True(levels.Max() > 0.99f && levels[124] > levels[110], "rises again after the low");
        GameRun.NoExceptions();
    }

    [Fact]
    public void MenuThrowerThrowsRandomItemsFromRandomPointsAtTheTargetAndRemovesThemAfterFiveSeconds()
    {
        GameRun.Start();
        MainMenuItemThrower thrower = Object.FindAnyObjectByType<MainMenuItemThrower>();
        List<Rigidbody> thrown = new List<Rigidbody>();
        HashSet<Transform> points = new HashSet<Transform>();
        for (int i = 0; i < 20; i++)
        {
            Rigidbody[] before = Object.FindObjectsOfType<Rigidbody>();
            thrower.ThrowItem();
            // Each throw must add exactly one new rigidbody, or Single throws.
            Rigidbody item = Object.FindObjectsOfType<Rigidbody>().Except(before).Single();
            // The item must sit exactly on one throw point; the vectors are compared for equality.
            Transform from = thrower.throwPoints.Single(p => p.position == item.position);
            // The expected velocity is the unit direction from that point to the target, times
            // throwPower.
            Vector3 aimed = (thrower.target.position - from.position).normalized * thrower.throwPower;
            Assert.True(Vector3.Distance(aimed, item.velocity) < 1e-4f, "thrown at the target: " + item.velocity);
            thrown.Add(item);
            points.Add(from);
            GameHost.Frame();
        }
        // Across twenty throws every throw point and every item prefab must appear at least once,
        // with instances named with the "(Clone)" suffix.
        Assert.Equal(thrower.throwPoints.Count, points.Count);
        Assert.Equal(thrower.items.Select(p => p.name + "(Clone)").OrderBy(n => n), thrown.Select(t => t.name).Distinct().OrderBy(n => n));
        GameHost.Wait(4.5f);
        // Unity reports a destroyed object as equal to null, so the items must still exist 4.5 s
        // after the last throw and be gone by 5.1 s.
        Assert.All(thrown, t => Assert.True(t != null));
        GameHost.Wait(0.6f);
        Assert.All(thrown, t => Assert.True(t == null));
        GameRun.NoExceptions();
    }
}
