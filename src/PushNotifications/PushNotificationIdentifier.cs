namespace PushNotifications
{
    /// <summary>
    /// Local notifications the game schedules. The frequency config is looked up by these names.
    /// </summary>
    public enum PushNotificationIdentifier
    {
        EnergyBarFull = 0,
        AssignmentTaskCompleted,
        PoliceStationUpgradeReady,
        ProtectionSlotMaxCash
    }
}
