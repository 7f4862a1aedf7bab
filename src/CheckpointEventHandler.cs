/// <summary>
/// Callback that receives the checkpoint an event is about.
/// </summary>
public delegate void CheckpointEventHandler(Checkpoint cp);
