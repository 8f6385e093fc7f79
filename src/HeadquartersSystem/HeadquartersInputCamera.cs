/*
 * Moves a perspective camera over the headquarters building from touch input. Drags pan it in x
 * and y, pinches step it along z, and a release lets the last drag velocity coast on in Update.
 * Init must run before anything else because it caches the Camera, subscribes the four input
 * handlers and enables movement; OnDestroy removes those handlers. Drags, pinches and coasting
 * pass through ClampPositionToCameraLimits, which blends two CameraLimits sets by the current z.
 * The public tween methods pause input while they run, and all placement methods except
 * ZoomToWorldPoint return early when CanMoveCamera is false.
 */
using System;
using UnityEngine;
using InputSystem;
using DG.Tweening;

namespace HeadquartersSystem
{
    public class HeadquartersInputCamera : MonoBehaviour
    {
        /// <summary>
        /// Limits applied when the camera's z equals maxZDistance; the min-Z set below applies at
        /// minZDistance, with a linear blend between.
        /// </summary>
        [Header("Camera Limits for Max Z Distance")]
        [SerializeField]
        private CameraLimits _cameraLimitsConfiguration;
        [Header("Camera Limits for Min Z Distance")]
        [SerializeField]
        private CameraLimits _cameraMinZLimitsConfiguration;

        /// <summary>
        /// Static, so GetMainCamera returns the Camera of whichever instance ran Init last, and
        /// null before any did.
        /// </summary>
        private static Camera _mainCamera = null;
        /// <summary>
        /// Set on release and cleared on a new press; Update coasts only while it is set and
        /// _inertiaTime has not passed inertiaDelay.
        /// </summary>
        private bool _cameraUnderInertia = false;
        private float _inertiaTime = 0f;
        private Transform _mainCameraTransform;
        private bool _isInitialized;

        /// <summary>
        /// Widens every clamp bound outward by this amount: left and bottom decrease, right and top
        /// increase.
        /// </summary>
        public float _cameraLimitsLooseFactor = 0.1f;
        [Header("Initial Placement")]
        [SerializeField]
        private Vector3 _initialCameraPosition = new Vector3(0, 0, 0);

        #region DRAGGING PROPERTIES
        [Header("Movement and Constrains Variables")]
        // Larger values will cause the zoom out to be more sensitive
        public float perspectiveZoomSpeed = 0.5f;
        // Minimum Z Coordinate the camera is allowed to reach (Max Zoom In)
        public float minZDistance = 11.0f;
        // Maximum Z Coordinate the camera is allowed to reach (Max Zoom Out)
        public float maxZDistance = 33.0f;
        // Stationary coordinate to move on the z axis
        public float mouseZDistance = 10.0f;
        // Movement factor on max zoom
        public float movementEasingMinZoom = 2.0f;
        // Movement factor on min zoom
        public float movementEasingMaxZoom = 0.5f;
        // Scrolling with a Trackpad will generate really small values on magnitudeDiff, this will affect how much will be zoom
        public float pinchFixedZoomDiff = 1f;

        [Header("Movement Inertia Variables")]
        // How long the Inertia last on camera movement. 0 disables movement inertia
        public float inertiaDelay = 2f;
        // Final velocity on movement inertia per frame
        public float inertiaEaseFactor = 0.25f;
        [Header("If enabled Inertia Ease Factor won't be used")]
        // for inertia ease factors that are inversely proportional to Z position 
        public bool scaledInertia = true;
        /// <summary>
        /// The scaled factor is slope * z + constant, floored at inertiaEaseFactor. With the
        /// defaults, z = 11 gives -11.25 and z = 33 gives -22.25, so the floor of 0.25 is used
        /// across the 11 to 33 range.
        /// </summary>
        public float scaledInertiaSlope = -0.5f;
        public float scaledInertiaConstant = -5.75f;

        public delegate void onCameraMovedHandler(Vector2 fingerPos);
        /// <summary>
        /// Raised with the new x and y after each drag step and each inertia frame, not for zooms
        /// or tweens.
        /// </summary>
        public event onCameraMovedHandler onCameraMovedEvent;

        public CameraLimits CameraLimitsConfiguration { get => _cameraLimitsConfiguration; set => _cameraLimitsConfiguration = value; }
        public CameraLimits CameraMinZLimitsConfiguration { get => _cameraMinZLimitsConfiguration; set => _cameraMinZLimitsConfiguration = value; }

        private Vector2 _initialHitPos = Vector2.zero;
        private Vector3 _cameraPosOnHit = Vector3.zero;
        /// <summary>
        /// Per-frame offset computed by the last drag and added, not scaled by frame time, by
        /// Update during inertia.
        /// </summary>
        private Vector3 _inertiaVelocity = Vector3.zero;
        #endregion

        #region ZOOM PROPERTIES
        [Header("Zoom To World Variables")]
        public float zoomToWorldTotalTime = 0.5f;
        public Ease zoomToWorldEaseType = Ease.InOutSine;
        #endregion

        #region PUBLIC FUNCTIONS
        /// <summary>
        /// Initial configuration for the camera
        /// </summary>
        public void Init()
        {
            // MovementEnabled is static, so enabling it here affects every instance.
            MovementEnabled = true;
            _mainCamera = GetComponent<Camera>();
            _mainCameraTransform = _mainCamera.transform;

            InputManager.Instance.onPressEvent += OnPressDown;
            InputManager.Instance.onPressingEvent += OnPressingEvent;
            InputManager.Instance.onReleaseEvent += OnReleaseEvent;
            InputManager.Instance.onZoom += ZoomAction;

            // Placed directly at the initial position without clamping.
            _mainCameraTransform.position = _initialCameraPosition;

            _isInitialized = true;
        }
        #endregion

        #region UPDATE
        private void Update()
        {
            if (!_isInitialized)
                return;

            // Apply inertia if available
            if (_cameraUnderInertia && _inertiaTime <= inertiaDelay)
            {
                // After each move the velocity is scaled by 1 - _inertiaTime through Vector3.Lerp,
                // which clamps t to 1. At t = 0 it is kept, at t = 0.5 it is halved, and from t =
                // 1 on it is zero, even though the loop keeps running until inertiaDelay.
                Vector3 newPos = _mainCameraTransform.position;
                newPos += _inertiaVelocity;

                ClampPositionToCameraLimits(ref newPos);

                _mainCameraTransform.position = newPos;
                _inertiaVelocity = Vector3.Lerp(_inertiaVelocity, Vector3.zero, _inertiaTime);
                _inertiaTime += Time.deltaTime;

                if (onCameraMovedEvent != null)
                    onCameraMovedEvent(new Vector2(newPos.x, newPos.y));
            }
            else
            {
                // Runs every frame without inertia, which keeps _inertiaTime at zero for the next
                // release.
                _cameraUnderInertia = false;
                _inertiaTime = 0f;
            }
        }
        #endregion

        #region TOUCH INPUT HANDLING

        public static bool MovementEnabled
        {
            get;
            set;
        }

        public static Camera GetMainCamera()
        {
            return _mainCamera;
        }

        /// <summary>
        /// Checks active scenes to know if the camera must be deactivated so other scenes (e.g. MapView, RoomCustomization) can be on focus
        /// </summary>
        /// <returns></returns>
        private bool CanMoveCamera()
        {
            // Movement is refused while MovementEnabled is false or any additive scene is open.
            return (MovementEnabled && !SceneManagement.SceneTransitionManager.Instance.IsAnyAdditiveSceneActive());
        }

        /// <summary>
        /// Initial pressing of input
        /// </summary>
        /// <param name="inputPosition"></param>
        public void OnPressDown(Vector2 inputPosition)
        {
            // Drag anchors: later drag frames measure from this screen point and camera position,
            // and a new press cancels any coasting. These are recorded even when CanMoveCamera is
            // false.
            _initialHitPos = inputPosition;
            _cameraPosOnHit = _mainCameraTransform.position;
            _cameraUnderInertia = false;
        }

        /// <summary>
        /// Executed when the input press has been held
        /// </summary>
        /// <param name="inputPosition"></param>
        public void OnPressingEvent(Vector2 inputPosition)
        {
            if (!CanMoveCamera())
                return;

            Vector2 pos1 = inputPosition;
            // Both points are unprojected at the same depth, mouseZDistance plus the camera's z,
            // so their world difference is the drag on that plane, taken as start minus current so
            // the camera moves against the finger.
            Vector3 newPosView = new Vector3(pos1.x, pos1.y, mouseZDistance + _mainCameraTransform.position.z);
            Vector3 initialPosView = new Vector3(_initialHitPos.x, _initialHitPos.y, mouseZDistance + _mainCameraTransform.position.z);

            Vector3 diff = _mainCamera.ScreenToWorldPoint(initialPosView) - _mainCamera.ScreenToWorldPoint(newPosView);

            float currentPosLerp = movementEasingMaxZoom;
            // The drag multiplier is linear in z. With maxZDistance 33, minZDistance 11,
            // movementEasingMaxZoom 0.5 and movementEasingMinZoom 2, z = 33 gives 0.5, z = 22
            // gives 1.25 and z = 11 gives 2.0.
            currentPosLerp -= ((movementEasingMaxZoom - movementEasingMinZoom) * (maxZDistance - _mainCameraTransform.position.z)) / (maxZDistance - minZDistance);
            // Offsets from the camera position at press time, not the current one, so each frame
            // recomputes the whole drag from the anchor.
            Vector3 targetPos = _cameraPosOnHit + (diff * currentPosLerp);

            ClampPositionToCameraLimits(ref targetPos);

            // Disable camera movement across z axis
            targetPos.z = _mainCameraTransform.position.z;

            float scaledEaseFactor = Mathf.Max(scaledInertiaSlope * _mainCameraTransform.position.z + scaledInertiaConstant, inertiaEaseFactor);
            // Velocity is this frame's step times the ease factor, so a fast final drag frame
            // gives a fast coast and a finger held still gives none.
            _inertiaVelocity = (targetPos - _mainCameraTransform.position) * (scaledInertia ? scaledEaseFactor : inertiaEaseFactor); //Calculates a ratio between Camera and input movement for smart inertia

            _mainCameraTransform.position = targetPos;

            if (onCameraMovedEvent != null)
            {
                onCameraMovedEvent(new Vector2(targetPos.x, targetPos.y));
            }
        }

        /// <summary>
        /// Executed when the input is no longer pressed
        /// </summary>
        public void OnReleaseEvent()
        {
            _cameraUnderInertia = true;
        }

        /// <summary>
        /// Limits the camera position to the configurated values
        /// </summary>
        /// <param name="position"></param>
        /// <param name="isZoomOut"></param>
        private void ClampPositionToCameraLimits(ref Vector3 position, bool isZoomOut = false)
        {
            // zMinZDeltaToCurrent reduces to z - minZDistance, or 0 when isZoomOut, so the blend
            // fraction is (z - minZDistance) / (maxZDistance - minZDistance). With 11 and 33, z =
            // 22 gives 0.5, halfway between the min-Z and max-Z limits.
            float maxZMinZDelta = maxZDistance - minZDistance;
            // z here is the camera's current z, not position.z, so a zoom step is clamped with the
            // limits of the depth it starts from.
            float zMinZDeltaToCurrent = maxZDistance - minZDistance - (maxZDistance - (isZoomOut ? minZDistance : _mainCameraTransform.position.z));
            // A zero range becomes 0.01 to avoid dividing by zero; Mathf.Lerp clamps the fraction
            // to 0..1, so depths outside the range use the nearer set.
            float maxZMinZDeltaClamp = maxZMinZDelta == 0 ? 0.01f : maxZMinZDelta;

            float movementConstrainsLeft = Mathf.Lerp(_cameraMinZLimitsConfiguration.movementLimitLeft, _cameraLimitsConfiguration.movementLimitLeft, zMinZDeltaToCurrent / maxZMinZDeltaClamp);
            float movementConstrainsRight = Mathf.Lerp(_cameraMinZLimitsConfiguration.movementLimitRight, _cameraLimitsConfiguration.movementLimitRight, zMinZDeltaToCurrent / maxZMinZDeltaClamp);
            float movementConstrainsTop = Mathf.Lerp(_cameraMinZLimitsConfiguration.movementLimitTop, _cameraLimitsConfiguration.movementLimitTop, zMinZDeltaToCurrent / maxZMinZDeltaClamp);
            float movementConstrainsBottom = Mathf.Lerp(_cameraMinZLimitsConfiguration.movementLimitBottom, _cameraLimitsConfiguration.movementLimitBottom, zMinZDeltaToCurrent / maxZMinZDeltaClamp);

            movementConstrainsLeft = movementConstrainsLeft - _cameraLimitsLooseFactor;
            movementConstrainsRight = movementConstrainsRight + _cameraLimitsLooseFactor;
            movementConstrainsTop = movementConstrainsTop + _cameraLimitsLooseFactor;
            movementConstrainsBottom = movementConstrainsBottom - _cameraLimitsLooseFactor;

            // Only x and y are clamped; z is left to the caller.
            position.x = Mathf.Clamp(position.x, movementConstrainsLeft, movementConstrainsRight);
            position.y = Mathf.Clamp(position.y, movementConstrainsBottom, movementConstrainsTop);
        }

        /// <summary>
        /// Sets the camera at the targeted zoom level over a specific position
        /// </summary>
        /// <param name="deltaMagnitudeDiff"></param>
        /// <param name="touchAPos"></param>
        /// <param name="touchBPos"></param>
        private void ZoomAction(float deltaMagnitudeDiff, Vector2 touchAPos, Vector2 touchBPos)
        {
            if (!CanMoveCamera())
                return;

            // Only the sign of the input is kept: the flipped value becomes +pinchFixedZoomDiff or
            // -pinchFixedZoomDiff, and an input of exactly zero ends up negative. With
            // pinchFixedZoomDiff 1 and perspectiveZoomSpeed 0.5, each event moves z by 0.5.
            deltaMagnitudeDiff *= -1;
            deltaMagnitudeDiff = deltaMagnitudeDiff > 0 ? pinchFixedZoomDiff : -1 * pinchFixedZoomDiff;

            // If the camera is perfectly zoomed out and is planned to continue zooming out
            if (deltaMagnitudeDiff > 0 && _mainCameraTransform.position.z == maxZDistance)
                return;

            // If the camera is perfectly zoomed in and is planned to continue zooming in
            if (deltaMagnitudeDiff < 0 && _mainCameraTransform.position.z == minZDistance)
                return;

            // Zoom Current Position
            float newZValue = _mainCameraTransform.position.z + (deltaMagnitudeDiff * perspectiveZoomSpeed);
            // Clamping to the exact bounds is what lets the equality checks above stop further
            // steps once a bound is reached.
            newZValue = Mathf.Clamp(newZValue, minZDistance, maxZDistance);

            // Zoom Center on Fingers
            Vector3 newPos = Vector3.zero;

            // When z increases, x and y jump to the world midpoint of the two touches taken at the
            // near clip plane; when z decreases, x and y stay where they are.
            if (deltaMagnitudeDiff > 0)
            {
                Vector3 touchAPosWorld = _mainCamera.ScreenToWorldPoint(new Vector3(touchAPos.x, touchAPos.y, _mainCamera.nearClipPlane));
                Vector3 touchBPosWorld = _mainCamera.ScreenToWorldPoint(new Vector3(touchBPos.x, touchBPos.y, _mainCamera.nearClipPlane));
                Vector3 deltaFingers = (touchAPosWorld + touchBPosWorld) / 2;
                newPos = new Vector3(deltaFingers.x, deltaFingers.y, newZValue);
            }
            else
            {
                newPos = _mainCameraTransform.position;
                newPos.z = newZValue;
            }

            ClampPositionToCameraLimits(ref newPos, false);

            // Moves position
            _mainCameraTransform.position = newPos;
        }

        public void ZoomToWorldPoint(Vector3 worldPoint, bool zAxisOverride = true)
        {
            // By default the target depth is replaced with maxZDistance.
            if(zAxisOverride)
                worldPoint.z = maxZDistance;

            // Input is paused for the tween only if it was active, and only then re-enabled on
            // completion, so input that was already paused stays paused.
            var inputBlock = false;
            if (InputManager.Instance.IsInputActive())
            {
                inputBlock = true;
                InputManager.Instance.DeactivateInput(false);
            }

            _mainCameraTransform.DOMove(worldPoint, zoomToWorldTotalTime).SetEase(zoomToWorldEaseType).OnComplete(() =>
            {
                if (inputBlock)
                {
                    InputManager.Instance.ActivateInput();
                }
            });
        }

        public void MoveToWorldPoint(Vector3 worldPoint, bool enableInputOnEnd)
        {
            if (!CanMoveCamera())
                return;

            // Keeps the current depth, so only x and y tween.
            worldPoint.z = _mainCamera.transform.position.z;
            var inputBlock = false;
            if (InputManager.Instance.IsInputActive())
            {
                inputBlock = true;
                InputManager.Instance.DeactivateInput(false);
            }

            _mainCameraTransform.DOMove(worldPoint, zoomToWorldTotalTime).SetEase(zoomToWorldEaseType).OnComplete(() =>
            {
                // Input paused here is restored only when enableInputOnEnd is true; otherwise the
                // caller must reactivate it.
                if (inputBlock && enableInputOnEnd == true)
                {
                    InputManager.Instance.ActivateInput();
                }
            });
        }

        public void ZoomOutToWholeBuilding(float ySpan = 0)
        {
            if (!CanMoveCamera())
                return;

            // The target is x = 0, y = 0 at minZDistance.
            Vector3 targetLocation = Vector3.zero;
            targetLocation.z = minZDistance;

            var inputBlock = false;
            if (InputManager.Instance.IsInputActive())
            {
                inputBlock = true;
                InputManager.Instance.DeactivateInput(false);
            }

            _mainCameraTransform.DOMove(targetLocation, zoomToWorldTotalTime).SetEase(zoomToWorldEaseType).OnComplete(() =>
            {
                if (inputBlock)
                {
                    InputManager.Instance.ActivateInput();
                }
            });
        }

        public void ZoomOut()
        {
            if (!CanMoveCamera())
                return;

            // Keeps x and y and tweens only z to minZDistance.
            Vector3 targetLocation = _mainCameraTransform.position;
            targetLocation.z = minZDistance;

            var inputBlock = false;
            if (InputManager.Instance.IsInputActive())
            {
                inputBlock = true;
                InputManager.Instance.DeactivateInput(false);
            }

            _mainCameraTransform.DOMove(targetLocation, zoomToWorldTotalTime).SetEase(zoomToWorldEaseType).OnComplete(() =>
            {
                if (inputBlock)
                {
                    InputManager.Instance.ActivateInput();
                }
            });
        }

        public void ZoomOutInstantly()
        {
            if (!CanMoveCamera())
                return;

            Vector3 targetLocation = Vector3.zero;
            targetLocation.y = 1.4f;
            targetLocation.z = minZDistance;

            // Snaps at once, with no tween, no input pause and no clamping.
            _mainCameraTransform.position = targetLocation;
        }

        public void SetTargetPosition(Vector3 worldPoint, bool useZoomOut)
        {
            if (!CanMoveCamera())
                return;

            // useZoomOut forces minZDistance; otherwise the current depth is kept, and the
            // position is set without clamping.
            worldPoint.z = useZoomOut ? minZDistance : _mainCameraTransform.position.z;

            _mainCameraTransform.position = worldPoint;
        }

        public void SetCameraToPosition(Vector3 worldPoint)
        {
            if (!CanMoveCamera())
                return;

            // Uses the given z as is and skips the limits.
            _mainCameraTransform.position = worldPoint;
        }
        #endregion

        private void OnDestroy()
        {
            // Unsubscribes only if the input manager still exists.
            if (InputManager.Instance != null)
            {
                InputManager.Instance.onPressEvent -= OnPressDown;
                InputManager.Instance.onPressingEvent -= OnPressingEvent;
                InputManager.Instance.onReleaseEvent -= OnReleaseEvent;
                InputManager.Instance.onZoom -= ZoomAction;
            }
        }
    }

    [Serializable]
    public class CameraLimits
    {
        /// <summary>
        /// Top and bottom bound y, left and right bound x; ClampPositionToCameraLimits blends two
        /// of these by depth and widens them by the loose factor.
        /// </summary>
        public float movementLimitTop = 10f;
        public float movementLimitBottom = 10f;
        public float movementLimitLeft = 1f;
        public float movementLimitRight = 4f;
    }
}
