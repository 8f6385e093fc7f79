/// <summary>
/// Progress of an assignment case's task.
/// </summary>
public enum AssignmentCaseState
{
    NotStarted = 0,
    InProgress,
    Finished
}
