namespace RandomCaseGeneration
{
    /// <summary>
    /// Minigame kinds a generated case can hold; a theme's gameType picks which of its variation
    /// lists is used.
    /// </summary>
    public enum RCGGameTypes
    {
        Scan,
        Match,
        Reveal,
        TimeGate,
        Inspect,
        HiddenObject,
        Autopsy
    }
}
