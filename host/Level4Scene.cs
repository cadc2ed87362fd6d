/// <summary>Level 4's own controllers (placeholder until written).</summary>
public static class Level4Scene
{
    public static void Build(TaskManager tasks)
    {
    }
}
