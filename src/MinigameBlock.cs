/*
 * Shows and hides one minigame block, optionally with a screen fade and a camera zoom-and-rotate
 * tween, and switches the HUD along with it. When a banner prefab is set and the FTUE step is past
 * 0, enabling spawns a banner presenter once, plays it, and pauses the game until the banner's
 * completion callback resumes play. HasBanner reports whether that banner is still pending; the
 * callback clears the flag.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class MinigameBlock : MonoBehaviour {
    [SerializeField] private MGBannerPresenter _bannerPresenterPrefab;
    [SerializeField] private string _bannerLabelKey;
    private MGBannerPresenter _bannerPresenter;
    /// <summary>
    /// True while a banner shown by EnableMinigame has not yet finished; it is cleared by the
    /// banner callback or by a banner-less enable.
    /// </summary>
    private bool hasBanner = true;

    /// <summary>
    /// Banners are skipped while the FTUE step is at or below this value.
    /// </summary>
    private const int _ftueEnableBannerStep = 0;

    public GameObject MinigameObject;
    public bool HasHUDActive = true;
    public Transform CameraTransform;
    public Camera CameraRig;

    public float StandardSize = 0.56f;
    public float StandardFOV = 60.0f;
    public float AnimLenght = 0.5f;

    [Header("Intro Animation")]
    public float   IntroSize = 0.57f;
    public Vector3 IntroRotation = Vector3.zero;
    public Ease    IntroEase = Ease.Linear;
    
    [Header("Outro Animation")]
    public float   OutroSize = 0.57f;
    public Vector3 OutroRotation = Vector3.zero;
    public Ease    OutroEase = Ease.Linear;


    public void Initialize() {
        // Inactive children are searched too, so the block can be initialized before it is shown.
        MGInitializable initializable = GetComponentInChildren<MGInitializable>(true);
        if(initializable != null)
            initializable.Initialize();
    }

    public void EnableMinigame(bool animation = false) {
        // Without a prefab, or this early in the FTUE, the block is enabled at once and no pause
        // is requested.
        if(_bannerPresenterPrefab == null || Singleton<FTUEManager>.Instance.FtueStep <= _ftueEnableBannerStep) {
            ExecuteBlockEnable(animation);
            hasBanner = false;
        }
        else {
            // The presenter is created only once and is reused on later enables, placed under the
            // block's parent with a reset local transform.
            if(_bannerPresenterPrefab != null && _bannerPresenter == null) {
                _bannerPresenter = Instantiate(_bannerPresenterPrefab);
                _bannerPresenter.transform.parent = transform.parent;
                _bannerPresenter.transform.localScale = Vector3.one;
                _bannerPresenter.transform.localPosition = Vector3.zero;
                _bannerPresenter.transform.localRotation = Quaternion.identity;
                _bannerPresenter.Initialize(_bannerLabelKey);
            }
            hasBanner = true;
            ExecuteBanner();
            ExecuteBlockEnable(animation);
            // The pause stays in effect until the banner callback calls RequestResumeGame.
            MGController.Instance.RequestPauseGame();
        }
    }

    void ExecuteBlockEnable(bool animation) {
        gameObject.SetActive(true);
        if ( animation ) {
            ExecuteIntroAnimation();
        }
        if ( HasHUDActive ) {
            HUDManager.Instance.ActivateHUD();
        }
    }

    public void ExecuteBanner() {

        if (_bannerPresenter != null) {
            _bannerPresenter.ExecuteBanner(() => {
                MGController.Instance.RequestResumeGame();
                FTUEManager.Instance.ExtraEnableEvent();

                hasBanner = false;
            });
        }
    }

    public void StopBanner() {
        if (_bannerPresenter != null) {
            _bannerPresenter.StopExecution();
        }
    }

    public void DisableMinigame(bool animation = false) {
        if ( animation ) {
            // When animated, the object is deactivated only once the outro camera tween completes,
            // while the HUD is disabled at once.
            ExecuteOutroAnimation(()=> {
                gameObject.SetActive(false);
            });
        } else {
            gameObject.SetActive(false);
        }
        if ( HasHUDActive ) {
            HUDManager.Instance.DisableHUD();
        }
    }

    public void ExecuteIntroAnimation(Action onComplete = null) {
        ScreenFadeController.Instance.FadeIn(AnimLenght);

        // With no camera transform, only the fade plays, and onComplete runs immediately.
        if(CameraTransform == null) {
            if(onComplete != null)
                onComplete();
            return;
        }

        // The camera snaps to the intro value first, so the tween below always starts from
        // IntroSize.
        if ( CameraRig.orthographic ) {
            CameraRig.orthographicSize = IntroSize;
        } else {
            CameraRig.fieldOfView = IntroSize;
        }

        // Running tweens on the camera are killed so an earlier intro or outro can't fight this
        // one.
        CameraTransform.DOKill();
        CameraRig.DOKill();

        if ( CameraRig.orthographic ) {
            // onComplete is tied to the size or field-of-view tween only; the rotation tween runs
            // alongside it with no callback.
            CameraRig.DOOrthoSize(StandardSize, AnimLenght).SetEase(IntroEase).OnComplete(()=>{
                if(onComplete != null)
                    onComplete();
            });
        } else {
            CameraRig.DOFieldOfView(StandardFOV, AnimLenght).SetEase(IntroEase).OnComplete(()=>{
                if(onComplete != null)
                    onComplete();
            });
        }
        
        // The rotation starts at IntroRotation and eases back to zero over the same AnimLenght.
        CameraTransform.transform.localRotation = Quaternion.Euler(IntroRotation);
        CameraTransform.transform.DOLocalRotate(Vector3.zero, AnimLenght);
    }

    public void ExecuteOutroAnimation(Action onComplete = null) {
        ScreenFadeController.Instance.FadeOut(AnimLenght);

        if(CameraTransform == null) {
            if(onComplete != null)
                onComplete();
            return;
        }

        CameraTransform.DOKill();
        CameraRig.DOKill();

        // Unlike the intro, the outro tweens from whatever the camera currently shows, with no
        // initial snap.
        if ( CameraRig.orthographic ) {
            CameraRig.DOOrthoSize(OutroSize, AnimLenght).SetEase(OutroEase).OnComplete(()=>{
                if(onComplete != null)
                    onComplete();
            });
        } else {
            CameraRig.DOFieldOfView(OutroSize, AnimLenght).SetEase(OutroEase).OnComplete(()=>{
                if(onComplete != null)
                    onComplete();
            });
        }

        CameraTransform.transform.DOLocalRotate(OutroRotation, AnimLenght);
    }

    public bool HasBanner() {
        // Before the banner FTUE step this is false even if a banner was spawned.
        if (FTUEManager.Instance.FtueStep <= _ftueEnableBannerStep) {
            return false;
        }

        return _bannerPresenterPrefab != null && hasBanner;
    }
}
