/// <summary>
/// Kind of controllable body, checked by checkpoints before they collect it.
/// </summary>
public enum PhysTypeSystem
{
    Aircraft,
    Vehicle,
    Trailer,
    Person
}
