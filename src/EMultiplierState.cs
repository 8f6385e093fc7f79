/// <summary>
/// State of one multiplier bar section. Each name is also an Animator bool parameter.
/// </summary>
public enum EMultiplierState
{
    eEmpty = 0,
    eIdle,
    eActive
}
