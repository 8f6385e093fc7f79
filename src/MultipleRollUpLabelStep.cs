using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rolls several labels up at the same time; the index i links each label, ghost value, end value
/// and callback.
/// </summary>
public class MultipleRollUpLabelStep : MonoBehaviour, ITallyStep
{
    [SerializeField] private Text[] _valueLabels;
    [SerializeField] private Text[] _ghostValues;

    [SerializeField] private string _eventName;
    [SerializeField] private float _animDuration = 1.5f;
    [SerializeField] private float _basePitch = 1;
    [SerializeField] private float _finalPitch = 1.5f;

    /// <summary>
    /// First [RollValue] starting value of the sequence
    /// </summary>
    private int[] _startValues;

    /// <summary>
    /// Last [RollValue] ending value of the sequence
    /// </summary>
    public int[] EndValues { get; private set; }

    /// <summary>
    /// Number that shows the current value of the roll
    /// </summary>
    private int[] _currentValues;

    bool _continue = false;
    [SerializeField] private List<RollUpLabelStep.OnRollupFinishStep> OnFinishStepCallback;

    //------------------------
    // Implementation for ITallyStep
    //------------------------

    /// <summary>
    /// Called by TallyManager to set up the RollUpValues of the sequence
    /// </summary>
    /// <param name="startValues">Start Values</param>
    /// <param name="endValues">End Values</param>
    public void SetRollupValues(int[] startValues, int[] endValues)
    {
        // The arrays are stored by reference, and the start array is later overwritten with the
        // current roll values.
        _startValues = startValues;
        EndValues = endValues;
    }

    public IEnumerator PlayStep()
    {
        ShowStep();

        //Start of the sequence
        _currentValues = _startValues;
        // Label count drives this loop, so the start array must have at least as many entries.
        // Missing ghost values are ignored.
        for (int i = 0; i < _valueLabels.Length; i++)
        {
            _valueLabels[i].text = _currentValues[i].ToString();
            try
            {
                _ghostValues[i].text = EndValues[i].ToString();
            }
            catch (IndexOutOfRangeException) { }//ignored

            catch (NullReferenceException) { }//ignored
        }

        //Tween animation
        for (int i = 0; i < _currentValues.Length; i++)
        {
            // The tween count comes from the start array, so the end-value and label arrays must
            // be at least as long as it.
            int startValues = _currentValues[i];
            int endValue = EndValues[i];
            int currentIndex = i;
            int oldValue = startValues;

            DOTween.To
            (() => startValues
            , x =>
            {
                _currentValues[currentIndex] = x;
                _valueLabels[currentIndex].text = x.ToString();
                if (oldValue != x)
                {
                    // The pitch formula uses _basePitch where a start value would normally go; a
                    // start value equal to the end value can divide by zero.
                    Singleton<MAAudioManager>.Instance.PlaySound(_eventName, Mathf.Lerp(_basePitch, _finalPitch, (x - _basePitch) / (endValue - _basePitch)));
                }
                oldValue = x;

                //Virtual triggers
                if (x >= endValue && currentIndex < OnFinishStepCallback.Count)
                {
                    try
                    {
                        OnFinishStepCallback[currentIndex].Invoke(endValue);
                    }
                    catch (IndexOutOfRangeException) { }//ignored

                    catch (NullReferenceException) { }//ignored
                }
            }

            , endValue
            , _animDuration
            ).SetTarget(this);
        }
        //Wait until all the tweens are done
        yield return new WaitForSeconds(_animDuration);
    }

    public void StopStep()
    {
        // This kills only tweens whose target is this component, and the roll-up tweens use this
        // component as their target.
        this.DOKill();

        for (int i = 0; i < _valueLabels.Length; i++)
        {
            _valueLabels[i].text = EndValues[i].ToString();
        }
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
}
