namespace HeadquartersSystem
{
    /// <summary>
    /// State of a headquarters room. Idle is the default.
    /// </summary>
    public enum ERoomState
    {
        Idle = 0,
        Upgrading
    }
}
