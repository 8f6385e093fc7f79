/*
 * Owns the full-screen overlays: a tweened colour fade, a white flash, a loading image, a waiting
 * screen, a download progress bar and an error popup. On awake it hands its loading show and hide
 * methods to SceneTransitionManager as callbacks. It also waits once for GameSparksManager's
 * country event to localize the logo. _isFadedOut stops FadeOut and FadeIn from repeating and
 * decides whether a flash leaves the fade image visible.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScreenFadeController : Singleton<ScreenFadeController>
{
    [SerializeField]
    private Color _fadeColor = Color.black;
    [Header("Black Fade")]
    [SerializeField]
    private Image _fadeImage;
    [SerializeField]
    private DG.Tweening.Ease _fadeEase = DG.Tweening.Ease.Linear;
    [Header("Download Popup")]
    [SerializeField]
    private GameObject _downloadScreen;
    [SerializeField]
    private Image _downloadProgress;
    [SerializeField]
    private GameObject _loadingImage;
    [SerializeField]
    private RawImage _waitingScreen;
    [SerializeField]
    private GameObjectLocalizationHandler _logoLocalizationHandler;
    [Header("Other Screens")]
    [SerializeField]
    private DG.Tweening.Ease _flashOutEase = DG.Tweening.Ease.Linear;
    [SerializeField]
    private PopupHandler _popupScreen;

    private Color _transparentColor;
    private bool _isFadedOut = false;
    private float _downloadTotalOperations = 0;

    protected override void onAwake()
    {
        // Same colour at alpha 0.1: fade-outs start from it and fade-ins end on it before the
        // image is hidden.
        _transparentColor = _fadeColor;
        _transparentColor.a = 0.1f;

        SceneManagement.SceneTransitionManager.Instance.ShowLoadingCallback = ShowLoadingScreen;
        SceneManagement.SceneTransitionManager.Instance.HideLoadingCallback = HideLoadingScreen;

        GameSparksManager.OnPlayerCountryReceived += onPlayerDataInitReady;
    }

    public void onPlayerDataInitReady()
    {
        if (_logoLocalizationHandler != null)
        {
            _logoLocalizationHandler.DoObjectLocalization();
        }

        // Unsubscribing makes the logo localization run once per subscription.
        GameSparksManager.OnPlayerCountryReceived -= onPlayerDataInitReady;
    }

    public void ExecuteFlash(float duration)
    {
        // Killing running tweens first keeps a fade from fighting the flash. When the flash ends,
        // the image stays active only if the screen is faded out.
        _fadeImage.DOKill();
        _fadeImage.gameObject.SetActive(true);
        _fadeImage.DOColor(new Color(1f, 1f, 1f, 0f), duration).ChangeStartValue(Color.white).SetEase(_flashOutEase)
            .OnComplete(() => _fadeImage.gameObject.SetActive(_isFadedOut));
    }

    public void FadeOut(float duration)
    {
        // A repeated FadeOut is ignored, so it does not restart from the transparent colour.
        if (_isFadedOut)
        {
            return;
        }

        _isFadedOut = true;

        _fadeImage.gameObject.SetActive(true);
        // DOKill stops any flash or fade-in still running on the image before the new tween
        // starts.
        _fadeImage.DOKill();
        _fadeImage.DOColor(_fadeColor, duration).ChangeStartValue(_transparentColor).SetEase(_fadeEase);
    }

    public void FadeIn(float duration)
    {
        if (!_isFadedOut)
        {
            return;
        }

        _isFadedOut = false;

        // Stopping the running fade-out first keeps its tween from overriding this one.
        _fadeImage.DOKill();

        _fadeImage.DOColor(_transparentColor, duration)
            .ChangeStartValue(_fadeColor).SetEase(_fadeEase).OnComplete(() => _fadeImage.gameObject.SetActive(false));
    }

    public void ShowWaitingScreen()
    {
        _waitingScreen.gameObject.SetActive(true);
    }

    public void HideWaitingScreen()
    {
        _waitingScreen.gameObject.SetActive(false);
    }

    private void ShowLoadingScreen()
    {
        _loadingImage.SetActive(true);
    }

    private void HideLoadingScreen()
    {
        _loadingImage.SetActive(false);
    }

    public bool IsLoadingScreenActive()
    {
        return _loadingImage.activeSelf;
    }

    public void ShowErrorPopup(string msg, System.Action onClose = null, string okButtonText = null, string closeButtonText = null)
    {
        // Null button texts are passed on to SetButtonText as they are.
        _popupScreen.Show(msg, onClose);

        _popupScreen.SetButtonText(okButtonText, closeButtonText);
    }

    public void ShowErrorPopup(string msg, System.Action onConfirm, System.Action onClose, string okButtonText = null, string closeButtonText = null)
    {
        _popupScreen.Show(msg, onConfirm, onClose);

        _popupScreen.SetButtonText(okButtonText, closeButtonText);
    }

    public void ShowDownloadingScreen(float total = 1f)
    {
        if (_downloadScreen.activeSelf)
        {
            return;
        }

        _downloadScreen.SetActive(true);

        if (_downloadTotalOperations != total)
        {
            _downloadTotalOperations = total;
        }
    }

    public void UpdateDownloadProgress(float inProgress)
    {
        if (!_downloadScreen.activeSelf)
        {
            return;
        }

        // inProgress counts operations still pending, so the bar fills as it falls. Example: total
        // 4 with 1 pending gives 0.75. A total of 0 gives NaN or infinity, because float division
        // does not throw.
        float fillAmount = (_downloadTotalOperations - inProgress) / _downloadTotalOperations;
        // The image is only written when the value changes.
        if (fillAmount != _downloadProgress.fillAmount)
        {
            _downloadProgress.fillAmount = fillAmount;
        }
    }

    public void HideDownloadingScreen()
    {
        if (!_downloadScreen.activeSelf)
        {
            return;
        }

        _downloadScreen.SetActive(false);
        // Resetting to 1 keeps later progress updates from dividing by the last total until the
        // next ShowDownloadingScreen sets one.
        _downloadTotalOperations = 1f;
    }
}
