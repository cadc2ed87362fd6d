using Mirror;
using UnityEngine;

/// <summary>
/// Level 3, the insanity level: the granny's medication turns her insane and her last tasks are
/// bites; the toddlers call the cops, find the gate key and open the gate the cops come through.
/// The scene controller dims the lights, switches the music and shows the cops' ETA, the bleed-out
/// timer and the crouch hint.
/// </summary>
public static class Level3Scene
{
    public static void Build(TaskManager tasks)
    {
        ClearTasks(tasks);
        LevelScene.AddTask(tasks, TaskType.Granny, "Tidy up the house", 2,
            new[] { new Vector3(-8, 0.5f, 8), new Vector3(8, 0.5f, 8) }, ItemPrefabs.TimedGrannyTask);
        LevelScene.AddTask(tasks, TaskType.Granny, "Take your medication", 1, new[] { new Vector3(0, 0.5f, 12) }, ItemPrefabs.InsanityMedication);
        for (int i = 0; i < 3; i++)
        {
            LevelScene.AddTask(tasks, TaskType.Granny, "Eat a toddler", 1, new[] { new Vector3(0, 0.5f, 12) }, ItemPrefabs.ScriptedGrannyTask);
        }
        LevelScene.AddTask(tasks, TaskType.Toddler, "Find grandma's hidden things", 2,
            new[] { new Vector3(-8, 0.5f, -4), new Vector3(8, 0.5f, -4) }, ItemPrefabs.TimedToddlerTask);
        LevelScene.AddTask(tasks, TaskType.Toddler, "Call the police", 1, new[] { new Vector3(-12, 0.5f, 0) }, ItemPrefabs.OneTimeToddlerTask);
        LevelScene.AddTask(tasks, TaskType.Toddler, "Find the gate key", 1, new[] { new Vector3(12, 0.5f, 0) }, ItemPrefabs.OneTimeToddlerTask);
        LevelScene.AddTask(tasks, TaskType.Toddler, "Open the gate", 1, new[] { new Vector3(0, 0, -17) }, ItemPrefabs.Level3Gate);
        LevelScene.AddTask(tasks, TaskType.Toddler, "Run to the police", 1, new[] { new Vector3(0, 0.5f, -19) }, ItemPrefabs.OneTimeToddlerTask);

        GameObject go = Make.Object("InsanitySceneController");
        Make.Add<NetworkIdentity>(go);
        Transform canvas = Make.Add<Canvas>(Make.Ui("InsanityCanvas", go.transform)).transform;
        InsanitySceneController controller = Make.Add<InsanitySceneController>(go, c =>
        {
            c.policePrefab = NpcPrefabs.Police;
            c.spawnPoint1 = Make.Object("CopSpawnPoint1", go.transform, new Vector3(-1, 0.05f, -19)).transform;
            c.spawnPoint2 = Make.Object("CopSpawnPoint2", go.transform, new Vector3(1, 0.05f, -19)).transform;
            c.scaryAudio = Make.Clip("ScaryMusic", 90f);
            c.minLightLevel = 0.2f;
            c.maxInsanityLevel = 20f;
            c.slowlySiwtchSongsLerp = 1f;
            c.copsETA = 30f;
            c.bleedOutTimer = 45f;
            c.canvas = canvas.gameObject;
            c.copETAText = Make.Text("CopETAText", canvas);
            c.bloodLossText = Make.Text("BloodLossText", canvas);
            c.crouchText = Make.Text("CrouchText", canvas);
        });
        for (int i = 0; i < 4; i++)
        {
            controller.lights.Add(Make.Add<Light>(Make.Object("CeilingLight" + i, go.transform, new Vector3(i * 10 - 15, 3.5f, 0))));
        }
        canvas.gameObject.SetActive(false);
    }

    /// <summary>Takes the base's generic task lists out, so a level can set its own.</summary>
    public static void ClearTasks(TaskManager tasks)
    {
        foreach (string side in new[] { "GrannysTasks", "ToddlersTasks" })
        {
            Transform parent = tasks.transform.Find(side);
            while (parent.childCount > 0)
            {
                GameObject task = parent.GetChild(0).gameObject;
                task.SetActive(false);
                task.transform.SetParent(null);
                Object.Destroy(task);
            }
        }
    }
}
