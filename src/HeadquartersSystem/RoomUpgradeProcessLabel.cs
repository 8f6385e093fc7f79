/*
 * Shows and runs the countdown of one room's upgrade. Init takes the room profile and two
 * callbacks. If TimeManager already holds a task under the room id, Init resumes it and shows the
 * timer. Otherwise the timer stays hidden until StartTask creates and registers a task lasting the
 * profile's UpgradeTimeLimit seconds. On completion, FinishProcess calls the completion callback,
 * hides the timer, resets and removes the task, then calls the removal callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TimeManagement;

namespace HeadquartersSystem
{
    public class RoomUpgradeProcessLabel : MonoBehaviour
    {
        [SerializeField]
        private GameObject _elementToActivate = null;
        [SerializeField]
        private Text TimerText = null;
        [SerializeField]
        private GameObject _timerObject = null;

        private RoomProfileData _roomInfo = null;

        private ERoomUpgradeState _upgradeProcessState = ERoomUpgradeState.NotStarted;

        private TimedTask _upgradeTime;

        private System.Action _onProcessCompletedAction = null;

        private System.Action _onFinishedProcessRemovalAction = null;

        /// <summary>
        /// Update reads this flag to decide whether to refresh the countdown text.
        /// </summary>
        public bool IsRunning { get; protected set; }

        public void Init(RoomProfileData roomProfileData, System.Action OnProcessCompleted, System.Action OnProcessRemoved)
        {
            _roomInfo = roomProfileData;

            this._onProcessCompletedAction = OnProcessCompleted;
            this._onFinishedProcessRemovalAction = OnProcessRemoved;

            TimedTask timerTask = TimeManager.Instance.GetTaskWithId(_roomInfo.roomID);
            // A task found under the room id is resumed instead of started anew.
            if (timerTask != null)
            {
                _upgradeTime = timerTask;
                IsRunning = true;
                ToggleTimerElements(true);
                UpdateTimer();

                StartCoroutine(_upgradeTime.ResumeTask(OnTaskComplete));
            }
            else
            {
                IsRunning = false;
                ToggleTimerElements(false);
            }
        }

        private void ToggleTimerElements(bool enable)
        {
            _timerObject.SetActive(enable);
            _elementToActivate.SetActive(enable);
        }

        protected void Update()
        {
            if (!IsRunning)
                return;

            // Rewrites the text only when the displayed seconds change, not every frame.
            if (!_upgradeTime.HaveSecondsChanged())
                return;

            UpdateTimer();
        }

        protected void UpdateTimer()
        {
            if (_upgradeTime != null)
            {
                TimerText.text = _upgradeTime.GetTimeLeftText();
            }
        }

        public bool GetIsRunning()
        {
            return IsRunning;
        }

        public void StartTask()
        {
            IsRunning = true;
            _upgradeTime = new TimedTask { Seconds = _roomInfo.UpgradeTimeLimit };
            StartCoroutine(_upgradeTime.StartTask(OnTaskComplete));
            // Registered under roomID so that a later Init and RoomProfileData.GetUpgradeTask can
            // find it.
            TimeManager.Instance.AddTask(_roomInfo.roomID, _upgradeTime);
            UpdateTimer();

            ToggleTimerElements(true);
        }

        public void RushTask()
        {
            // _upgradeTime must already be set by Init or StartTask, otherwise this throws
            // NullReferenceException.
            _upgradeTime.FinishTask();
        }

        protected void OnTaskComplete()
        {
            IsRunning = false;
            UpdateTimer();

            FinishProcess();
        }

        public void FinishProcess()
        {
            // The completion callback runs while the task is still registered in TimeManager. The
            // removal callback runs only after the task is removed and the timer hidden.
            if (_onProcessCompletedAction != null)
                _onProcessCompletedAction();

            IsRunning = false;
            ToggleTimerElements(false);
            _upgradeTime.Reset();
            TimeManager.Instance.RemoveTask(_roomInfo.roomID);
            if (_onFinishedProcessRemovalAction != null)
                _onFinishedProcessRemovalAction();
        }
    }
}
