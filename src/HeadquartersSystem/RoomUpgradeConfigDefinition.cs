using System.Collections.Generic;

namespace HeadquartersSystem
{
    /// <summary>
    /// Structure to holds data related to HQ room and it's upgraded versions use in runtime
    /// </summary>
    public class RoomUpgradeConfigDefinition
    {
        public string RoomID;
        /// <summary>
        /// Entry 0 is the repair, and each later entry is one upgrade level.
        /// </summary>
        public List<RoomUpgradeConfiguration> UpgradeConfiguration;

        public class RoomUpgradeConfiguration
        {
            public string LevelName;
            /// <summary>
            /// Parallel to RoomElementAlternativePriceType. Both lists are indexed by the
            /// alternative's position.
            /// </summary>
            public List<int> RoomElementAlternativePrice;
            public List<ECurrencyTypes> RoomElementAlternativePriceType;
            public int UpgradeRushPrice;
            public ECurrencyTypes UpgradeRushPriceType;
            public int SecondsToCompleteUpgrade;
        }
    }
}
