/*
 * One day's tile in the daily rewards window. Init binds it to a zero-based day index, sets its
 * label, config item and icon, and UpdateState sets animator flags from the manager's day counter.
 * A click passes the selection to the window handler, and Claim plays the claim animation and then
 * runs a callback.
 */
using System;
using ApplangaSDK.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace DailyRewardsSystem
{
    public class DailyRewardObject : MonoBehaviour
    {
        [SerializeField]
        private Text _dayLabel;
        [SerializeField]
        private Image _rewardIcon;
        [SerializeField]
        private Animator _animator;

        public int Day { private set; get; }
        public DailyRewardData RewardData { private set; get; }
        public DailyRewardItem RewardItem { private set; get; }

        public void Init(int day)
        {
            Day = day;

            // Indices are zero-based, so day 0 is labelled "Day 1" unless it is today.
            if (day == DailyRewardsManager.Instance.Today)
            {
                _dayLabel.text = Applanga.GetString("DailyRewards.Today", "Today");
            }
            else
            {
                _dayLabel.text = Applanga.GetString("DailyRewards.Day", "Day {0}", day + 1);
            }

            // The day index reads the config list directly, so it must be below that list's count.
            RewardItem = GlobalConfigManager.Instance.DailyRewards.DailyRewardItems[day];
            // The dictionary lookup throws KeyNotFoundException if no DailyRewardData asset is
            // registered for this reward type.
            RewardData = DailyRewardsManager.Instance.DailyRewardsData[RewardItem.rewardType];
            _rewardIcon.sprite = RewardData.GetSprite(RewardItem.Amount);

            UpdateState();
        }

        public void UpdateState()
        {
            // Days below the counter are already claimed and shown inactive; the counter's day and
            // later days stay active.
            if (DailyRewardsManager.Instance.DaysRewarded > Day)
            {
                _animator.SetBool("ActiveReward", false);
            }
            else if (DailyRewardsManager.Instance.DaysRewarded <= Day)
            {
                _animator.SetBool("ActiveReward", true);
            }

            // Only the tile at the counter is highlighted, and it is marked current only while the
            // manager allows a claim.
            if (DailyRewardsManager.Instance.DaysRewarded == Day)
            {
                _animator.SetBool("HighlightReward", true);
                _animator.SetBool("CurrentReward", DailyRewardsManager.Instance.CanClaimDailyReward());
            }
            else
            {
                _animator.SetBool("HighlightReward", false);
            }
        }

        public void OnClick()
        {
            ToggleSelectionHighlight(true);
            DailyRewardsWindowHandler.Instance.SelectDailyReward(this);
        }

        public void ToggleSelectionHighlight(bool enable)
        {
            // The highlighted tile ignores tap selection, so its highlight state is never replaced
            // by the tap state.
            if (_animator.GetBool("HighlightReward"))
            {
                return;
            }

            _animator.SetBool("TapReward", enable);
        }

        public void Claim(Action onAnimationEnd)
        {
            _animator.SetTrigger("Claim");
            // The wait runs as a coroutine on this tile, so Unity stops it and skips the callback
            // if the tile is disabled or destroyed first.
            StartCoroutine(_animator.WaitForAnimationEnd("ClaimReward", onAnimationEnd));
        }
    }
}
