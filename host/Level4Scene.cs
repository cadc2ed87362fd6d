/*
 * Replaces the task list with level 4's and builds the level's controller, fire garlands and
 * pumpkins. It reads prefab fields from ItemPrefabs and NpcPrefabs, so those must be built before
 * Build runs. Granny wraps AddTask so that each granny task's count equals the number of points
 * given.
 */
using Mirror;
using UnityEngine;

/// <summary>
/// Level 4, Halloween: the granny's tasks carry cookie trays to the oven and, once baked, out again;
/// every granny task moves the toddlers' task on, and each task has an object of its own. An
/// oven left on too long starts a fire that spreads over the kitchen's paper garlands (children of the
/// fire manager, on the fire layer); the cookies she keeps decide whom the demon from the dungeon
/// hunts. Glowing pumpkins decorate it.
/// </summary>
public static class Level4Scene
{
    static readonly string[] ToddlerTasks =
    {
        "Hide grandma's matches", "Blow out the pumpkin", "Steal the cookie trays", "Unplug the oven", "Tangle the porch lights",
        "Eat the candy", "Sneak into the kitchen", "Knock over the cookies", "Make grandma drop the cookies", "Find the dungeon",
        "Run from the demon", "Survive the night"
    };

    public static void Build(TaskManager tasks)
    {
        // Level 3's task list is cleared first. The eleven granny tasks are then added in play
        // order, four of them at or beside the oven point (-18, 0.5, -10).
        Level3Scene.ClearTasks(tasks);
        Vector3 oven = new Vector3(-18, 0.5f, -10);
        Granny(tasks, "Light the candles", ItemPrefabs.Candle, new Vector3(-8, 0.5f, 12), new Vector3(8, 0.5f, 12));
        Granny(tasks, "Carve the pumpkin", ItemPrefabs.TimedGrannyTask, new Vector3(4, 0.5f, 8));
        Granny(tasks, "Take the cookie trays", ItemPrefabs.CookingTray, new Vector3(10, 0.5f, 4), new Vector3(12, 0.5f, 4));
        Granny(tasks, "Put the cookies in the oven", ItemPrefabs.OneTimeGrannyTask, oven);
        Granny(tasks, "Decorate the porch", ItemPrefabs.TimedGrannyTask, new Vector3(0, 0.5f, 16));
        Granny(tasks, "Put out the candy bowl", ItemPrefabs.OneTimeGrannyTask, new Vector3(4, 0.5f, 16));
        Granny(tasks, "Wait for the cookies", ItemPrefabs.ScriptedGrannyTask, oven);
        Granny(tasks, "Turn off the oven", ItemPrefabs.OneTimeGrannyTask, oven + new Vector3(0, 0, 1));
        // Two points give a count of 2: the trays come out at (-17, 0.5, -11) and (-16, 0.5, -11).
        Granny(tasks, "Take the cookies out of the oven", ItemPrefabs.CookingTray, oven + new Vector3(1, 0, -1), oven + new Vector3(2, 0, -1));
        Granny(tasks, "Set the cookies out for the demon", ItemPrefabs.CookingTray, new Vector3(14, 0.5f, -14));
        Granny(tasks, "Survive the night", ItemPrefabs.ScriptedGrannyTask, new Vector3(14, 0.5f, -14));
        for (int i = 0; i < ToddlerTasks.Length; i++)
        {
            // One toddler task per description, each with a single point on a row at z -9. x =
            // -10.5 + 1.5 i, running from -10.5 for the first task to 6 for the twelfth.
            LevelScene.AddTask(tasks, TaskType.Toddler, ToddlerTasks[i], 1, new[] { new Vector3(-10.5f + 1.5f * i, 0.5f, -9) }, ItemPrefabs.OneTimeToddlerTask);
        }

        GameObject go = Make.Object("HalloweenLevel4Controller");
        Make.Add<NetworkIdentity>(go);
        Transform canvas = Make.Add<Canvas>(Make.Ui("OvenCanvas", go.transform)).transform;
        // Both canvas texts start hidden; the controller gets them along with its oven timers of
        // 15 and 20.
        GameObject skin = Make.Text("SkinUnlockedText", canvas, "New skin unlocked!").gameObject;
        skin.SetActive(false);
        GameObject ovenText = Make.Text("OvenTimerText", canvas).gameObject;
        ovenText.SetActive(false);
        GameObject door = Make.Object("DungeonDoor", null, new Vector3(16, 1, -12));
        Make.Add<Animation>(door);
        Make.Add<MeshRenderer>(door);
        RuntimeAnimatorController gateStates = new RuntimeAnimatorController { name = "DemonGate" };
        gateStates.AddState("Open", "Open");
        // The gate's Animator has one Open state, and the demon spawn point at (16, 0.05, -17) is
        // one unit from it along z.
        Animator gate = Make.Add<Animator>(Make.Object("DemonGate", null, new Vector3(16, 1.5f, -18)), a => a.runtimeAnimatorController = gateStates);
        Transform cookies = Make.Object("EndGameCookies", null, new Vector3(14, 0.5f, -16)).transform;
        Transform plate = Make.Object("CookiePlate", cookies).transform;
        // Six hidden cookies sit in a row, x from -0.25 to 0.25 in steps of 0.1, on a plate under
        // EndGameCookies. EndGameCookies is also hidden and sits 2 units from the last granny task
        // point (14, 0.5, -14).
        for (int i = 0; i < 6; i++)
        {
            Make.Add<MeshRenderer>(Make.Object("Cookie" + i, plate, new Vector3(i * 0.1f - 0.25f, 0, 0))).gameObject.SetActive(false);
        }
        cookies.gameObject.SetActive(false);
        Make.Add<HalloweenLevel4Controller>(go, c =>
        {
            c.skinUnlockedText = skin;
            c.overStartTimer = 15f;
            c.singplePlayerOvenTimer = 20f;
            c.ovenText = ovenText.GetComponent<TMPro.TextMeshProUGUI>();
            c.fireConsequence = NpcPrefabs.Fire;
            // OvenFirePoint is half a unit from the oven point along z and 0.5 higher;
            // fireConsequence and demon are prefabs from NpcPrefabs.
            c.spawnTR = Make.Object("OvenFirePoint", go.transform, new Vector3(-18, 1, -9.5f)).transform;
            c.door = door.GetComponent<Animation>();
            c.gate = gate;
            c.demonSpawnPoint = Make.Object("DemonSpawnPoint", go.transform, new Vector3(16, 0.05f, -17)).transform;
            c.demon = NpcPrefabs.Demon;
            c.endGameCookies = cookies;
        });

        GameObject fires = Make.Object("FireManager");
        Make.Add<NetworkIdentity>(fires);
        Make.Add<FireManager>(fires);
        // 100 garlands form a 10 by 10 grid at height 2 on the Fire layer. x = -18 + 1.5 (i % 10)
        // and z = -8 + 1.5 (i / 10) with integer division, so garland 37 sits at (-7.5, 2, -3.5).
        for (int i = 0; i < 100; i++)
        {
            Make.Box("Garland (" + i + ")", fires.transform, new Vector3(-18 + 1.5f * (i % 10), 2f, -8 + 1.5f * (i / 10)), new Vector3(0.3f, 0.3f, 0.3f), Layers.Fire);
        }

        // Materials and non-emissive colours for both pumpkin kinds, with emission limits of 0.2
        // and 1 and a multiplyer of 0.5.
        Make.Add<PumpkinEmissionLerpScript>(Make.Object("Pumpkins"), p =>
        {
            p.orangePumpkinMat = new Material("OrangePumpkin");
            p.greenPumpkinMat = new Material("GreenPumpkin");
            p.orangeNoEmissionColor = new Color32(255, 120, 0, 255);
            p.greenNoEmissionColor = new Color32(60, 200, 40, 255);
            p.multiplyer = 0.5f;
            p.maxEmission = 1f;
            p.minEmission = 0.2f;
        });
    }

    static void Granny(TaskManager tasks, string description, GameObject prefab, params Vector3[] points)
    {
        LevelScene.AddTask(tasks, TaskType.Granny, description, points.Length, points, prefab);
    }
}
