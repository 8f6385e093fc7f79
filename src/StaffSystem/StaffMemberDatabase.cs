/*
 * ScriptableObject asset that holds the staff card list and a lookup dictionary by UID, rebuilt
 * after each deserialization. Each StaffCard pairs fixed asset data with a RosterPointer to the
 * owned instance, which supplies level, duplicates and fatigue timing. Bonus, cash, cost and time
 * values are computed on every read from the global config singleton, using the card's rarity and,
 * where passed or needed, a level.
 */
using UnityEngine;
using System.Collections.Generic;

namespace StaffSystem
{
    [CreateAssetMenu(menuName = "Staff/Card Database")]
    public class StaffMemberDatabase : ScriptableObject, ISerializationCallbackReceiver
    {
        [System.Serializable]
        public class StaffCard
        {
            public string UID;
            public string Name;

            /// <summary>
            /// The computed properties below read RosterPointer.Level, not this field.
            /// </summary>
            [System.ObsoleteAttribute("This value doesn't represent the current level of the Staff Instance!!")]
            public int Level;
            public EStaffType Type;
            public EStaffRarity Rarity;
            public Sprite CardImage;

            public GameObject FigurinePrefab;
            public Color CardColor;

            public int MinutesToRecover = 2;
            public int EnergyRecoveryRate = 5;

            /// <summary>
            /// Hidden from the inspector; nearly every computed property dereferences it, so it
            /// must be set before they are read.
            /// </summary>
            [HideInInspector]
            public RosterItem RosterPointer;

            /// <summary>
            /// Copies identity, visuals and the roster pointer; Level, MinutesToRecover and
            /// EnergyRecoveryRate are not copied, so the copy gets the field defaults of 0, 2 and
            /// 5.
            /// </summary>
            public StaffCard(StaffCard toClone)
            {
                this.UID = toClone.UID;
                this.Name = toClone.Name;
                this.Type = toClone.Type;
                this.Rarity = toClone.Rarity;
                this.CardImage = toClone.CardImage;
                this.FigurinePrefab = toClone.FigurinePrefab;
                this.CardColor = toClone.CardColor;
                this.RosterPointer = toClone.RosterPointer;
            }

            // Generic Attributes from the Staff Card
            public int HintsGranted
            { 
                get
                {
                    // Read from the config's per-rarity table on every access.
                    return Singleton<GlobalConfigManager>.Instance.Staff.HintsPerRarity[this.Rarity];
                }
            }
            public float ScoreMultiplier
            {
                get
                {
                    // Rarities with an enum value of 2 or more get the configured score
                    // multiplier; lower ones get 1, which the medium card shows as inactive.
                    return (int)Rarity >= 2 ? (float)Singleton<GlobalConfigManager>.Instance.Staff.ScoreMultiplier : 1f;
                }
            }
            public float ReputationMultiplier
            {
                get
                {
                    // Same pattern from enum value 3 upward; below that the multiplier is 1.
                    return (int)Rarity >= 3 ? (float)Singleton<GlobalConfigManager>.Instance.Staff.ReputationMultiplier : 1f;
                }
            }

            public float CashGenerationRate
            {
                get
                {
					// Divides the configured amount by 60, so a config value of 120 gives a rate
					// of 2.
					return (float)(Singleton<GlobalConfigManager>.Instance.Staff.GetProtectCashGenerated(this.RosterPointer.Level, this.Rarity) / 60.0);
                }
            }
            public float MaxCashGeneration
            {
                get
                {
                    return (float)Singleton<GlobalConfigManager>.Instance.Staff.GetProtectMaxCash(this.RosterPointer.Level, this.Rarity);
                }
            }
            /// <summary>
            /// Remaining cooldown is FatigueCooldown minus (now - LastTimeUsed); the resulting
            /// seconds are priced by the rush cost table.
            /// </summary>
            public int GoldToRecoverFatigue
            {
                get
                {
					// Example: a 600-second cooldown used 200 seconds ago leaves 400 seconds to
					// price.
					return Singleton<GlobalConfigManager>.Instance.GoldNeededToRush((System.TimeSpan.FromSeconds(RosterPointer.FatigueCooldown) - (Singleton<TimeManagement.TimeManager>.Instance.GetCurrentTime() - RosterPointer.LastTimeUsed)).TotalSeconds);
                }
            }

            public float MultiplierTimeBenefit(int currentLevel)
            {
                return 0.1f;
            }

            /// <summary>
            /// How many duplicates to level up computing the current rarity
            /// </summary>
            public int DuplicatesToLevel(int targetLevel)
            {
                // The level is clamped to the max level, so with a max of 10, asking for level 12
                // returns the level 10 requirement.
                return GlobalConfigManager.Instance.Staff.GetDuplicatesToLvlUp(Mathf.Min(targetLevel, GlobalConfigManager.Instance.Staff.MaxStaffLevel), this.Rarity);
            }
            /// <summary>
            /// Get the amount of soft currency needed to level up to the targetLevel. Computation made using the card's rarity
            /// </summary>
            public int UpgradeCostSoftCurrency(int targetLevel)
            {
                // Unlike DuplicatesToLevel, the level here is passed on unclamped.
                return GlobalConfigManager.Instance.Staff.GetCashToLvlUp(targetLevel, Rarity);
            }
            public int TrainingRushCost(double timeLeft)
            {
                // Prices any remaining time with the same rush table that GoldToRecoverFatigue
                // uses.
                return GlobalConfigManager.Instance.GoldNeededToRush(timeLeft);
            }
            /// <summary>
            /// Get the training time needed to level up a character to a targetLevel. Computation made using the card's rarity
            /// </summary>
            public int UpgradeTimeRequirement(int targetLevel)
            {
                return GlobalConfigManager.Instance.Staff.GetTrainingTime(targetLevel, this.Rarity);
            }
        }


        /// <summary>
        /// Source list edited in the asset; DB is built from it.
        /// </summary>
        [SerializeField]
        public StaffCard[] _cardDB;

        /// <summary>
        /// Database of Cards, retrieved by Card ID.
        /// </summary>
        [HideInInspector]
        public Dictionary<string, StaffCard> DB;

        /// <summary>
        /// Nothing to write back, since DB is derived only from the array.
        /// </summary>
        public void OnBeforeSerialize()
        {
            
        }
        public void OnAfterDeserialize()
        {
            // Unity does not serialize dictionaries, so the lookup is rebuilt from scratch after
            // every load.
            DB = new Dictionary<string, StaffCard>();

            for(int i = 0; i < _cardDB.Length; i++)
            {
                // Add rejects a repeated key, so each UID in the list must be unique.
                DB.Add(_cardDB[i].UID, _cardDB[i]);
            }
        }
    }
}
