using System.Collections;
using DG.Tweening;
using InputSystem;
using SceneManagement;
using UnityEngine;

/// <summary>
/// Camera of the district map: follows horizontal drags between its limits while the map is not
/// blocked, and glides to a point when a district focuses one of its sectors.
/// </summary>
public class InputMapCamera : Singleton<InputMapCamera>
{
    [Header("Movement Limits")]
    [SerializeField]
    private float _minX = -10f;
    [SerializeField]
    private float _maxX = 10f;

    [Header("Drag")]
    [SerializeField]
    [Tooltip("Screen pixels a press must travel before it counts as a drag instead of a tap")]
    private float _minDragDistance = 30f;
    [SerializeField]
    [Tooltip("Distance from the camera at which screen points are turned into world points")]
    private float _dragPlaneDistance = 10f;

    [Header("Animation")]
    [SerializeField]
    private float _animationTime = 0.75f;
    [SerializeField]
    private Ease _animationEase = Ease.InOutSine;

    private Camera _camera;
    private Vector2 _pressPosition;
    private Vector3 _cameraPositionOnPress;

    /// <summary>
    /// Set once the current press has travelled far enough to be a drag, and kept until the next
    /// press, so the tap that ends a drag can be told apart from a real tap.
    /// </summary>
    public bool ExecutedMinDrag { get; private set; }

    protected override void onAwake()
    {
        _camera = GetComponent<Camera>();
    }

    private void Start()
    {
        InputManager.Instance.onPressEvent += OnPressDown;
        InputManager.Instance.onPressingEvent += OnPressingEvent;
    }

    protected override void SingletonOnDestroy()
    {
        if (InputManager.Instance != null)
        {
            InputManager.Instance.onPressEvent -= OnPressDown;
            InputManager.Instance.onPressingEvent -= OnPressingEvent;
        }
        base.SingletonOnDestroy();
    }

    /// <summary>
    /// Moves the camera to targetX, clamped to the limits, after waiting delay seconds; finishes
    /// when the camera arrives.
    /// </summary>
    public IEnumerator AnimateCamera(float targetX, float delay)
    {
        Vector3 target = transform.position;
        target.x = Mathf.Clamp(targetX, _minX, _maxX);
        yield return transform.DOMove(target, _animationTime).SetDelay(delay).SetEase(_animationEase).WaitForCompletion();
    }

    private void OnPressDown(Vector2 inputPosition)
    {
        _pressPosition = inputPosition;
        _cameraPositionOnPress = transform.position;
        ExecutedMinDrag = false;
    }

    private void OnPressingEvent(Vector2 inputPosition)
    {
        if (DistrictSceneController.ForceBlockMap || SceneTransitionManager.Instance.IsAnyAdditiveSceneActive())
        {
            return;
        }

        if (!ExecutedMinDrag && Vector2.Distance(inputPosition, _pressPosition) < _minDragDistance)
        {
            return;
        }
        ExecutedMinDrag = true;

        // The map follows the finger: the press point stays under it.
        Vector3 pressWorld = _camera.ScreenToWorldPoint(new Vector3(_pressPosition.x, _pressPosition.y, _dragPlaneDistance));
        Vector3 currentWorld = _camera.ScreenToWorldPoint(new Vector3(inputPosition.x, inputPosition.y, _dragPlaneDistance));
        Vector3 position = transform.position;
        position.x = Mathf.Clamp(_cameraPositionOnPress.x + pressWorld.x - currentWorld.x, _minX, _maxX);
        transform.position = position;
    }
}
