/*
 * Asset that ties one reward type to a localization key and two icon paths, and loads whichever
 * icon fits the amount granted.
 */
using UnityEngine;

namespace DailyRewardsSystem
{
    [CreateAssetMenu(fileName = "DailyRewardData", menuName = "Daily Rewards/Daily Reward Data", order = 0)]
    public class DailyRewardData : ScriptableObject
    {
        public DailyRewardItem.DailyRewardType Type;

        [ApplangaKey]
        [Tooltip("Localization key for the descriptions")]
        public string DescriptionKey;
        [Tooltip("Icon when the amount received is small")]
        [AssetPath(true, false)]
        public string _smallAmountIconPath;
        [Tooltip("Icon when the amount received is big")]
        [AssetPath(true, false)]
        public string _bigAmountIconPath;
        [Tooltip("if the amout received is bigger than the amount treshold use bigAmountIcon, otherwise use small amount icon")]
        public int _amountTreshold = -1;

        public Sprite GetSprite(int amountReceived)
        {
            // Only an amount strictly above the threshold picks the big icon: with a threshold of
            // 10, amount 10 loads the small icon and 11 the big one, and the default of -1 sends
            // any amount of 0 or more to the big icon.
            return Resources.Load<Sprite>(amountReceived > _amountTreshold ? _bigAmountIconPath : _smallAmountIconPath);
        }
    }
}
