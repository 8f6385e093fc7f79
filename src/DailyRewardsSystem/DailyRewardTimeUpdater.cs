/*
 * Keeps a text label showing the time left until the next daily reward. A coroutine started on
 * enable refreshes the label from the rewards manager once per second, and OnDisable stops it.
 * When the manager returns an empty string, the label shows the localized "Claim" text instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace DailyRewardsSystem
{
    public class DailyRewardTimeUpdater : MonoBehaviour
    {
        public Text timeText;

        bool isApplicationQuiting;
        /// <summary>
        /// Holds the running coroutine so OnDisable can stop that exact instance.
        /// </summary>
        IEnumerator updateUI;

        public void OnEnable()
        {
            timeText.text = DailyRewardsManager.Instance.TimeForNextReward;
            updateUI = UpdateTime();
            StartCoroutine(updateUI);
        }

        void OnApplicationQuit()
        {
            isApplicationQuiting = true;
        }

        void OnDisable()
        {
            // The flag set in OnApplicationQuit skips the stop during application shutdown.
            if (isApplicationQuiting == false)
            {
                StopCoroutine(updateUI);
            }
        }

        public IEnumerator UpdateTime()
        {
            while (true)
            {
                timeText.text = DailyRewardsManager.Instance.TimeForNextReward;

                if (string.IsNullOrEmpty(timeText.text))
                {
                    timeText.text = ApplangaSDK.Unity.Applanga.GetString("Common.Claim", "Claim");
                }

                yield return new WaitForSeconds(1f);
            }
        }

    }
}
