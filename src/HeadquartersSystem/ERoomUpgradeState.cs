namespace HeadquartersSystem
{
    /// <summary>
    /// Progress of a room's upgrade task.
    /// </summary>
    public enum ERoomUpgradeState
    {
        NotStarted = 0,
        InProgress,
        Running,
        ReadyToComplete,
        Finished
    }
}
