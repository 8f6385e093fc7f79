namespace NarrativesSystem
{
    /// <summary>
    /// Expression a character's portrait shows.
    /// </summary>
    public enum EEmotionsList
    {
        eNormal = 0
    }
}
