/*
 * Grants in-game currency carried in push notification payloads. Awake hooks two static handlers
 * onto PushNotificationHandler's received and opened events. Each handler checks the payload's
 * additional data for a Reward key and an unseen notification ID, then starts a coroutine that
 * waits for GameSparksManager.Instance to be ready before crediting the currency through
 * PlayerProfile. A static set of processed IDs, shared by both handlers, stops one notification
 * from paying out twice when it is both received and opened.
 */
using System.Collections;
using System.Collections.Generic;
using ApplangaSDK.Unity;
using UnityEngine;

namespace PushNotifications
{
  public class PushNotificationRewardHandler : MonoBehaviour
  {
    private const string AdditionalData_Key_Reward = "Reward";
    private const string AdditionalData_Value_Currencies = "Currencies";
    private const string AdditionalData_Key_Type = "Type";
    private const string AdditionalData_Key_Amount = "Amount";

    /// <summary>
    /// Kept only in memory for the running process; static, so every instance and both handlers
    /// share it.
    /// </summary>
    private static readonly HashSet<string> processedNotificationIds = new HashSet<string>();

    void Awake()
    {
      // Removing before adding keeps each static handler subscribed once, even if several
      // instances wake or Awake runs again.
      PushNotificationHandler.OnNotificationOpened -= HandleNotificationOpened;
      PushNotificationHandler.OnNotificationReceived -= HandleNotificationReceived;
      PushNotificationHandler.OnNotificationOpened += HandleNotificationOpened;
      PushNotificationHandler.OnNotificationReceived += HandleNotificationReceived;
    }

    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
      OSNotificationPayload payload = result.notification.payload;
      var rewardedMsgData = payload.additionalData;
      string message = payload.body;
      string buttonId = result.action.actionID;
      string debugMessage = "Notification opened with text: " + message;
      // MarkProcessed is evaluated last, so only notifications that carry a reward get their ID
      // recorded; the coroutine is started through CoroutineUtils because this method is static.
      if (rewardedMsgData != null && rewardedMsgData.ContainsKey(AdditionalData_Key_Reward) && MarkProcessed(payload.notificationID))
        CoroutineUtils.Start(ProcessRewardedNotification(rewardedMsgData));

      if (buttonId != null)
      {
        debugMessage = "Pressed ButtonId: " + buttonId;
      }
    }

    private static void HandleNotificationReceived(OSNotification notification)
    {
      OSNotificationPayload payload = notification.payload;
      var rewardedMsgData = payload.additionalData;
      string message = payload.body;
      string debugMessage = "Notification received with text: " + message;

      if (rewardedMsgData != null && rewardedMsgData.ContainsKey(AdditionalData_Key_Reward) && MarkProcessed(payload.notificationID))
        CoroutineUtils.Start(ProcessRewardedNotification(rewardedMsgData));
    }

    /// <summary>
    /// Returns true when the notification should be rewarded now: its ID is seen for the first
    /// time, or its ID is null or empty, and such IDs are never deduplicated.
    /// </summary>
    private static bool MarkProcessed(string notificationId)
    {
      if (string.IsNullOrEmpty(notificationId))
        return true;
      return processedNotificationIds.Add(notificationId);
    }

    private static IEnumerator ProcessRewardedNotification(Dictionary<string, object> rewardedMsgData)
    {
      // Checks once per frame until the manager exists, reports itself initialized and has a
      // non-empty user ID; until then the reward waits.
      while (GameSparksManager.Instance == null || !GameSparksManager.Instance.IsInitialized || GameSparksManager.Instance.UserID == string.Empty || GameSparksManager.Instance.UserID == null)
        yield return null;

      object rewardType = null;
      // Only the case-sensitive value "Currencies" leads to a grant; any other Reward value ends
      // the coroutine with nothing done.
      if (rewardedMsgData.TryGetValue(AdditionalData_Key_Reward, out rewardType) && string.Equals(rewardType.ToString(), AdditionalData_Value_Currencies))
      {
        ProcessCurrencyReward(rewardedMsgData);
      }
    }


    private static void ProcessCurrencyReward(Dictionary<string, object> rewardedMsgData)
    {
      object currencyType = null;
      object currencyAmount = null;
      if (rewardedMsgData.TryGetValue(AdditionalData_Key_Type, out currencyType)
      && rewardedMsgData.TryGetValue(AdditionalData_Key_Amount, out currencyAmount))
      {
        ECurrencyTypes type = GameSparksManager.GetCurrencyType(currencyType.ToString());
        int amount = 0;
        // Amount goes through ToString, so a number or a string both work: 50 or "50" gives 50,
        // while "12.5" fails to parse and nothing is granted.
        if (int.TryParse(currencyAmount.ToString(), out amount))
        {
          // Soft currency is credited with the cash source set to push notification, hard currency
          // with the gold source; any other currency type is ignored.
          switch (type)
          {
            case ECurrencyTypes.eSoftCurrency:
              PlayerProfile.Instance.ModifyCurrency(type, amount, false, AnalyticsSystem.EGoldSources.eNone, AnalyticsSystem.ECashSources.ePushNotification, AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.EGoldProductPurchasable.eNone);
              break;
            case ECurrencyTypes.eHardCurrency:
              PlayerProfile.Instance.ModifyCurrency(type, amount, false, AnalyticsSystem.EGoldSources.ePushNotification, AnalyticsSystem.ECashSources.eNone, AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.EGoldProductPurchasable.eNone);
              break;
          }
        }
      }
    }

  }
}
