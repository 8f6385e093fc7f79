namespace NarrativesSystem
{
    /// <summary>
    /// Characters that can speak in a narrative or originate a case. eNone is the default and
    /// marks an empty portrait slot.
    /// </summary>
    public enum ECharactersList
    {
        eNone = 0,
        eHomicideDet
    }
}
