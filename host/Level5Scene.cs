/// <summary>Level 5's own controllers (placeholder until written).</summary>
public static class Level5Scene
{
    public static void Build(TaskManager tasks)
    {
    }
}
