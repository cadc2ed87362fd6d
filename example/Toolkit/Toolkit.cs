/*
 * Runs a handful of gameplay scripts outside any level, one small scene each, and prints what they
 * did. Main starts the host with a PlayerPrefs file in the temp folder, then runs the demos in a
 * fixed order. Each demo hands a build lambda to Scene, which resets the engine loop, builds the
 * scene and lets 0.2 s pass; the demo then drives keys and the mouse through GameHost and Input.
 * Components made inside the lambda are kept in the demo's locals, so they are read only after
 * Scene returns. Land waits out a fall and reports its peak.
 */
using System;
using System.IO;
using RayFire;
using Torleno.ProjectileToolkit;
using Torleno.ProjectileToolkit.Demo;
using Torleno.Universal;
using UnityEngine;

/// <summary>
/// The scripts that no scene of the game places (the Torleno toolkit, TranslateScript,
/// AddRigidComponent, ApplyDamageScript), each put on plain objects as a scene would, run with input
/// and printed.
/// </summary>
public static class Toolkit
{
    public static int Main()
    {
        // Started once, before the first Scene call, with a JSON file path under the system temp
        // folder.
        GameHost.Start(Path.Combine(Path.GetTempPath(), "toolkit-example-playerprefs.json"));
        Predictor();
        Clicks();
        Character();
        Translate();
        Rigids();
        return 0;
    }

    /// <summary>A fresh empty scene built as Unity would load it.</summary>
    static void Scene(string title, Action build)
    {
        Console.WriteLine(title);
        // Each demo starts from a reset loop, and the 0.2 s of simulated time after building
        // passes before the demo sends any input.
        EngineLoop.Reset();
        EngineLoop.Build(build);
        GameHost.Wait(0.2f);
    }

    /// <summary>
    /// A 40 by 40 slab one unit thick, centred at y -0.5, so its top face is at y 0; unit boxes
    /// placed at y 0.52 start 0.02 above it.
    /// </summary>
    static GameObject Ground() => Make.Box("Ground", null, new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));

    /// <summary>Runs frames until the body rests on the ground again; returns its highest point.</summary>
    static float Land(Rigidbody body)
    {
        // top starts at the current height, and the do-while always runs at least one frame. It
        // stops on the first frame whose vertical velocity is exactly 0, and top keeps the highest
        // y seen along the way.
        float top = body.position.y;
        do
        {
            GameHost.Frame();
            top = Math.Max(top, body.position.y);
        }
        while (body.velocity.y != 0);
        return top;
    }

    static void Predictor()
    {
        Rigidbody character = null;
        Rigidbody target = null;
        LineRenderer line = null;
        Scene("TrajectoryPredictor: right mouse held and released", () =>
        {
            Ground();
            // The target only supplies a position here: it is kinematic, sits at (6, 0.52, 8) and
            // is handed to the predictor's serialized field rb.
            target = Make.Add<Rigidbody>(Make.Object("Target", null, new Vector3(6, 0.52f, 8)), r => r.isKinematic = true);
            GameObject go = Make.Box("Character", null, new Vector3(0, 0.52f, 0), Vector3.one);
            character = Make.Add<Rigidbody>(go);
            line = Make.Add<LineRenderer>(go);
            // The predictor gets the character's own Rigidbody, its LineRenderer, itself as tp and
            // the target, all set on the one Character object.
            TrajectoryPredictor predictor = Make.Add<TrajectoryPredictor>(go, p => p.characterRB = character);
            Make.Serialized(predictor, "line", line);
            Make.Serialized(predictor, "tp", predictor);
            Make.Serialized(predictor, "rb", target);
        });
        // The input under test is the right mouse button held for 0.5 s and then released. The
        // print reads the line's last point, so it needs at least one point.
        GameHost.Hold(KeyCode.Mouse1, 0.5f);
        Console.WriteLine("  jump velocity " + character.velocity + ", arc of " + line.positionCount + " points ending at " + line.GetPosition(line.positionCount - 1));
        Land(character);
        Console.WriteLine("  landed at " + character.position + ", target " + target.position);
    }

    static JumpTester Cube(string name, float x)
    {
        GameObject cube = Make.Box(name, null, new Vector3(x, 0.52f, 0), Vector3.one);
        Make.Add<Rigidbody>(cube);
        return Make.Add<JumpTester>(cube);
    }

    static void Clicks()
    {
        JumpTester cube1 = null;
        JumpTester cube2 = null;
        Scene("ClickToJump: key 1 or 2, then a left click on the ground", () =>
        {
            // The camera looks straight down from y 10 (90 degrees about x) and is tagged
            // MainCamera, so Camera.main below finds it for the screen-to-ray conversion.
            GameObject cam = Make.Object("Main Camera", null, new Vector3(0, 10, 0));
            cam.tag = "MainCamera";
            cam.transform.rotation = Quaternion.Euler(90, 0, 0);
            Make.Add<Camera>(cam);
            Ground();
            cube1 = Cube("Cube1", -3);
            cube2 = Cube("Cube2", 3);
            Make.Add<ClickToJump>(Make.Object("ClickToJump"), c =>
            {
                c.cube1 = cube1;
                c.cube2 = cube2;
            });
        });
        // Cube2 goes first, with key 2 and screen point (960, 810), then Cube1 with key 1 and
        // (480, 540). Each cube is keyed, clicked and landed before the next one starts.
        foreach ((KeyCode key, Vector3 mouse, JumpTester cube) in new[] { (KeyCode.Alpha2, new Vector3(960, 810, 0), cube2), (KeyCode.Alpha1, new Vector3(480, 540, 0), cube1) })
        {
            GameHost.Press(key);
            Input.mousePosition = mouse;
            // The same ray the click will use is cast here, up to 200 units. It is used only to
            // print the ground point it hits next to where the cube lands.
            Physics.Raycast(Camera.main.ScreenPointToRay(mouse), out RaycastHit hit, 200f);
            GameHost.Press(KeyCode.Mouse0);
            Land(cube.GetComponent<Rigidbody>());
            // Subtracting halfHeight moves the printed position from the cube's centre down to its
            // base, so it can be compared with hit.point on the ground.
            Vector3 landed = cube.transform.position - new Vector3(0, cube.halfHeight, 0);
            Console.WriteLine("  " + key + ": " + cube.name + " landed at " + landed + " (its base), clicked point " + hit.point);
        }
    }

    static void Character()
    {
        Rigidbody body = null;
        Scene("InputManagerControl with CharacterMovement: W and D held, then space", () =>
        {
            Ground();
            // A 1 by 2 by 1 box centred at y 1.02, so its base is 0.02 above the ground's top.
            // InputManagerControl gets the CharacterMovement through its serialized mover field.
            GameObject character = Make.Box("Character", null, new Vector3(0, 1.02f, 0), new Vector3(1, 2, 1));
            body = Make.Add<Rigidbody>(character);
            CharacterMovement mover = Make.Add<CharacterMovement>(character);
            Make.Serialized(Make.Add<InputManagerControl>(character), "mover", mover);
        });
        // W and D are held together for one second and released. Space is then held for a single
        // frame and released, and Land gives the highest y the body reached.
        Input.SetKey(KeyCode.W, true);
        Input.SetKey(KeyCode.D, true);
        GameHost.Wait(1f);
        Console.WriteLine("  velocity " + body.velocity + " after 1 s, at " + body.position);
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(KeyCode.D, false);
        Input.SetKey(KeyCode.Space, true);
        GameHost.Frame();
        Console.WriteLine("  space: velocity " + body.velocity);
        Input.SetKey(KeyCode.Space, false);
        float top = Land(body);
        Console.WriteLine("  jumped to a height of " + top.ToString("F2") + ", landed at " + body.position);
    }

    static void Translate()
    {
        TranslateScript byBody = null;
        TranslateScript byTransform = null;
        Scene("TranslateScript: one second of each mode", () =>
        {
            GameObject go = Make.Object("ByBody");
            // MovePosition mode runs on a kinematic Rigidbody and Translate mode on a bare object
            // 2 units along z. Both start positions are taken before the one-second wait.
            Make.Add<Rigidbody>(go, r => r.isKinematic = true);
            byBody = Make.Add<TranslateScript>(go, t => t.moveType = TranslateScript.MoveType.MovePosition);
            byTransform = Make.Add<TranslateScript>(Make.Object("ByTransform", null, new Vector3(0, 0, 2)), t => t.moveType = TranslateScript.MoveType.Translate);
        });
        Vector3 body = byBody.transform.position;
        Vector3 transform = byTransform.transform.position;
        GameHost.Wait(1f);
        Console.WriteLine("  MovePosition: " + body + " to " + byBody.transform.position);
        Console.WriteLine("  Translate: " + transform + " to " + byTransform.transform.position);
    }

    static void Rigids()
    {
        GameObject wall = null;
        RayfireRigid vase = null;
        Scene("AddRigidComponent and ApplyDamageScript: space twice", () =>
        {
            wall = Make.Box("Wall", null, new Vector3(5, 0, 0), Vector3.one);
            // Each Space press below reads the last RayfireRigid on the wall, so the indexing
            // needs at least one to be there after the press.
            Make.Add<AddRigidComponent>(Make.Object("RigidAdder"), a => a.targetObject = wall);
            GameObject go = Make.Box("Vase", null, Vector3.zero, Vector3.one);
            vase = Make.Add<RayfireRigid>(go);
            // The damage point is a child of the vase at y 0.5, the top face of its unit box, and
            // the damager is given the vase's own collider.
            Transform point = Make.Object("DamagePoint", go.transform, new Vector3(0, 0.5f, 0)).transform;
            Make.Add<ApplyDamageScript>(Make.Object("Damager"), d =>
            {
                d.rigid = vase;
                d.damagePoint = point;
                d.coll = go.GetComponent<Collider>();
            });
        });
        for (int press = 1; press <= 2; press++)
        {
            GameHost.Press(KeyCode.Space);
            RayfireRigid[] rigids = wall.GetComponents<RayfireRigid>();
            RayfireRigid added = rigids[rigids.Length - 1];
            Console.WriteLine("  space " + press + ": Wall has " + rigids.Length + " RayfireRigid, the last one " + added.simulationType + ", " +
                added.demolitionType + ", " + added.objectType + ", initialized " + added.initialized);
            Console.WriteLine("  space " + press + ": Vase damage " + vase.damage + ", demolished " + vase.demolished + ", active " + vase.gameObject.activeSelf);
        }
    }
}
