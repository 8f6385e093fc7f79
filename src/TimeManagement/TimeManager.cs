using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using SaveSystem;
using UnityEngine;

namespace TimeManagement
{
    /// <summary>
    /// The game's clock and the register of its running timers. The current time is the server's
    /// (UTC): the offset learnt from the backend is applied to the device clock, so changing the
    /// device clock does not move the timers.
    /// </summary>
    public class TimeManager : Singleton<TimeManager>
    {
        /// <summary>
        /// ScriptData entry of the backend's "serverTime" answer: the server's UTC time, as
        /// milliseconds since 1970-01-01 or as an ISO 8601 string.
        /// </summary>
        private const string c_serverTimeKey = "serverTime";

        #region Public events
        /// <summary>
        /// Raised once, when the first answer from the backend makes the time known.
        /// </summary>
        public static event Action OnInitialized;
        #endregion

        #region Public Variables
        /// <summary>
        /// Timers by id, saved so that running timers survive a restart.
        /// </summary>
        [SaveData]
        public Dictionary<string, TimedTask> RegisteredTasks = new Dictionary<string, TimedTask>();
        #endregion

        #region Private Variables
        private TimeSpan _serverOffset = TimeSpan.Zero;
        private bool _isInitialized = false;
        #endregion

        #region Public Properties
        public Dictionary<string, TimedTask> GetTasks
        {
            get { return RegisteredTasks; }
        }
        #endregion

        #region Public Methods
        public DateTime GetCurrentTime()
        {
            return DateTime.UtcNow + _serverOffset;
        }

        public bool IsInitialized()
        {
            return _isInitialized;
        }

        /// <summary>
        /// Asks the backend for its time and waits for the answer. Without a usable answer the
        /// device clock stays in use and the manager stays uninitialized.
        /// </summary>
        public IEnumerator ManualServerTimeUpdate()
        {
            bool answered = false;
            bool timeReceived = false;

            GameSparksManager.TriggerServerTimeEvent((response) =>
            {
                if (!response.HasErrors && response.ScriptData != null && response.ScriptData.ContainsKey(c_serverTimeKey))
                {
                    _serverOffset = ParseServerTime(response.ScriptData.BaseData[c_serverTimeKey]) - DateTime.UtcNow;
                    timeReceived = true;
                }
                answered = true;
            });

            while (!answered)
            {
                yield return null;
            }

            if (!timeReceived)
            {
                Debug.LogWarning("TimeManager: the server time could not be read, the device clock is used");
                yield break;
            }

            Debug.Log("TimeManager: server time " + GetCurrentTime().ToString("o") + " (offset " + _serverOffset + ")");

            if (!_isInitialized)
            {
                _isInitialized = true;
                if (OnInitialized != null)
                    OnInitialized();
            }
        }

        /// <summary>
        /// Registers the task under the id, replacing any task already there.
        /// </summary>
        public void AddTask(string id, TimedTask task)
        {
            RegisteredTasks[id] = task;
            ForceSave();
        }

        public void RemoveTask(string id)
        {
            if (RegisteredTasks.Remove(id))
                ForceSave();
        }

        /// <summary>
        /// Null when no task has that id.
        /// </summary>
        public TimedTask GetTaskWithId(string id)
        {
            TimedTask task;
            RegisteredTasks.TryGetValue(id, out task);
            return task;
        }

        /// <summary>
        /// Saves the registered tasks at the end of this frame.
        /// </summary>
        public void ForceSave()
        {
            Singleton<SaveDataManager>.Instance.PartialSave(this, nameof(RegisteredTasks));
        }

        /// <summary>
        /// The two largest units of the span, e.g. "1d 04h", "2h 05m", "3m 07s", "45s"; without
        /// seconds the smallest unit is the minute. A negative span reads as zero.
        /// </summary>
        public static string GetHumanFormattedTimeSpan(TimeSpan timeSpan, bool showSeconds)
        {
            if (timeSpan < TimeSpan.Zero)
                timeSpan = TimeSpan.Zero;

            if (timeSpan.Days > 0)
                return string.Format("{0}d {1:00}h", timeSpan.Days, timeSpan.Hours);
            if (timeSpan.Hours > 0)
                return string.Format("{0}h {1:00}m", timeSpan.Hours, timeSpan.Minutes);
            if (!showSeconds)
                return string.Format("{0}m", timeSpan.Minutes);
            if (timeSpan.Minutes > 0)
                return string.Format("{0}m {1:00}s", timeSpan.Minutes, timeSpan.Seconds);
            return string.Format("{0}s", timeSpan.Seconds);
        }
        #endregion

        #region Private Methods
        private static DateTime ParseServerTime(object value)
        {
            string text = value as string;
            if (text != null)
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
