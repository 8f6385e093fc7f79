using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A tally step that simply shows a roll-up animation for a label
/// </summary>
public class RollUpLabelStep : MonoBehaviour, ITallyStep
{
    #region Public Properties

    [SerializeField] private Text _valueLabel;
    [SerializeField] private Text _ghostValue;
    [SerializeField] private float _animDuration = 1.5f;

    int _startValue;
    int _currentValue;
    bool _continue = false;

    /// <summary>
    /// Last [RollValue] ending value of the sequence
    /// </summary>
    public int EndValue { get; private set; }

    [SerializeField] public OnRollupFinishStep OnFinishCallback;
    #endregion

    /// <summary>
    /// Called by TallyManager to set up the RollUpValues of the sequence
    /// </summary>
    /// <param name="start">Start Value</param>
    /// <param name="end">End Value</param>
    public void SetRollupValues(int start, int end)
    {
        _startValue = start;
        EndValue = end;
    }

    public IEnumerator PlayStep()
    {
        ShowStep();
        _currentValue = _startValue;
        _valueLabel.text = _currentValue.ToString();

        if (_ghostValue != null)
        {
            _ghostValue.text = EndValue.ToString();
        }

        // The roll-up does not start until ContinueStep is called.
        while (!_continue)
        {
            yield return null;
        }

        // Skipping is read from the case tally, so that tally must exist even when this step is
        // used elsewhere.
        var caseTally = TallyManager.Instance.GetTallyAs<CaseTallyHandler>(TallyManager.TallyType.CaseResolved);
        Tween t = DOTween.To(() => _currentValue, x =>
        {
            _currentValue = x;
            _valueLabel.text = x.ToString();
        },
        EndValue,
        caseTally.Skipped ? 0 :
        _animDuration
        ).SetTarget(this);

        // The finish callback waits for the tween to complete, so it does not fire if the tween is
        // killed.
        yield return t.WaitForCompletion();

        if (OnFinishCallback != null)
        {
            OnFinishCallback.Invoke(EndValue);
        }
    }

    public void StopStep()
    {
        // This kills only tweens whose target is this component, and the roll-up tween uses this
        // component as its target.
        this.DOKill();

        _valueLabel.text = EndValue.ToString();
    }

    public void ShowStep()
    {
        gameObject.SetActive(true);
    }

    public void HideStep()
    {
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
    [Serializable]
    public class OnRollupFinishStep : UnityEvent<int> { }
}
