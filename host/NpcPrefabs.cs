/// <summary>Police, demon and fire prefabs (placeholder until written).</summary>
public static class NpcPrefabs
{
    public static void Build()
    {
    }
}
