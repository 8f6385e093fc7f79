/*
 * Drives the daily rewards window. It binds each tile to its day index, tracks the selected tile,
 * and switches the bottom panel between claim and waiting states based on the manager. Claim asks
 * the manager to claim on the server and, on success, plays the selected tile's claim animation. A
 * coroutine then shows the countdown once per second until claiming is allowed again and rebuilds
 * the window. A failed claim shows an error popup whose close invokes _onClose.
 */
using System.Collections;
using System.Collections.Generic;
using ApplangaSDK.Unity;
using DailyRewardsSystem;
using StaffSystem;
using UnityEngine;
using UnityEngine.UI;

namespace DailyRewardsSystem
{
    public class DailyRewardsWindowHandler : Singleton<DailyRewardsWindowHandler>, IWindowHandler
    {
        [Header("Top Content")]
        [SerializeField, Tooltip("List with all the daily rewards objects references")]
        private DailyRewardObject[] _rewards;

        [Header("Bottom Content")]
        [SerializeField, Tooltip("Panel that handles the waiting state")]
        private Animator _bottomController;
        [SerializeField, Tooltip("Label for the reward description")]
        private Text _rewardDescription;
        [SerializeField, Tooltip("Claim Button Reference")]
        private Button _claimButton;
        [SerializeField, Tooltip("Label for the waiting time")]
        private Text _waitingLabel;

        private int _selectedDay;
        private GameObject _root;

        [SerializeField]
        private UnityEngine.Events.UnityEvent _onClose;

        protected override void onAwake()
        {
            // Only the first child is shown or hidden, so this object stays active and can keep
            // running the countdown coroutine.
            _root = transform.GetChild(0).gameObject;
            // Init reads the counter as it is at awake time; RestartWindow runs Init again later
            // with the current value.
            Init();
            HideWindow();
        }

        private void Init()
        {
            // Selection starts on the next day to claim, so the counter must be below the number
            // of tiles.
            _selectedDay = DailyRewardsManager.Instance.DaysRewarded;
            for (int i = 0; i < _rewards.Length; i++)
            {
                // Each tile's index is also its day index in the config list, so there must not be
                // more tiles than configured days.
                _rewards[i].Init(i);
            }

            SelectDailyReward(_rewards[_selectedDay]);
        }

        public void ShowWindow(params object[] args)
        {
            _root.SetActive(true);
            RefreshWindow();
            // HideWindow undoes this registration.
            DistrictSceneController.RegisterWindowHandler(this);
        }

        public void HideWindow()
        {
            // Stopping all coroutines ends any running countdown before the window is hidden.
            StopAllCoroutines();
            _root.SetActive(false);
            DistrictSceneController.UnregisterWindowHandler(this);
        }

        public void SetActive(bool isActive)
        {
            _root.SetActive(isActive);
        }

        public void SelectDailyReward(DailyRewardObject reward)
        {
            // The guard skips clearing the old highlight when _selectedDay is out of range.
            if (_selectedDay >= 0 && _selectedDay < _rewards.Length)
            {
                _rewards[_selectedDay].ToggleSelectionHighlight(false);
            }

            _selectedDay = reward.Day;

            // While waiting for the timer, only the tracked day changes; the claim button and
            // description keep their previous state.
            if (DailyRewardsManager.Instance.CanClaimDailyReward())
            {
                // The button is enabled only when the selected tile is the day the manager will
                // claim.
                _claimButton.interactable = (_selectedDay == DailyRewardsManager.Instance.DaysRewarded);
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("amount", reward.RewardItem.Amount.ToString());
                if (reward.RewardItem.rewardType == DailyRewardItem.DailyRewardType.eGachaBox)
                {
                    // Gacha names are looked up as "Store." plus the ID, with the raw ID as
                    // fallback text.
                    parameters.Add("id", Applanga.GetString("Store." + reward.RewardItem.RewardID, reward.RewardItem.RewardID));
                }

                if (reward.RewardItem.rewardType == DailyRewardItem.DailyRewardType.eIndividualStaff)
                {
                    // DailyRewardItem only types an entry as staff when this key exists in the
                    // staff database, so the lookup finds it.
                    parameters.Add("id", Singleton<StaffManager>.Instance.MainDataBase.DB[reward.RewardItem.RewardID].Name);
                }
                // The fallback text is the key followed by the placeholders, so a missing
                // translation still shows the values.
                _rewardDescription.text = Applanga.GetString(reward.RewardData.DescriptionKey, reward.RewardData.DescriptionKey + " %{id} : %{amount}", parameters);
            }
        }

        private void RefreshWindow()
        {
            if (DailyRewardsManager.Instance.CanClaimDailyReward())
            {
                _bottomController.SetBool("CanClaim", true);
                _bottomController.SetBool("DefaultClaimReady", false);
            }
            else
            {
                // While waiting, the countdown coroutine updates the label and rebuilds the window
                // when claiming becomes possible.
                StartCoroutine(UpdateTimer());
                _bottomController.SetBool("DefaultClaimReady", true);
            }

            for (int i = 0; i < _rewards.Length; i++)
            {
                _rewards[i].UpdateState();
            }
        }

        public void Claim()
        {
            if (DailyRewardsManager.Instance.CanClaimDailyReward())
            {
                DailyRewardsManager.Instance.ClaimDailyReward(() =>
                {
                    // The tile at _selectedDay when the claim succeeds plays the animation, and
                    // the bottom panel changes only after it finishes.
                    _rewards[_selectedDay].Claim(() =>
                    {
                        _bottomController.SetBool("CanClaim", false);
                        StartCoroutine(UpdateTimer());
                        //Avoid refresh if resetting the rewards
                        if (DailyRewardsManager.Instance.DaysRewarded != 0)
                        {
                            RefreshWindow();
                        }
                    });
                },
                () =>
                {
                    _claimButton.interactable = true;
                    string errorMsg = Applanga.GetString(Constants.KEY_E_DailyReward, Constants.KEY_E_DailyReward);
                    ScreenFadeController.Instance.ShowErrorPopup(errorMsg, () =>
                    {
                        if (_onClose != null)
                        {
                            _onClose.Invoke();
                        }
                    });
                });
            }
        }

        private IEnumerator UpdateTimer()
        {
            // Polls once per second; TimeForNextReward is empty once the manager has cleared its
            // task.
            while (!DailyRewardsManager.Instance.CanClaimDailyReward())
            {
                _waitingLabel.text = DailyRewardsManager.Instance.TimeForNextReward;
                yield return new WaitForSeconds(1f);
            }

            // Rebuilding re-reads the counter, so the newly claimable day becomes selected and
            // highlighted.
            RestartWindow();
        }

        public void RestartWindow()
        {
            Init();
            RefreshWindow();
        }
    }
}
