namespace HeadquartersSystem
{
    /// <summary>
    /// Structure intended to hold the info related with a specific unlock config
    /// </summary>
    public class RoomUpgradeUnlockConfigDefinition
    {
        #region Variables
        /// <summary>
        /// Identifies the room whose upgrade level this entry unlocks.
        /// </summary>
        public string UnlockedRoomID;
        public int LevelUnlocked;
        /// <summary>
        /// The minimum total number of cases the player must have before this level unlocks.
        /// </summary>
        public int MinAmountOfTotalCasesToUnlock;
        #endregion
    }
}
