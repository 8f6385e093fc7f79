using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using PushNotifications;
using UnityEngine;

namespace TimeManagement
{
    /// <summary>
    /// A countdown on the server clock. The duration is Hours + Minutes + Seconds; starting it
    /// fixes StartTime and FinishTime, and those two are what the save keeps, so a task read back
    /// after a restart resumes where it was. Never started means FinishTime is DateTime.MinValue.
    /// </summary>
    [Serializable]
    public class TimedTask
    {
        #region Public Variables
        public int Hours;
        public int Minutes;
        public int Seconds;

        public DateTime StartTime = DateTime.MinValue;
        public DateTime FinishTime = DateTime.MinValue;

        /// <summary>
        /// Staff UIDs working on the task. Reset leaves them, so a claim can still read them.
        /// </summary>
        public List<string> AssignedStaffs = new List<string>();
        #endregion

        #region Private Variables
        /// <summary>
        /// OneSignal id of the "task finished" push, saved with the task so it can be cancelled
        /// after a restart. PushNotificationHandler.TemporalId while the post is on its way.
        /// </summary>
        [JsonProperty]
        private string _pushNotificationId = string.Empty;

        /// <summary>
        /// Raised by StopTask and Reset; a wait started under an older value ends without calling
        /// back.
        /// </summary>
        private int _run = 0;
        private int _lastSecondsLeft = -1;
        private int _lastCheckedFrame = -1;
        private bool _lastCheckResult = false;
        #endregion

        #region Public Properties
        [JsonIgnore]
        public TimeSpan TotalTime
        {
            get { return new TimeSpan(Hours, Minutes, Seconds); }
        }

        /// <summary>
        /// The whole duration while not started, zero once the finish time has passed.
        /// </summary>
        [JsonIgnore]
        public TimeSpan TimeLeft
        {
            get
            {
                if (FinishTime == DateTime.MinValue)
                    return TotalTime;

                TimeSpan left = FinishTime - TimeManager.Instance.GetCurrentTime();
                return left > TimeSpan.Zero ? left : TimeSpan.Zero;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts the countdown now (the times are set on this call, before the first frame) and
        /// returns the coroutine that calls onDone once the finish time is reached.
        /// </summary>
        public IEnumerator StartTask(Action onDone)
        {
            RestartTask();
            return WaitUntilFinished(_run, onDone);
        }

        /// <summary>
        /// Waits for the finish time already set (a task loaded from the save); a task that was
        /// never started starts now. A finish time in the past calls back on the first step.
        /// </summary>
        public IEnumerator ResumeTask(Action onDone)
        {
            if (FinishTime == DateTime.MinValue)
                return StartTask(onDone);

            return WaitUntilFinished(_run, onDone);
        }

        /// <summary>
        /// Restarts the countdown from now; coroutines already waiting keep waiting for the new
        /// finish time.
        /// </summary>
        public void RestartTask()
        {
            StartTime = TimeManager.Instance.GetCurrentTime();
            FinishTime = StartTime + TotalTime;
            _lastSecondsLeft = -1;
        }

        /// <summary>
        /// Ends the countdown now; the waiting coroutine calls back on its next step.
        /// </summary>
        public void FinishTask()
        {
            FinishTime = TimeManager.Instance.GetCurrentTime();
        }

        /// <summary>
        /// Waiting coroutines end without calling back. The times are kept.
        /// </summary>
        public void StopTask()
        {
            _run++;
        }

        /// <summary>
        /// Back to never started, and waiting coroutines end without calling back.
        /// </summary>
        public void Reset()
        {
            _run++;
            StartTime = DateTime.MinValue;
            FinishTime = DateTime.MinValue;
            _lastSecondsLeft = -1;
        }

        public bool IsRunning()
        {
            return FinishTime != DateTime.MinValue && TimeManager.Instance.GetCurrentTime() < FinishTime;
        }

        /// <summary>
        /// True when the whole seconds left differ from the last check, so labels are redrawn once
        /// a second. Every caller in the same frame gets the same answer.
        /// </summary>
        public bool HaveSecondsChanged()
        {
            if (_lastCheckedFrame == Time.frameCount)
                return _lastCheckResult;

            int secondsLeft = (int)TimeLeft.TotalSeconds;
            _lastCheckedFrame = Time.frameCount;
            _lastCheckResult = secondsLeft != _lastSecondsLeft;
            _lastSecondsLeft = secondsLeft;
            return _lastCheckResult;
        }

        public string GetTimeLeftText()
        {
            return TimeManager.GetHumanFormattedTimeSpan(TimeLeft, true);
        }

        public string GetTotalTimeText()
        {
            return TimeManager.GetHumanFormattedTimeSpan(TotalTime, true);
        }

        /// <summary>
        /// Share of the task elapsed at the given time, 0 to 1; 0 while not started.
        /// </summary>
        public float GetTimeNormalizedInTask(DateTime time)
        {
            if (StartTime == DateTime.MinValue || FinishTime == DateTime.MinValue)
                return 0f;

            double duration = (FinishTime - StartTime).TotalSeconds;
            if (duration <= 0)
                return 1f;

            return Mathf.Clamp01((float)((time - StartTime).TotalSeconds / duration));
        }

        /// <summary>
        /// Schedules the given push for the moment the task finishes. One push per task: a second
        /// call before it is cancelled does nothing.
        /// </summary>
        public void TriggerPushNotification(PushNotificationIdentifier pushNotifId)
        {
            if (!string.IsNullOrEmpty(_pushNotificationId))
                return;

            // The placeholder id blocks a second schedule until the answer brings the real one.
            _pushNotificationId = PushNotificationHandler.TemporalId;
            GameNotifications.Instance[pushNotifId].Push(
                (int)TimeLeft.TotalSeconds,
                (response) =>
                {
                    _pushNotificationId = (string)response["id"];
                });
        }

        public void CancelPushNotification()
        {
            if (string.IsNullOrEmpty(_pushNotificationId))
                return;

            PushNotificationHandler.CancelNotification(_pushNotificationId);
            _pushNotificationId = string.Empty;
        }
        #endregion

        #region Private Methods
        private IEnumerator WaitUntilFinished(int run, Action onDone)
        {
            while (run == _run && TimeManager.Instance.GetCurrentTime() < FinishTime)
            {
                yield return null;
            }

            if (run == _run && onDone != null)
            {
                onDone();
            }
        }
        #endregion
    }
}
