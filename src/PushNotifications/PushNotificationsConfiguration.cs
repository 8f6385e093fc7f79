/*
 * Holds the game's push notification templates as a ScriptableObject asset: a serialized list of
 * entries, each tying an identifier to a localization key and a minimum schedule. Callers look up
 * an entry through the identifier indexer and call one of its Push overloads. Each overload drops
 * requests scheduled below the minimum. It then refreshes the entry's frequency from the
 * Frequencies table of GameNotifications, keyed by the identifier's string form, and hands the
 * text to PushNotificationHandler.PostNotification.
 */
using System;
using System.Collections.Generic;
using ApplangaSDK.Unity;

namespace PushNotifications
{
  using UnityEngine;

  [CreateAssetMenu(fileName = "PushNotifications", menuName = "Game Push Notifications/Create Configuration", order = 1)]
  public class PushNotificationsConfiguration : ScriptableObject
  {

    [SerializeField]
    private List<PushNotificationEntry> _pushNotificationsEntries = new List<PushNotificationEntry>();

    public List<PushNotificationEntry> PushNotificationsEntries { get { return _pushNotificationsEntries; } }

    public PushNotificationEntry this [PushNotificationIdentifier i]
    {
      get
      {
        // Returns null when no entry has that identifier.
        return _pushNotificationsEntries.Find(x => x.Identifier == i);
      }
      set
      {
        // Only replaces an existing entry; for an unknown identifier FindIndex yields -1 and the
        // list indexer throws ArgumentOutOfRangeException.
        _pushNotificationsEntries[_pushNotificationsEntries.FindIndex(x => x.Identifier == i)] = value;
      }
    }

    [Serializable]
    public class PushNotificationEntry
    {

      [SerializeField]
      private string _localizationKey;

      [SerializeField]
      private PushNotificationIdentifier _identifier;

      [SerializeField]
      private int _minimumSchedule;
      /// <summary>
      /// Not serialized; Push fills it from the frequency table and keeps it, so a later push whose
      /// lookup misses reuses the last value found, or null if none was ever found.
      /// </summary>
      private PushFrequencyConfiguration _frequency; 
      
      public string MessageKey
      {
        get
        {
          return _localizationKey;
        }
      }


      public string Message
      {
        get
        {
          // The key is passed again as the default text.
          return Applanga.GetString(_localizationKey, _localizationKey);
        }
      }


      public PushNotificationIdentifier Identifier
      {
        get { return _identifier; }
      }

      public PushFrequencyConfiguration Frequency
      {
        get
        {
          return _frequency;
        }
      }

      public void Push(string message, int schedule, Action<Dictionary<string, object>> onNotificationSuccess = null, Action<Dictionary<string, object>> onNotificationFailure = null)
      {
        // Requests below the configured minimum are dropped silently and neither callback runs;
        // with a minimum of 60, a schedule of 30 posts nothing.
        if (schedule < _minimumSchedule)
          return;

        var frequency = new PushFrequencyConfiguration();
        // The new instance is only an initial value; TryGetValue overwrites the local, and
        // _frequency changes only on a hit.
        if(Singleton<GameNotifications>.Instance.Frequencies.TryGetValue(this.Identifier.ToString(), out frequency))
        {
          this._frequency = frequency;
        }

        PushNotificationHandler.PostNotification(message, schedule, onNotificationSuccess, onNotificationFailure, this._frequency);
      }

      public void Push(int schedule, Action<Dictionary<string, object>> onNotificationSuccess = null, Action<Dictionary<string, object>> onNotificationFailure = null)
      {
        if (schedule < _minimumSchedule)
          return;

        var frequency = new PushFrequencyConfiguration();
        if (Singleton<GameNotifications>.Instance.Frequencies.TryGetValue(this.Identifier.ToString(), out frequency))
        {
          this._frequency = frequency;
        }

        PushNotificationHandler.PostNotification(this.Message, schedule, onNotificationSuccess, onNotificationFailure, this._frequency);
      }

      public void Push(object[] format, int schedule, Action<Dictionary<string, object>> onNotificationSuccess = null, Action<Dictionary<string, object>> onNotificationFailure = null)
      {
        if (schedule < _minimumSchedule)
          return;
        var frequency = new PushFrequencyConfiguration();
        if (Singleton<GameNotifications>.Instance.Frequencies.TryGetValue(this.Identifier.ToString(), out frequency))
        {
          this._frequency = frequency;
        }

        // Message is used as a composite format string: "{0} coins await" with format {100} gives
        // "100 coins await". A placeholder index past the end of the array throws FormatException.
        string customMsg = String.Format(this.Message, format);
        PushNotificationHandler.PostNotification(customMsg, schedule, onNotificationSuccess, onNotificationFailure, this._frequency);
      }
    }
  }
}
