/// <summary>
/// Kind of a profile entry. Values start at 1, so an entry left at 0 matches no kind.
/// </summary>
public enum EEntryType
{
    Exonerating = 1,
    Incriminating = 2
}
