/// <summary>
/// Which kind of timed process the timed process window shows.
/// </summary>
public enum TimedProcessType
{
    Assignment = 0,
    Timegate
}
