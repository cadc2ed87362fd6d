/// <summary>
/// Enum with two values that tells breakable doors apart from breakable glass.
/// </summary>
public enum BreakableType
{
    Door,
    BreakableGlass
}
