/*
 * Opens the daily reward scene at once when the rewards manager is ready. Otherwise it shows a
 * waiting screen and checks again every frame until the manager is ready or the configured server
 * timeout passes.
 */
using System.Collections;
using UnityEngine;
using ApplangaSDK.Unity;

public class LoadDailyRewardSceneOnClick : SceneManagement.LoadSceneOnClick
{
	override public void LoadScene()
    {
        if(Singleton<DailyRewardsSystem.DailyRewardsManager>.Instance.CanOpenDailyRewardScreen() == true)
        {
            base.LoadScene();
        }
        else
        {
            StartCoroutine(WaitForDailyRewardInitialization());
        }
    }

    private IEnumerator WaitForDailyRewardInitialization()
    {
        Singleton<ScreenFadeController>.Instance.ShowWaitingScreen();

        // Time is summed from unscaled frame deltas, so a paused or slowed time scale does not
        // stretch the timeout.
        float time = 0;
        while (time < Singleton<GlobalConfigManager>.Instance.DailyRewards.ServerTimeout
            && Singleton<DailyRewardsSystem.DailyRewardsManager>.Instance.CanOpenDailyRewardScreen() == false)
        {
            yield return null;
            time += Time.unscaledDeltaTime;
        }

        Singleton<ScreenFadeController>.Instance.HideWaitingScreen();

        // Time still under the timeout means the wait ended because the manager became ready.
        // Otherwise the manager is initialized manually and a localized server-unreachable error
        // is shown.
        if (time < Singleton<GlobalConfigManager>.Instance.DailyRewards.ServerTimeout)
        {
            base.LoadScene();
        }
        else
        {
            Singleton<DailyRewardsSystem.DailyRewardsManager>.Instance.ManualInitialize();

            string serverUnreachableErrorText = Applanga.GetString("Error.System.ServerUnreachable", "Error.System.ServerUnreachable");
            Singleton<ScreenFadeController>.Instance.ShowErrorPopup(serverUnreachableErrorText);
        }
    }
}
