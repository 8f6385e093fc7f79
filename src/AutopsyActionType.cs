/// <summary>
/// What an autopsy action asks of the player.
/// </summary>
public enum AutopsyActionType
{
    Cut = 0,
    Remove,
    Reveal,
    Photo
}
