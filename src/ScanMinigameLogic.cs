/*
 * Holds the lens drag and scan-progress rules for MGScan. It uses MGScan for its UI references and
 * calls MGScan's StartCoroutine for its coroutines. CheckScanLensPosition records whether a touch
 * started on the lens and whether it counts as a tap. UpdateScanLensPosition moves the clamped
 * lens and stores its movement in _currentLensVel, and CancelDrag clears that drag state.
 * EvaluateLensPosition reads that shared state and grows progress by Time.deltaTime, so it assumes
 * one call per frame. An element scores once progress reaches 1, and its clue is displayed after
 * the lens moves away.
 */
using UnityEngine;

using DG.Tweening;

using System.Collections;

public class ScanMinigameLogic
{
    private MGScan _coreMgScan = null;

    private Vector3 _focusedImageInitialPos = Vector3.zero;

    private float _currentScanProgress = 0.0f;

    /// <summary>
    /// Together with MGScan's ScanDetectionThreshHoldRadius, this sets how close in world space the
    /// lens center must be to an element.
    /// </summary>
    private const float _detectionRadius = 0.5f;
    /// <summary>
    /// Two movement limits are used: a strict one before scanning starts and a looser one once
    /// progress is above 0. For example, a speed of 0.1 resets an idle lens but lets a running scan
    /// continue.
    /// </summary>
    private const float _notMovementThreshold = 0.02f;
    private const float _inScanMovementThreshold = 0.2f;

    public ScanElement LatestScannedElement = null;

    private Vector3 _dragOffset = Vector3.zero;
    private bool _validArea = false;
    private bool _isTap = false;
    private bool _tapFinished = true;

    private float _smoothAdjustTime = 0.0f;

    private bool _canStartDelayBeforeScan = false;
    private bool _inDelayBeforeScan = false;

    private Vector2 _currentLensVel = Vector2.zero;

    private bool _canSmoothAdjustLense = true;

    private int _ftueState = -1;

    public ScanMinigameLogic(MGScan core)
    {
        _coreMgScan = core;
        _focusedImageInitialPos = _coreMgScan.ScannedImage.transform.position;

        _smoothAdjustTime = (float)Singleton<GlobalConfigManager>.Instance.Minigame.ScanLensSmoothAdjustTime;

        if (Singleton<FTUEManager>.Instance.FtueStep == Constants.FTUE_ScanStep)
        {
        }
    }

    public int FtueState { set { _ftueState = value; } }

    public void CheckScanLensPosition(Vector2 fingerPos)
    {
        Vector2 lensAnchoredPos = _coreMgScan.LensPointer.anchoredPosition;
        Vector2 fingerLocalPos;

        RectTransformUtility.ScreenPointToLocalPointInRectangle
        (
            _coreMgScan.GameCanvas.transform as RectTransform,
            fingerPos,
            _coreMgScan.GameCanvas.worldCamera,
            out fingerLocalPos
        );

        // Drags only move the lens when the touch began within _lensDistanceThreshold of the lens.
        _validArea = Vector2.Distance(lensAnchoredPos, fingerLocalPos) < _coreMgScan._lensDistanceThreshold;

        _dragOffset = _coreMgScan.LensPointer.anchoredPosition3D - (Vector3)fingerLocalPos;

        Vector2 lensCenterScreenPos = RectTransformUtility.WorldToScreenPoint(_coreMgScan.GameCanvas.worldCamera, _coreMgScan.LensCenter.transform.position);

        Rect lensCenterScreenRect = _coreMgScan.LensCenter.rect;
        // The center's local rect is shifted by its screen point to get the screen area used for
        // the tap test.
        lensCenterScreenRect.position += lensCenterScreenPos;

        _isTap = lensCenterScreenRect.Contains(fingerPos);
        // _tapFinished is set back to true only in CancelDrag, so a tap can complete a scan only
        // once the touch has ended.
        _tapFinished = false;
    }

    public void UpdateScanLensPosition(Vector2 fingerPos)
    {
        // Touches over UI, and drags that did not start on the lens, leave the lens where it is.
        if (Singleton<InputSystem.InputManager>.Instance.EventSystem.IsPointerOverGameObject() || !_validArea)
        {
            return;
        }

        Vector2 anchoredPosition;

        RectTransformUtility.ScreenPointToLocalPointInRectangle
        (
            _coreMgScan.GameCanvas.transform as RectTransform,
            fingerPos,
            _coreMgScan.GameCanvas.worldCamera,
            out anchoredPosition
        );

        RectTransform canvasRectTransform = _coreMgScan.GameCanvas.transform as RectTransform;

        Vector3 tempWorldToLocalPos = canvasRectTransform.InverseTransformPoint(_coreMgScan.LensPointer.transform.position);

        Vector2 lensPointerSize = _coreMgScan.LensPointer.sizeDelta;

        Vector3 imageAnchoredPosition = -_coreMgScan.AnchorRT.anchoredPosition3D;

        // Keeps the whole lens inside the canvas, adjusted by the anchor offset. For example, a
        // canvas spanning x from -540 to 540 with a 200-wide lens and zero offset limits x to
        // [-440, 440].
        Vector3 finalPos = new Vector3
        (
            Mathf.Clamp(anchoredPosition.x, (canvasRectTransform.rect.position.x) - imageAnchoredPosition.x + lensPointerSize.x * 0.5f, canvasRectTransform.rect.position.x + canvasRectTransform.rect.size.x - imageAnchoredPosition.x - lensPointerSize.x * 0.5f),
            Mathf.Clamp(anchoredPosition.y, (canvasRectTransform.rect.position.y) - imageAnchoredPosition.y + lensPointerSize.y * 0.5f, canvasRectTransform.rect.position.y + canvasRectTransform.rect.size.y - imageAnchoredPosition.y - lensPointerSize.y * 0.5f),
            tempWorldToLocalPos.z);

        Vector3 target = finalPos + (-_coreMgScan.AnchorRT.anchoredPosition3D);

        // The step to the target, converted to world space, becomes the lens velocity that
        // EvaluateLensPosition tests against the movement limits.
        Vector3 releaseVel = _coreMgScan.GameCanvas.transform.TransformVector((finalPos + (-_coreMgScan.AnchorRT.anchoredPosition3D)) - _coreMgScan.LensPointer.anchoredPosition3D);
        _currentLensVel = releaseVel;

        // A squared length above 0.01 means the lens moved more than 0.1, so the touch is no
        // longer treated as a tap.
        if (_currentLensVel.sqrMagnitude > 0.01f)
        {
            //Unity UI: No está bien implementado el OnPointerClick para el caso de mover el dedo durante la pulsación
            _isTap = false;
        }

        _coreMgScan.LensPointer.DOKill();

        // Only a first jump of more than 25 units is tweened. After any smaller step the lens
        // follows the finger directly until CancelDrag re-enables smoothing.
        if (_canSmoothAdjustLense && Vector3.Distance(_coreMgScan.LensPointer.anchoredPosition3D, target) > 25.0f)
        {
            _coreMgScan.LensPointer.DOAnchorPos3D(finalPos + (-_coreMgScan.AnchorRT.anchoredPosition3D), _smoothAdjustTime);
        }
        else
        {
            _canSmoothAdjustLense = false;

            _coreMgScan.LensPointer.anchoredPosition3D = finalPos + (-_coreMgScan.AnchorRT.anchoredPosition3D);
        }

        _coreMgScan.ScannedImage.transform.position = _focusedImageInitialPos;
    }

    public void CancelDrag()
    {
        _validArea = false;
        _tapFinished = true;
        _canSmoothAdjustLense = true;
        // Zeroing the velocity lets the next evaluation treat the lens as still.
        _currentLensVel = Vector3.zero;
        _coreMgScan.LensPointer.DOKill();
        _coreMgScan.ScannedImage.transform.position = _focusedImageInitialPos;
    }

    public void EvaluateLensPosition()
    {
        // Runs before the delay check, so a pending clue can appear even while the start delay is
        // running.
        DisplayDelayedClues();

        if (_inDelayBeforeScan)
        {
            return;
        }
        // Movement above the current limit resets progress and fades the blend back to 1. It also
        // arms the start delay for the next still frame.
        if (_currentScanProgress > 0.0f && _currentLensVel.magnitude > _inScanMovementThreshold || _currentScanProgress <= 0.0f && _currentLensVel.magnitude > _notMovementThreshold)
        {
            Singleton<MAAudioManager>.Instance.StopSound(_coreMgScan.LensAudioEvent.SoundEvent);
            _currentScanProgress = 0.0f;
            _coreMgScan.ScanBorder.fillAmount = _currentScanProgress;

            _coreMgScan.ActiveScanHelper(false);

            _coreMgScan.ScannedImage.material.DOKill();

            _coreMgScan.ScannedImage.material.DOFloat(1.0f - _currentScanProgress, "_BlendAmount", (float)Singleton<GlobalConfigManager>.Instance.Minigame.ScanSpeedToComplete);

            _canStartDelayBeforeScan = true;

            return;
        }
        else if (_canStartDelayBeforeScan)
        {
            // The first still frame after movement starts the delay, and during it evaluation
            // returns early.
            _coreMgScan.StartCoroutine(StarDelayBeforeScan());
            _canStartDelayBeforeScan = false;
            return;
        }

        bool detected = false;

        for (int i = 0; i < _coreMgScan.ElementsToScan.Count; ++i)
        {
            bool onlyDetect = false;

            // In FTUE states 0 and 1 only the first element is considered. State 0 blocks tap
            // completion; state 1 only detects the element and keeps the border empty.
            if (_ftueState == 0 || _ftueState == 1)
            {
                if (i != 0)
                {
                    continue;
                }

                if (_ftueState == 0)
                {
                    _isTap = false;
                }
                else if (_ftueState == 1)
                {
                    _coreMgScan.ScanBorder.fillAmount = 0.0f;
                    onlyDetect = true;
                }
            }

            ScanElement element = _coreMgScan.ElementsToScan[i];

            if (element.State == MGScan.ScanElementState.Photographed)
            {
                continue;
            }

            if (Vector2.Distance(_coreMgScan.LensCenter.transform.position, element.TransformObject.transform.position) <= (_detectionRadius + _coreMgScan.ScanDetectionThreshHoldRadius))
            {
                if (!onlyDetect)
                {
                    float prevProgress = _currentScanProgress;

                    // For example, with ScanSpeedToComplete 0.5 at 60 fps, each frame adds 0.5/60,
                    // so a full scan takes 2 seconds.
                    _currentScanProgress = Mathf.Clamp(_currentScanProgress + Time.deltaTime * (float)Singleton<GlobalConfigManager>.Instance.Minigame.ScanSpeedToComplete, 0.0f, 1.0f);

                    // Elements already Found still fill progress, but they show no border or
                    // sound.
                    if (element.State != MGScan.ScanElementState.Found)
                    {
                        _coreMgScan.ScanBorder.fillAmount = _currentScanProgress;

                        Singleton<MAAudioManager>.Instance.PlaySound(_coreMgScan.LensAudioEvent.SoundEvent, Mathf.Lerp(1.0f, _coreMgScan.LensAudioEvent.Pitch, _currentScanProgress));

                        if (prevProgress == 0)
                        {
                            _coreMgScan.ActiveScanHelper(true);
                        }
                    }
                }

                if (_currentScanProgress > 0f && _isTap && _tapFinished)
                {
                    //Stop SFX
                    Singleton<MAAudioManager>.Instance.StopSound(_coreMgScan.LensAudioEvent.SoundEvent);

                    // A finished tap on an element skips the timed fill by setting progress to 1,
                    // so the scoring check below fires in the same frame.
                    _currentScanProgress = 1.0f;
                    _inDelayBeforeScan = false;
                    _isTap = false;
                    _coreMgScan.StopCoroutine("StarDelayBeforeScan");
                    _canStartDelayBeforeScan = false;

                    _coreMgScan.ScanBorder.fillAmount = 0.0f;
                    _coreMgScan.ActiveScanHelper(false);
                }

                // The state is set to Found after OnElementScanned runs. Elements already Found
                // never trigger it again, so one element scores only once.
                if (_currentScanProgress >= 1.0f && element.State != MGScan.ScanElementState.Found)
                {
                    _coreMgScan.OnElementScanned(element);
                    element.State = MGScan.ScanElementState.Found;
                    LatestScannedElement = element;
                    _coreMgScan.ActiveScanHelper(false);
                }

                _coreMgScan.ScannedImage.material.DOKill();

                // The blend tracks progress directly. For example, progress 0.25 gives a blend of
                // 0.75.
                _coreMgScan.ScannedImage.material.SetFloat("_BlendAmount", 1.0f - _currentScanProgress);

                detected = true;
                // Only the first element in range is processed each frame.
                break;
            }
        }

        // With no element in range, progress resets and the blend fades back, so scanning does not
        // resume partway when the lens returns.
        if (!detected)
        {
            //Stop SFX
            Singleton<MAAudioManager>.Instance.StopSound(_coreMgScan.LensAudioEvent.SoundEvent);

            _currentScanProgress = 0.0f;

            _coreMgScan.ScannedImage.material.DOKill();

            _coreMgScan.ScannedImage.material.DOFloat(1.0f - _currentScanProgress, "_BlendAmount", (float)Singleton<GlobalConfigManager>.Instance.Minigame.ScanSpeedToComplete);

            _coreMgScan.ScanBorder.fillAmount = _currentScanProgress;

            _coreMgScan.ActiveScanHelper(false);
        }
    }

    public void DisplayDelayedClues()
    {
        if (LatestScannedElement != null)
        {
            Vector3 lensPos = RectTransformUtility.WorldToScreenPoint(_coreMgScan.GameCamera, _coreMgScan.LensCenter.transform.position);

            // The clue feedback waits until the element is marked Found and the lens has moved
            // away from it. Note that a screen position is compared with an anchored position
            // here.
            if(LatestScannedElement.State == MGScan.ScanElementState.Found && Vector2.Distance(lensPos, LatestScannedElement.TransformObject.anchoredPosition) > _detectionRadius)
            {
                LatestScannedElement.GetClueFeedback().Display();
                // Clearing the reference makes each clue feedback display only once.
                LatestScannedElement = null;
            }
        }
    }

    private IEnumerator StarDelayBeforeScan()
    {
        // Blocks evaluation for ScanTimeToStart seconds, so progress begins only after the lens
        // has rested that long.
        _inDelayBeforeScan = true;

        yield return new WaitForSeconds((float)Singleton<GlobalConfigManager>.Instance.Minigame.ScanTimeToStart);

        _inDelayBeforeScan = false;
    }
}
