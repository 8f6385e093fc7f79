using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

/// <summary>
/// Class in charge of configuring the info of each photo taken, and executing the proper animations over each one of them
/// </summary>
public class PolaroidFeedback : MonoBehaviour
{
    #region Outlets

    [Header("Polaroid Display")]
    [SerializeField] CanvasGroup _canvasGroup = null;
    [SerializeField] RawImage _targetImage = null;
    [SerializeField] Text _photoID = null;

    private RectTransform _rectTransform = null;

    [Header("Reveal Animation")]
    [SerializeField] Animator _clueAnimation = null;

    [Header("Scoring")]
    [SerializeField] RectTransform _rightScorePivot = null;
    [SerializeField] RectTransform _leftScorePivot = null;

    Camera _gameCamera = null;

    /// <summary>
    /// Limits for the reveal animation
    /// </summary>
    [SerializeField, Range(0.0f, 20.0f)]
    private float _revealTime = 1.0f;

    [SerializeField]
    private Ease _revealEase = Ease.InExpo;

    [SerializeField]
    private float _scorePivotThreshold = 300.0f;

    /// <summary>
    /// Limits for the exit animation
    /// </summary>
    [Header("Exit Animation")]
    [SerializeField]
    private float _exitDelayAfterReveal = 1.0f;

    [SerializeField]
    private float _exitOffset = 100.0f;

    [SerializeField]
    private float _rotationThreshold = 30.0f;

    [SerializeField]
    private float _exitDuration = 1.0f;

    #endregion

    public Rect TargetImageDimensions { get { return _targetImage.rectTransform.rect; } }

    /// <summary>
    /// Initialize method for this instance of the polaroid
    /// </summary>
    /// <param name="gameCamera">Camera used to render the game</param>
    /// <param name="target">Target image taken</param>
    /// <param name="id">ID of the image taken</param>
    /// <param name="isClue">Flag to indicate if it's a valid clue or a false lead</param>
    public void Init(Camera gameCamera, Texture2D target, string id, bool isClue)
    {
        _gameCamera = gameCamera;
        _rectTransform = GetComponent<RectTransform>();

        _targetImage.texture = target;
        _photoID.text = id;
        _targetImage.color = Color.black;

        // Fades the photo in from black to white over the reveal time, so the picture seems to
        // develop like a polaroid.
        _targetImage.DOColor(Color.white, _revealTime).SetEase(_revealEase);

        _clueAnimation.SetTrigger(isClue ? "GoodFeedback" : "BadFeedback");
    }

    public void ExecuteExitAnimation()
    {
        // The exit moves the polaroid down by the exit offset, relative to where it sits now.
        float finalYPos = transform.localPosition.y - _exitOffset;
        // The exit waits for the reveal tween plus the extra delay, so it never starts while the
        // photo is still developing. With 1 s reveal and 1 s delay, the exit begins 2 s after the
        // call.
        float totalDelayTime = _revealTime + _exitDelayAfterReveal;

        transform.DOLocalMoveY(finalYPos, _exitDuration).SetDelay(totalDelayTime);
        _canvasGroup.DOFade(0.0f, _exitDuration).SetDelay(totalDelayTime);
        // The tilt is random in both directions within the threshold, so consecutive polaroids
        // leave at different angles. With a threshold of 30, the spin is between -30 and 30
        // degrees.
        _rectTransform.DOBlendableLocalRotateBy(new Vector3(0.0f, 0.0f, Random.Range(-_rotationThreshold, _rotationThreshold)), _exitDuration).SetDelay(totalDelayTime);
    }

    public RectTransform GetProperScorePivot()
    {
        // Uses the camera stored by Init, so Init must run before this is called.
        Vector2 worldPos = RectTransformUtility.WorldToScreenPoint(_gameCamera, _rectTransform.position);

        // Polaroids whose screen x is at or below the threshold use the left pivot. With a
        // threshold of 300, a photo at x 250 scores on the left and one at x 320 on the right.
        return (worldPos.x - _scorePivotThreshold <= 0) ? _leftScorePivot : _rightScorePivot;
    }
}
