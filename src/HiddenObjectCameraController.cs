/*
 * Drives an orthographic camera over a hidden-object scene using the drag and pinch callbacks it
 * overrides from ZoomInputListener. Awake sizes the game canvas to the reference resolution and
 * sets the orthographic size range, so that the fully zoomed-out view fits the canvas. A pinch
 * changes the size, then recomputes the pan boundaries and a pan speed factor, and nudges the
 * camera toward the pinch midpoint. A drag pans only while the camera is zoomed in. Update clamps
 * the position to the boundaries every frame, and the ZoomActive and MoveActive flags let callers
 * switch input off.
 */
using UnityEngine;
using InputSystem;

public class HiddenObjectCameraController : ZoomInputListener
{
    #region Public or Serialized Fields

    [SerializeField, Header("The reference resolution in which the zoom calcuations are made (normally the background image resolution)")]
    protected Vector2 _referenceResolution = new Vector2(2436f, 1600f);

    [SerializeField]
    protected float _zoomMultiplier = 0.55f;

    [SerializeField]
    protected float _maxZoomTimes = 0.5f;

	[SerializeField]
	protected RectTransform _hudCanvas;
    
    [SerializeField]
    protected RectTransform _gameCanvas;

    #endregion

    #region Public properties

    public bool IsMoving
    {
        get;
        private set;
    }

    public bool IsZooming
    {
        get;
        private set;
    }
    public bool IsCameraBusy
    {
        get
        {
            return IsMoving || IsZooming;
        }
    }

    #endregion

    #region Protected members

    protected Vector2 _minMaxZoom;
    protected float _moveMultiplier;
    protected Rect _zoomBoundaries;
    /// <summary>
    /// 0 means fully zoomed out (largest size) and 1 means fully zoomed in. For example, size 600
    /// in a 400–800 range gives 0.5.
    /// </summary>
    protected float _zoomPercent;

    protected Vector3 _lastFingerPosition;
    protected Camera _mainCamera;

    #endregion

    #region Cached Components

    #endregion

    #region Public methods

    [System.NonSerialized]
    public bool ZoomActive = true;
    [System.NonSerialized]
    public bool MoveActive = true;

    #endregion


    #region Protected methods

    protected virtual void Awake()
    {
        _mainCamera = GetComponent<Camera>();
        
        // set the camera one unit back
        transform.position = transform.position - new Vector3(0, 0, 1f);

        // Set up the game canvas
        _zoomBoundaries = new Rect(0, 0, 0, 0);
        
        _gameCanvas.pivot = new Vector2(0.5f, 0.5f);
        // The canvas is centred on the world origin, so the camera's limits can be expressed
        // symmetrically around zero.
        _gameCanvas.position = Vector3.zero;
        _gameCanvas.sizeDelta = _referenceResolution;

        float aspect = _mainCamera.aspect;
        // Narrow screens fit the canvas height. For example, with a height of 1600 and a zoom
        // factor of 0.5, the sizes run from 400 to 800. Wider screens fit the canvas width
        // instead.
        if (aspect < 1.6f) //Tablet-like resolution
        {
            _minMaxZoom.x = _gameCanvas.sizeDelta.y * 0.5f * _maxZoomTimes;
            _minMaxZoom.y = _mainCamera.orthographicSize = _gameCanvas.sizeDelta.y * 0.5f;
        }
        else
        {
            float invAspect = 1f / _mainCamera.aspect;
            // The largest size shows the full canvas width. For example, 2436 × 0.5 / 2 at aspect
            // 2 gives 609, and the smallest size is then 304.5.
            _minMaxZoom.y = _mainCamera.orthographicSize = _gameCanvas.sizeDelta.x * 0.5f * invAspect;
            _minMaxZoom.x = _gameCanvas.sizeDelta.x * 0.5f * _maxZoomTimes * invAspect;
        }

        // Dragging has no effect until the first zoom sets this value and a non-zero zoom percent.
        _moveMultiplier = 0;
    }

    protected override void onPress(Vector2 fingerPos)
    {
        if (!MoveActive)
            return;
        _lastFingerPosition = fingerPos;
    }

    protected override void onPressing(Vector2 fingerPos)
    {
        if (!MoveActive)
            return;
        
        IsMoving = true;
        // At full zoom-out the whole canvas is visible, so there is nothing to pan.
        if (_zoomPercent > 0)
        {
            // The finger moves in screen pixels. The movement is divided by the pan factor, so the
            // same drag moves the camera less the further it is zoomed in.
            Vector3 delta = _lastFingerPosition - new Vector3(fingerPos.x, fingerPos.y);
            transform.position =
                new Vector3(
                    Mathf.Clamp(transform.position.x + delta.x / _moveMultiplier, _zoomBoundaries.x, _zoomBoundaries.width),
                    Mathf.Clamp(transform.position.y + delta.y / _moveMultiplier, _zoomBoundaries.y, _zoomBoundaries.height),
                    transform.position.z);
        
        }
        _lastFingerPosition = fingerPos;
    }

    protected override void onRelease()
    {
        IsMoving = false;
        IsZooming = false;
    }

	protected override void onZoom(float diff, Vector2 touchapos, Vector2 touchbpos)
    {
        if (!ZoomActive)
            return;
       
        _mainCamera.orthographicSize = Mathf.Clamp(_mainCamera.orthographicSize + diff * _zoomMultiplier, _minMaxZoom.x, _minMaxZoom.y);
        
        _zoomPercent = 1f - (Mathf.InverseLerp(_minMaxZoom.x, _minMaxZoom.y, _mainCamera.orthographicSize));

		IsZooming = Mathf.Abs(diff) > 0.1f;
		// Rect x and y hold the minimum position, and width and height hold the maximum. For
		// example, with a max size of 800, a size of 600 and aspect 1.5, x runs from -300 to 300
		// and y from -200 to 200. At full zoom-out all four are 0, which locks the camera at the
		// origin.
		_zoomBoundaries.x = _mainCamera.aspect * (-_minMaxZoom.y + _mainCamera.orthographicSize);
		_zoomBoundaries.width = _mainCamera.aspect * (_minMaxZoom.y - _mainCamera.orthographicSize);
		_zoomBoundaries.y = (-_minMaxZoom.y + _mainCamera.orthographicSize);
		_zoomBoundaries.height = (_minMaxZoom.y - _mainCamera.orthographicSize);
		Vector3 camPos = touchbpos + (touchapos - touchbpos) * 0.5f;
		camPos = _mainCamera.ScreenToWorldPoint(camPos);
		Vector3 toCam = camPos - transform.position;
		Vector3 toDir = toCam.normalized;		
		// The pan factor grows from 0 up to the max/min size ratio. For example, with a ratio of
		// 800/400 = 2 and a percent of 0.5, the factor is 1.
		_moveMultiplier = Mathf.Lerp(0, _minMaxZoom.y / _minMaxZoom.x, _zoomPercent);
        // The camera steps toward the pinch midpoint only strictly between the zoom limits.
        if (_zoomPercent < 1 && _zoomPercent > 0)
        {
            transform.position =
				new Vector3(
					Mathf.Clamp(transform.position.x + toDir.x * _moveMultiplier, _zoomBoundaries.x, _zoomBoundaries.width),
					Mathf.Clamp(transform.position.y + toDir.y * _moveMultiplier, _zoomBoundaries.y, _zoomBoundaries.height),
					transform.position.z);
        }
	}

	protected override void onZoomRelease(Vector2 lastTouchapos, Vector2 lasttouchbpos)
	{
        IsZooming = false;
	}

    // Force the camera zoom setting in the center of the screen
    public void ForceZoom(float percent)
    {
        // A percent of 1 gives the smallest size (fully zoomed in). Values outside 0–1 are
        // clamped.
        _mainCamera.orthographicSize = Mathf.Lerp(_minMaxZoom.x, _minMaxZoom.y, Mathf.Clamp01(1f - percent));
        transform.position = Vector3.zero;
        // With zero boundaries, Update keeps the camera pinned at the origin until the next pinch
        // recomputes them.
        _zoomBoundaries.x = _zoomBoundaries.y = _zoomBoundaries.width = _zoomBoundaries.height = 0;
    }

    private void Update()
    {
        // This runs every frame, so position changes made anywhere are held inside the current
        // boundaries.
        transform.position =
            new Vector3(
                Mathf.Clamp(transform.position.x, _zoomBoundaries.x, _zoomBoundaries.width),
                Mathf.Clamp(transform.position.y, _zoomBoundaries.y, _zoomBoundaries.height),
                transform.position.z);
    }

    #endregion

}
