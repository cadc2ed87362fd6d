public enum TaskType
{
    Toddler,
    Granny,
    Generic,
    Hunter,
    Bully,
    PLAYER,
    Grandma = Granny,
    Senior = Granny
}
