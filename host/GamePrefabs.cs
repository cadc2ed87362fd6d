/// <summary>
/// The prefabs, built once at each start and kept out of the running scene, as Unity keeps its prefab
/// assets.
/// </summary>
public static class GamePrefabs
{
    public static void Build()
    {
        UnityEngine.EngineLoop.BuildingPrefabs = true;
        try
        {
            PlayerPrefabs.Build();
            ItemPrefabs.Build();
            NpcPrefabs.Build();
        }
        finally
        {
            UnityEngine.EngineLoop.BuildingPrefabs = false;
        }
    }
}
