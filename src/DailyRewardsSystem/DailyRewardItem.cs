/*
 * Builds one daily reward entry from GameSparks data, reading its ID and amount and working out
 * its type from the ID.
 */
using System.Linq;
using GameSparks.Core;

namespace DailyRewardsSystem
{
    [System.Serializable]
    public class DailyRewardItem
    {
        public enum DailyRewardType
        {
            /// <summary>
            /// Numbering starts at 100, so the members run 100 to 104 and none of them equals the
            /// enum's default value 0.
            /// </summary>
            eSoftCurrency = 100,
            eHardCurrency,
            eEnergyRefill,
            eGachaBox,
            eIndividualStaff
        };

        public string RewardID;
        public DailyRewardType rewardType;
        public int Amount;

        public DailyRewardItem(GSData gsData)
        {
            RewardID = gsData.GetString("RewardID");
            // GetInt gives a nullable value, so an entry without "Amount" makes .Value throw
            // InvalidOperationException.
            Amount = gsData.GetInt("Amount").Value;

            // Order matters: a staff database key wins over a gacha ID, and both win over the
            // fixed currency and energy IDs. An ID that matches none leaves rewardType at 0, which
            // is not any named member.
            if (StaffSystem.StaffManager.Instance.MainDataBase.DB.ContainsKey(RewardID))
            {
                rewardType = DailyRewardType.eIndividualStaff;
            }
            else if (GameSparksManager.s_gachaComparisonArray.Contains(RewardID))
            {
                rewardType = DailyRewardType.eGachaBox;
            }
            else if (RewardID == "soft_currency")
            {
                rewardType = DailyRewardType.eSoftCurrency;
            }
            else if (RewardID == "hard_currency")
            {
                rewardType = DailyRewardType.eHardCurrency;
            }
            else if (RewardID == "energy_refill")
            {
                rewardType = DailyRewardType.eEnergyRefill;
            }
        }
    }
}
