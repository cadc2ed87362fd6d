/// <summary>
/// The project's physics layers, as its Unity settings would name them. Layers 4, 14 and 24 are the
/// ones the scripts write or test by number (BigThrowable, FireExtinguisherCollision).
/// </summary>
public static class Layers
{
    public const int Default = 0;
    public const int IgnoreRaycast = 2;
    public const int BigItem = 4;
    public const int Ground = 8;
    public const int Player = 9;
    public const int Ragdoll = 10;
    public const int Interactable = 11;
    public const int TaskObject = 12;
    public const int Openable = 13;
    public const int HeldItem = 14;
    public const int Buff = 15;
    public const int Doll = 16;
    public const int Breakable = 17;
    public const int Fire = 24;

    public static int Mask(params int[] layers)
    {
        int mask = 0;
        foreach (int layer in layers)
        {
            mask |= 1 << layer;
        }
        return mask;
    }
}
