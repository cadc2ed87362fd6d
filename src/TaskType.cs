/// <summary>
/// Enum of task categories: five named kinds, plus PLAYER.
/// </summary>
public enum TaskType
{
    Toddler,
    Granny,
    Generic,
    Hunter,
    Bully,
    PLAYER
}
