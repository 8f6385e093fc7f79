/*
 * Runs the establishing shot that opens a minigame while the game is paused, either as a video or
 * as Animator triggers. Initialize must run before OnEnable does anything: it caches the scene
 * controller, hides the title and, on replays, picks random intro and outro animation names.
 * OnEnable pauses the game; if the minigame is already past its first step, it resumes and
 * completes the block at once, otherwise it plays the shot. A video ends through a timed
 * coroutine, and an animation ends through EstablishingShotAnimation calling
 * RequestDelayedGameStart. Both paths fade out, then resume the game and complete the block.
 */
using System.Collections;
using SceneManagement;
using UnityEngine;

public class MGEstablishingShot : MonoBehaviour, MGInitializable
{
    [Header("Config for Establishing Shots using animation")]
    [SerializeField]
    private Animator _establishingShot;

    [Header("Config for Establishing Shots using videos")]
    [SerializeField]
    private UnityEngine.Video.VideoPlayer _establishingShotVideo;
    [SerializeField]
    private GameObject _establishingShotTitle;
    [SerializeField]
    private float _titleDuration;

    /// <summary>
    /// These stay empty unless this is a replay, and PlayProperEstablishingShot falls back to the
    /// default trigger when either one is empty.
    /// </summary>
    private string _returnAnimationIntro = string.Empty;
    private string _returnAnimationOutro = string.Empty;
    private MinigameSceneController _minigameSceneController;

    private const string c_defaultAnimation = "default";
    private const string c_returnAnimationPrefix = "shot";
    private const float c_delayBeforeGameStart = 1; //when game is paused, we wait this delay before starting, so the player sees the end of the establishing shot

    private bool _animationSkipped;
    private bool _isInitialized;

    public void Initialize()
    {
        _minigameSceneController = SceneTransitionManager.Instance.CurrentSceneController as MinigameSceneController;

        if (_establishingShotTitle != null)
        {
            _establishingShotTitle.SetActive(false);
        }

        SelectProperEstablishingShots();

        _isInitialized = true;
    }

    void OnEnable()
    {
        if (!_isInitialized)
        {
            return;
        }

        MGController.Instance.RequestPauseGame();
        if (_minigameSceneController.MinigameModel.CurrentStepIndex != 0)
        {
            MGController.Instance.RequestResumeGame();

            MGController.Instance.MinigameBlockCompleted();
            return;
        }

        PlayProperEstablishingShot();
    }

    private void SelectProperEstablishingShots()
    {
        bool playReturnAnimation = _minigameSceneController.MinigameModel.IsReplay;

        if (playReturnAnimation)
        {
            // Random.Range with ints excludes its upper bound, so the intro is shot1 or shot2 and
            // the outro is shot4 or shot5.
            int introReturnIndex = Random.Range(1, 3);
            _returnAnimationIntro = c_returnAnimationPrefix + introReturnIndex;

            int outroReturnIndex = Random.Range(4, 6);
            _returnAnimationOutro = c_returnAnimationPrefix + outroReturnIndex;
        }
    }

    private bool UseEstablishingShotVideo()
    {
        return _establishingShotVideo != null;
    }

    public void PlayProperEstablishingShot()
    {
        if (UseEstablishingShotVideo())
        {
            _establishingShotVideo.Play();

            // clip.length is in seconds. The end coroutine waits that long from now, and any title
            // time and the 0.5 second fade come on top of it.
            float videoDuration = (float)_establishingShotVideo.clip.length;

            RequestGameStartAfterVideo(videoDuration);
        }
        else
        {
           
            if (string.IsNullOrEmpty(_returnAnimationIntro) || string.IsNullOrEmpty(_returnAnimationOutro))
            {
                _establishingShot.SetTrigger(c_defaultAnimation);
            }
            else
            {
                _establishingShot.SetTrigger(_returnAnimationIntro);
                _establishingShot.SetBool(_returnAnimationOutro, true);
            }
        } 
    }

    public void SkipEstablishingShotIntro()
    {
        bool canBeSkipped = true;

        // _animationSkipped makes only the first skip call take effect.
        if (!_animationSkipped && canBeSkipped)
        {
            if (UseEstablishingShotVideo())
            {
                OnSkipEstablishingShotVideo();
            }
            else
            {
                _establishingShot.SetTrigger("skip");

                // After the skip trigger, layer 0 jumps to normalized time 1, the end, of the
                // state the animator is moving into.
                AnimatorStateInfo info = _establishingShot.GetNextAnimatorStateInfo(0);
                _establishingShot.Play(info.fullPathHash, 0, 1.0f);
            }

            _animationSkipped = true;
        }   
    }

    public void RequestGameStartAfterVideo(float videoDuration)
    {
        // The coroutine is started by name so that OnSkipEstablishingShotVideo can stop it by the
        // same name.
        StartCoroutine("EndEstablishingShotBlockAfterVideo", videoDuration);
    }

    public void RequestDelayedGameStart()
    {
        StartCoroutine("EndEstablishingShotBlock", c_delayBeforeGameStart);
    }

    void OnSkipEstablishingShotVideo()
    {
        _establishingShotVideo.Pause();
        StopCoroutine("EndEstablishingShotBlockAfterVideo");
        // Restarting it with zero duration drops the rest of the video wait but still shows the
        // title and plays the fade.
        StartCoroutine("EndEstablishingShotBlockAfterVideo", 0);
    }

    private IEnumerator EndEstablishingShotBlockAfterVideo(float videoDuration)
    {
        yield return new WaitForSeconds(videoDuration);

        if (_establishingShotTitle != null)
        {
            _establishingShotTitle.SetActive(true);
            yield return new WaitForSeconds(_titleDuration);
        }

        ScreenFadeController.Instance.FadeOut(0.5f);
        yield return new WaitForSeconds(0.5f);

        OnEstablishingShotFinished();
    }

    public IEnumerator EndEstablishingShotBlock(float delay)
    {
        ScreenFadeController.Instance.FadeOut(0.5f);
        // The fade lasts 0.5 seconds while the wait lasts delay, which is 1 second from
        // RequestDelayedGameStart, so the game resumes after the fade ends.
        yield return new WaitForSeconds(delay);

        OnEstablishingShotFinished();
    }

    private void OnEstablishingShotFinished()
    {
        MGController.Instance.RequestResumeGame();
        MGController.Instance.MinigameBlockCompleted();
    }
}
