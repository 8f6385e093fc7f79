/*
 * Shows on-screen hints for the current autopsy step, chosen by the AutopsyController's
 * CorrectTool; InitializeHelper must run first to supply that controller. StartTimeoutTimer waits
 * a per-tool time, then asks AutopsyToolsLogic to show a hint, highlighting the tool when the
 * wrong tool or none is held. StopTimeoutTimer cancels that wait and hides all helper groups.
 * ShowHelper turns on the tool's helper group, places its markers from the current part config's
 * helper pixels, optionally adds a tutorial hand, and records a position in OneHintPos.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

//---------------------------------------------------------------------------------
public class WoundsHelperLogic : Singleton<WoundsHelperLogic>
{
    #region INSPECTOR_FIELDS

    [Header("Photography Helpers")]
    [SerializeField] private GameObject _photographyHelperParent;
    [SerializeField] private RectTransform[] _photographyHelpers;
    [SerializeField] private GameObject _ftuePhotographyHelper;
    [Header("Retract Helpers")]
    [SerializeField] private GameObject _retractHelperParent;
    [SerializeField] private RectTransform _retractHelper;
    [SerializeField] private GameObject _ftueRetractHelper;
    [Header("Cut Helpers")]
    [SerializeField] private GameObject _cutHelperParent;
    [SerializeField] private RectTransform[] _cutHelpers;
    [SerializeField] private GameObject _ftueCutHelper;
    [Header("Clean Helpers")]
    [SerializeField] private GameObject _cleanHelperParent;
    [SerializeField] private RectTransform[] _cleanHelpers;
    [SerializeField] private GameObject _ftueCleanHelper;
    [Header("Extract Helpers")]
    [SerializeField] private GameObject _extractHelperParent;
    [SerializeField] private RectTransform[] _extractHelpers;
    [SerializeField] private GameObject _ftueExtractHelper;

    #endregion //INSPECTOR_FIELDS

    #region PRIVATE_FIELDS

    private AutopsyController _autopsyController;
    private Vector2 oneHintPos;

    /// <summary>
    /// Every tool, and no tool (Max), waits 2 seconds before the hint.
    /// </summary>
    private const float _retractZeroScoreTimeout = 2f;
    private const float _cutZeroScoreTimeout = 2f;
    private const float _cleanZeroScoreTimeout = 2f;
    private const float _removeZeroScoreTimeout = 2f;
    private const float _photographyZeroScoreTimeout = 2f;
    private const float _noToolZeroScoreTimeout = 2f;

    private Sequence _ftueCutHelperSequence;
    private Coroutine _extractCoroutine;

    #endregion //PRIVATE_FIELDS

    #region PROPERTIES
    public Vector2 OneHintPos { get { return oneHintPos; } }

    #endregion //PROPERTIES

    #region PUBLIC_METHODS

    public void InitializeHelper(AutopsyController controller)
    {
        _autopsyController = controller;
    }

    public void StartTimeoutTimer()
    {
        // Any tool not listed leaves the timeout at 0, so the hint fires with no delay.
        float timeout = 0;
        switch (_autopsyController.CorrectTool)
        {
            case AutopsyTools.Retractor:
                timeout = _retractZeroScoreTimeout;
                break;
            case AutopsyTools.Scarpel:
                timeout = _cutZeroScoreTimeout;
                break;
            case AutopsyTools.Cleaner:
                timeout = _cleanZeroScoreTimeout;
                break;
            case AutopsyTools.Pincer:
                timeout = _removeZeroScoreTimeout;
                break;
            case AutopsyTools.Camera:
                timeout = _photographyZeroScoreTimeout;
                break;
            case AutopsyTools.Max:
                timeout = _noToolZeroScoreTimeout;
                break;
        }

        // The timer is started by name so that StopTimeoutTimer can stop it by name. Two calls
        // without a stop in between run two timers.
        StartCoroutine("TimeoutTimer", timeout);
    }

    public void StopTimeoutTimer()
    {
        StopCoroutine("TimeoutTimer");
        DeactivateAllHelpers();
    }

    public void ShowHelper()
    {
        // Max has no case here, so no helper is shown when no tool is correct.
        switch (_autopsyController.CorrectTool)
        {
            case AutopsyTools.Retractor:
                _retractHelperParent.SetActive(true);
                // The retractor gets one arrow between the first and last helper pixels; the other
                // tools get one marker per pixel.
                DisplayDirectionalHelper(_retractHelper, _ftueRetractHelper);
                break;

            case AutopsyTools.Scarpel:
                _cutHelperParent.SetActive(true);
                DisplayPointHelper(_cutHelpers, _ftueCutHelper);
                break;

            case AutopsyTools.Pincer:
                _extractHelperParent.SetActive(true);
                DisplayPointHelper(_extractHelpers, _ftueExtractHelper);
                break;

            case AutopsyTools.Cleaner:
                _cleanHelperParent.SetActive(true);
                DisplayPointHelper(_cleanHelpers, _ftueCleanHelper);
                break;

            case AutopsyTools.Camera:
                _photographyHelperParent.SetActive(true);
                DisplayPointHelper(_photographyHelpers, _ftuePhotographyHelper);
                break;
        }
    }
    #endregion //PUBLIC_METHODS

    #region PRIVATE_METHODS

    private IEnumerator TimeoutTimer(float time)
    {
        yield return new WaitForSeconds(time);

        // When both the held and correct tools are Max, the second test still highlights the tool.
        bool highlightTool = _autopsyController.CurrentTool != _autopsyController.CorrectTool || _autopsyController.CurrentTool == AutopsyTools.Max;
        Singleton<AutopsyToolsLogic>.Instance.ShowHint(highlightTool);
    }

    public void DeactivateAllHelpers()
    {
        _retractHelperParent.gameObject.SetActive(false);
        _cutHelperParent.gameObject.SetActive(false);
        _cleanHelperParent.gameObject.SetActive(false);
        _extractHelperParent.gameObject.SetActive(false);
        _photographyHelperParent.gameObject.SetActive(false);
    }

    private void DisplayPointHelper(RectTransform[] helperObj, GameObject ftueHelper)
    {
        IAutopsyInfo autopsyInfo = _autopsyController.CurrentAutopsyPartConfig as IAutopsyInfo;
        List<Vector2> helperPixels = autopsyInfo.GetHelperPixels();
        // The hand shows only if there is at least one pixel, the tutorial is at or before the
        // autopsy-tally step, and the part config allows it.
        bool displayFTUEHelper = (helperPixels.Count > 0
                                  && Singleton<FTUEManager>.Instance.FtueStep <= Constants.FTUE_AutopsyTally
                                  && autopsyInfo.ShowFtueHand());

        ftueHelper.SetActive(displayFTUEHelper);

        // Markers past the pixel count are hidden, and pixels past the marker count are ignored.
        // oneHintPos ends as the last shown pixel: 3 pixels and 5 markers show markers 0 to 2, and
        // oneHintPos is pixel 2.
        for (int i = 0; i < helperObj.Length; i++)
        {
            if (i >= helperPixels.Count)
            {
                helperObj[i].gameObject.SetActive(false);
            }
            else
            {
                helperObj[i].anchoredPosition = helperPixels[i];
                helperObj[i].gameObject.SetActive(true);
                oneHintPos = helperPixels[i];
            }
        }
        if (displayFTUEHelper)
        {
            switch (_autopsyController.CorrectTool)
            {
                case AutopsyTools.Scarpel:
                    // Killing the old tweens and sequence first keeps repeated ShowHelper calls
                    // from stacking animations on the hand.
                    ftueHelper.transform.DOKill();
                    ftueHelper.transform.position = helperObj[0].position;
                    if (_ftueCutHelperSequence != null)
                    {
                        _ftueCutHelperSequence.Kill(false);
                    }
                    _ftueCutHelperSequence = DOTween.Sequence();
                    // The hand moves to the last shown marker, for example Min(3, 5) - 1 = 2, over
                    // 1 second, then pauses 0.5 seconds. On every loop, OnStepComplete snaps it
                    // back to marker 0 and the move repeats endlessly.
                    _ftueCutHelperSequence.Append(ftueHelper.transform.DOMove(helperObj[Mathf.Min(helperPixels.Count, helperObj.Length) - 1].position, 1));
                    _ftueCutHelperSequence.AppendInterval(.5f);
                    _ftueCutHelperSequence.SetLoops(-1).OnStepComplete(() =>
                    {
                        ftueHelper.transform.position = helperObj[0].position;
                    });
                    _ftueCutHelperSequence.Play();
                    break;

                case AutopsyTools.Pincer:
                    if (_extractCoroutine != null)
                    {
                        // Stopping the previous follower keeps a single coroutine moving the hand.
                        StopCoroutine(_extractCoroutine);
                    }
                    // The loop above activated every marker that has a pixel, so this search
                    // settles on marker 0.
                    int activeIndex = 0;
                    for (int i = 0; i < helperPixels.Count; ++i)
                    {
                        if (helperObj[i].gameObject.activeSelf)
                        {
                            activeIndex = i; break;
                        }
                    }
                    // The hand tracks that marker's PointImage child every frame until the next
                    // Pincer display stops it.
                    _extractCoroutine = StartCoroutine(FollowTransform(ftueHelper.transform, helperObj[activeIndex].Find("PointImage")));
                    break;
            }
        }
    }

    private IEnumerator FollowTransform(Transform follower, Transform following)
    {
        // The coroutine never ends by itself; it runs until it is stopped.
        while (true)
        {
            follower.position = following.position;
            yield return null;
        }
    }

    private void DisplayDirectionalAnchoredHelper(RectTransform helperObj, GameObject ftueHelper)
    {
        helperObj.gameObject.SetActive(true);
        IAutopsyInfo autopsyInfo = _autopsyController.CurrentAutopsyPartConfig as IAutopsyInfo;

        List<Vector2> helperPixels = autopsyInfo.GetHelperPixels();
        Vector2 helperPos1 = helperPixels[0];
        Vector2 helperPos2 = helperPixels[helperPixels.Count - 1];

        bool displayFtueHelper = helperPixels.Count > 0
                                  && Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_AutopsyTally
                                  && autopsyInfo.ShowFtueHand();

        ftueHelper.SetActive(displayFtueHelper);

        Vector2 anchoredPos = helperPos1 - GetComponent<RectTransform>().sizeDelta * .5f; //bottom-left corner
        helperObj.anchoredPosition = anchoredPos;

        Vector2 dir = helperPos2 - helperPos1;
        dir.Normalize();

        //Get rotation with all the potential ranges of x and y
        float zRot = Mathf.Rad2Deg * Mathf.Acos(dir.x);
        if (dir.y < 0) zRot *= -1;

        helperObj.rotation = Quaternion.Euler(0, 0, zRot + 90);
        oneHintPos = anchoredPos;
    }

    private void DisplayDirectionalHelper(RectTransform helperObj, GameObject ftueHelper)
    {
        helperObj.gameObject.SetActive(true);
        IAutopsyInfo autopsyInfo = _autopsyController.CurrentAutopsyPartConfig as IAutopsyInfo;
        List<Vector2> helperPixels = autopsyInfo.GetHelperPixels();
        Vector2 helperPos1 = helperPixels[0];
        Vector2 helperPos2 = helperPixels[helperPixels.Count - 1];

        if (ftueHelper != null)
        {
            bool displayFtueHelper = (helperPixels.Count > 0
                                      && Singleton<FTUEManager>.Instance.FtueStep <= Constants.FTUE_AutopsyTally
                                      && autopsyInfo.ShowFtueHand());
            ftueHelper.SetActive(displayFtueHelper);
        }

        // The arrow sits at the midpoint: pixels (100,200) and (300,200) give (200,200).
        Vector2 anchoredPos = (helperPos1 + helperPos2) * 0.5f;
        helperObj.anchoredPosition = anchoredPos;

        Vector2 dir = helperPos2 - helperPos1;
        dir.Normalize();

        //Get rotation with all the potential ranges of x and y
        float zRot = Mathf.Rad2Deg * Mathf.Acos(dir.x);
        // Acos only covers 0 to 180 degrees, so a negative y mirrors the angle. For example, dir
        // (0,-1) gives -90 and then 90 after the +180, while dir (1,0) gives 180.
        if (dir.y < 0) zRot *= -1;

        helperObj.rotation = Quaternion.Euler(0, 0, zRot + 180);
        oneHintPos = anchoredPos;
    }
    #endregion //PRIVATE_METHODS
}
