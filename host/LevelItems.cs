/// <summary>The items of a level (placeholder until written).</summary>
public static class LevelItems
{
    public static void Build(int level, TaskManager tasks)
    {
    }
}
