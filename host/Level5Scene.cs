using Mirror;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Level 5, the steroid level: the granny's vitamins start her roid rage and her shake lets her grab
/// and throw the toddlers; the toddlers sneak into the store, where the steroid door opens and the
/// store windows and the cars outside can set off alarms. Each alarm brings the cops sooner; at zero
/// the gate opens and they come through the player blocker.
/// </summary>
public static class Level5Scene
{
    public static void Build(TaskManager tasks)
    {
        Level3Scene.ClearTasks(tasks);
        // Dementia bottles come between the granny's tasks, as Level5Controller expects: one for each
        // of the three gaps.
        tasks.DementiaEnabled = true;
        tasks.dementiaAmount = 3;
        LevelScene.AddTask(tasks, TaskType.Granny, "Take your vitamins", 1, new[] { new Vector3(0, 0.5f, 12) }, ItemPrefabs.OneTimeGrannyTask);
        LevelScene.AddTask(tasks, TaskType.Granny, "Lift the weights", 2,
            new[] { new Vector3(-8, 0.5f, 8), new Vector3(8, 0.5f, 8) }, ItemPrefabs.TimedGrannyTask);
        LevelScene.AddTask(tasks, TaskType.Granny, "Drink your protein shake", 1, new[] { new Vector3(-4, 0.5f, 4) }, ItemPrefabs.OneTimeGrannyTask);
        LevelScene.AddTask(tasks, TaskType.Granny, "Throw the toddlers out", 1, new[] { new Vector3(0, 0.5f, -18) }, ItemPrefabs.ScriptedGrannyTask);
        LevelScene.AddTask(tasks, TaskType.Toddler, "Find grandma's hidden things", 2,
            new[] { new Vector3(-8, 0.5f, -4), new Vector3(8, 0.5f, -4) }, ItemPrefabs.TimedToddlerTask);
        string[] errands = { "Grab the door key", "Find the store key", "Hide grandma's pills", "Sneak into the store" };
        for (int i = 0; i < errands.Length; i++)
        {
            LevelScene.AddTask(tasks, TaskType.Toddler, errands[i], 1, new[] { new Vector3(-6 + i * 4, 0.5f, -10) }, ItemPrefabs.OneTimeToddlerTask);
        }
        foreach (string wait in new[] { "Set off the alarms", "Hide from grandma", "Wait for the cops" })
        {
            LevelScene.AddTask(tasks, TaskType.Toddler, wait, 1, new[] { new Vector3(12, 0.5f, 14) }, ItemPrefabs.ScriptedToddlerTask);
        }

        GameObject go = Make.Object("Level5Controller");
        Make.Add<NetworkIdentity>(go);
        Transform canvas = Make.Add<Canvas>(Make.Ui("CopsCanvas", go.transform)).transform;
        GameObject store = Make.Object("Store", null, new Vector3(12, 0, 16));
        Make.Add<AudioSource>(store, a => a.clip = Make.Clip("StoreAlarm", 5f));
        GameObject door = Make.Object("SteroidDoor", null, new Vector3(-16, 1, 16));
        Make.Add<Animation>(door);
        Make.Add<MeshRenderer>(door);
        GameObject gate = Make.Object("Level5Gate", null, new Vector3(0, 1.5f, -18.5f));
        Make.Add<Animation>(gate);
        Make.Add<MeshRenderer>(gate);
        Make.Add<Level5Controller>(go, c =>
        {
            c.windowTRs.Add(Make.Object("StoreWindowPoint0", store.transform, new Vector3(-3, 1.25f, 0)).transform);
            c.windowTRs.Add(Make.Object("StoreWindowPoint1", store.transform, new Vector3(3, 1.25f, 0)).transform);
            c.window = ItemPrefabs.StoreWindow;
            c.redCar = ItemPrefabs.RedCar;
            c.greyCar = ItemPrefabs.GreyCar;
            c.redCarTR = Make.Object("RedCarPoint", go.transform, new Vector3(-14, 0, -4)).transform;
            c.greyCarTR = Make.Object("GreyCarPoint", go.transform, new Vector3(14, 0, -4)).transform;
            c.steroidDoor = door;
            c.onActivateBreakables = new UnityEvent();
            c.store = store;
            c.playerBlocker = Make.Box("PlayerBlocker", go.transform, new Vector3(0, 1.5f, -18f), new Vector3(6, 3, 0.3f));
            c.copSpawnPoint1 = Make.Object("CopSpawnPoint1", go.transform, new Vector3(-1.5f, 0.05f, -19)).transform;
            c.copSpawnPoint2 = Make.Object("CopSpawnPoint2", go.transform, new Vector3(0, 0.05f, -19)).transform;
            c.copSpawnPoint3 = Make.Object("CopSpawnPoint3", go.transform, new Vector3(1.5f, 0.05f, -19)).transform;
            c.copPrefab = NpcPrefabs.Police;
            c.gate = gate;
            c.canvas = canvas.gameObject;
            c.copsDefaultResponseTime = 90f;
            c.etaText = Make.Text("CopsETAText", canvas);
            c.PlayerCatcher = Make.Box("PlayerCatcher", go.transform, new Vector3(-16, 1.5f, 14.5f), new Vector3(3, 3, 0.3f));
        });
    }
}
