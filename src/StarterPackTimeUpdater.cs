/*
 * Shows the starter pack countdown on enable and refreshes the text only on frames where the task
 * reports that its seconds changed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TimeManagement;

public class StarterPackTimeUpdater : MonoBehaviour 
{
    public Text timeText;
    private TimedTask _spTask;

    void OnEnable()
    {
        TimedTask spTask = Singleton<TimeOfferManager>.Instance.GetStarterPackTask();
        if (spTask != null)
        {
            ActiveUpdate(spTask);
        }
    }

    public void ActiveUpdate(TimedTask task)
    {
        _spTask = task;
        
        timeText.text = _spTask.GetTimeLeftText();
        StartCoroutine (UpdateTime ());
    }

    /// <summary>
    /// Loops forever. It runs until the GameObject is deactivated or destroyed, which stops
    /// coroutines started on it.
    /// </summary>
    public IEnumerator UpdateTime (){

        while (true) {
            if (_spTask.HaveSecondsChanged()) {
                timeText.text = _spTask.GetTimeLeftText();
            }
            yield return null;
        }
    }
}
