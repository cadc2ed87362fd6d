/// <summary>Level 3's own controllers (placeholder until written).</summary>
public static class Level3Scene
{
    public static void Build(TaskManager tasks)
    {
    }
}
