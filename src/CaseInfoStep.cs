/*
 * Tally step for case progress: SetUpCaseInfoValues stores the old and new MG counts and rebuilds
 * the clue icons, then PlayStep shows the case name and number and tweens the progress bar and
 * percentage from the old ratio to the new one. The coroutine then waits until ContinueStep sets
 * _isComplete, turns the Animator off and, if _disableOnCompletion is set, hides the object.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CaseInfoStep : MonoBehaviour, ITallyStep
{
    #region Constants
    const float c_animDuration = 1.5f;
    #endregion

    #region Inspector Fields
    [SerializeField] private Text _caseName;
    [SerializeField] private Text _caseNumber;
    [SerializeField] private Image _caseProgressbar;
    [SerializeField] private Text _caseProgressPercentage;
    [SerializeField] private Transform _cluesHolder;

    [Header("Audio Config")]
    [SerializeField] private string _eventName;
    [SerializeField] private float _basePitch = 1;
    [SerializeField] private float _finalPitch = 1.5f;

    [SerializeField] private bool _disableOnCompletion = true;
    #endregion
    #region Case Info Step Implementation

    #region Private Properties
    string _caseNameKey;
    float _prevMGCOunt;
    float _currentMGCOunt;
    float _totalMG;

    bool _isComplete = false;
    #endregion

    #endregion
    private List<Image> _currentClues = new List<Image>();


    #region Public Methods
    /// <summary>
    /// Must run before PlayStep; clue icons are rebuilt only when both the holder and the list are
    /// set, and the earlier icons are destroyed first so calling it again does not stack them.
    /// </summary>
    public void SetUpCaseInfoValues(string caseNameKey, float prevMGCOunt, float currentMGCount, float totalMG, string[] cluesList)
    {
        _caseNameKey = caseNameKey;
        _prevMGCOunt = prevMGCOunt;
        _currentMGCOunt = currentMGCount;
        _totalMG = totalMG;

        if(_cluesHolder != null && cluesList != null)
        {
            foreach(Image go in _currentClues)
            {
                Destroy(go.gameObject);
            }
            _currentClues.Clear();

            foreach (string clueID in cluesList)
            {
                Image cImage = new GameObject().AddComponent<Image>();
                cImage.name = "ClueIcon";
                // Each clue ID is used as a Resources path for the icon's sprite.
                cImage.sprite = Resources.Load<Sprite>(clueID);
                cImage.transform.SetParent(_cluesHolder);
                cImage.transform.localPosition = Vector3.zero;
                cImage.transform.localScale = Vector3.one;
                _currentClues.Add(cImage);
            }
        }

    }

    public IEnumerator PlayStep()
    {
        ShowStep();
        if(RCGCaseDetailName.Instance != null)
        {
            _caseName.text = RCGCaseDetailName.Instance.GetCaseName();
        }
        else
        {
            // Without a case-detail instance the name comes from the localized string for the
            // stored key, with the key itself as fallback.
            _caseName.text = ApplangaSDK.Unity.Applanga.GetString(_caseNameKey, _caseNameKey);
        }

        float completionRatio = _currentMGCOunt / _totalMG;
        // An unfinished case is numbered one past the completed count, zero-padded to four digits;
        // 7 completed and a ratio of 0.5 give "0008", while a ratio of 1 gives "0007".
        _caseNumber.text = string.Format("{0:0000}", CaseBoardProgressionManager.Instance.CasesCompletedCount + (completionRatio >= 1 ? 0 : 1));

        float prevCompletionRatio = _prevMGCOunt / _totalMG;

        Sequence animationSeq = DOTween.Sequence();
        animationSeq.Append(_caseProgressbar.DOFillAmount(completionRatio, c_animDuration).ChangeStartValue(prevCompletionRatio));
        float baseValue = prevCompletionRatio;
        float finalValue = completionRatio;

        // The percentage tween is joined only when the ratio grows, which also keeps the progress
        // division below from dividing by zero.
        if (finalValue - baseValue > Mathf.Epsilon)
        {
            animationSeq.Join(DOTween.To(() => prevCompletionRatio
            , x =>
            {              
                float progress = (x - baseValue) / (finalValue - baseValue);
                // A sound plays only when the rounded percentage changes, so 0.414 to 0.418 stays
                // at 41% and is silent.
                if (Mathf.RoundToInt(prevCompletionRatio * 100) != Mathf.RoundToInt(x * 100))
                {
                    Singleton<MAAudioManager>.Instance.PlaySound(_eventName, Mathf.Lerp(_basePitch, _finalPitch, progress));
                }
                prevCompletionRatio = x;
                _caseProgressPercentage.text = string.Format("{0:#0%}", x);
            }
            , completionRatio
            , c_animDuration));
        }

        // The text is set to the final value at once; when the percentage tween runs, its updates
        // overwrite it as it climbs.
        _caseProgressPercentage.text = string.Format("{0:#0%}", finalValue);

        while (!_isComplete)
        {
            yield return null;
        }
        GetComponent<Animator>().enabled = false;
        if (_disableOnCompletion)
        {
            gameObject.SetActive(false);
        }
    }

    public void StopStep()
    {
        // A very high Animator speed brings the running animation to its end almost at once.
        GetComponent<Animator>().speed = 1000;
        _isComplete = false;
        if (_disableOnCompletion)
        {
            gameObject.SetActive(false);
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
        _isComplete = true;
    }

    public bool CanSkipRightNow()
    {
        return true;
    }
    #endregion
}
