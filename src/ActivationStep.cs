/*
 * Tally step that shows its object, optionally removing the tally's skip listeners first, then
 * holds the PlayStep coroutine frame by frame until ContinueStep sets the flag, after which it
 * turns the Animator off; skipping is always allowed.
 */
using System.Collections;
using UnityEngine;

public class ActivationStep : MonoBehaviour, ITallyStep
{
    [SerializeField]
    [Tooltip("If this variable is true, then when this step is shown the skip will be removed from the screen")]
    private bool _removeSkipOnShow = false;
    bool _continue = false;

    #region Public Methods
    public IEnumerator PlayStep()
    {
        ShowStep();

        while(!_continue)
        {
            yield return null;
        }
        GetComponent<Animator>().enabled = false;
    }

    public void StopStep()
    {
        // A very high Animator speed makes the running animation reach its end almost at once.
        GetComponent<Animator>().speed = 1000;
        _continue = false;
    }

    public void ShowStep()
    {
        if (_removeSkipOnShow)
        {
            TallyManager.Instance.RemoveSkipListeners();
        }
        gameObject.SetActive(true);
    }

    public void HideStep()
    {
        GetComponent<Animator>().StopPlayback();
        gameObject.SetActive(false);
    }

    public void ContinueStep()
    {
        _continue = true;
    }

    public bool CanSkipRightNow()
    {

        return true;
    }
    #endregion
}
