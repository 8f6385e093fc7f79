namespace HeadquartersSystem
{
    /// <summary>
    /// Progress of a room's upgrade task. RoomProfileData reports Running and ReadyToComplete;
    /// HeadquartersManager names the same two states InProgress and Finished.
    /// </summary>
    public enum ERoomUpgradeState
    {
        NotStarted = 0,
        Running,
        ReadyToComplete,
        InProgress = Running,
        Finished = ReadyToComplete
    }
}
