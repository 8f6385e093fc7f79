using System;
using UnityEngine;

namespace InputSystem
{
	/// <summary>
	/// Reads the pointer each frame and raises the game's touch events: onPressEvent when it goes
	/// down, onPressingEvent while it is held, and onReleaseEvent when it is lifted, followed by
	/// onTapEvent when it did not move further than the gesture distance. A second finger turns
	/// the press into a pinch: onZoom each frame the finger distance changes, and onReleaseEvent
	/// (no tap) once either finger is lifted.
	/// Input can be switched off as a whole, or only the game's own (native) input while the UI
	/// (the event system) keeps working.
	/// </summary>
	public class InputManager : Singleton<InputManager>
	{
		public event Action<Vector2> onPressEvent;
		public event Action<Vector2> onPressingEvent;
		public event Action<Vector2> onTapEvent;
		public event Action onReleaseEvent;
		/// <summary>
		/// Pinch step: the change in finger distance and both finger positions.
		/// </summary>
		public event Action<float, Vector2, Vector2> onZoom;

		[SerializeField]
		private SensibilityConfig _sensibility;
		[SerializeField]
		private UnityEngine.EventSystems.EventSystem _eventSystem;

		private bool _isNativeInputActive = true;
		private bool _isUIInputActive = true;
		private bool _isPressing;
		private bool _isTap;
		private Vector2 _pressPosition;

		#region Properties

		/// <summary>
		/// The UI event system: the one set on this object, else the current one.
		/// </summary>
		public UnityEngine.EventSystems.EventSystem EventSystem
		{
			get
			{
				if (_eventSystem == null)
				{
					_eventSystem = UnityEngine.EventSystems.EventSystem.current;
				}

				return _eventSystem;
			}
		}

		/// <summary>
		/// True while two fingers are down and move apart or together.
		/// </summary>
		public bool IsZooming
		{
			get
			{
				float zoomDelta;
				return CheckPinchZoom(out zoomDelta);
			}
		}

		/// <summary>
		/// False while the game's own input is off, including when only the UI is left on.
		/// </summary>
		public bool NativeInputIsActive
		{
			get { return _isNativeInputActive; }
		}

		#endregion

		#region Public methods

		public void ActivateInput()
		{
			_isNativeInputActive = true;
			SetUIInput(true);
		}

		/// <summary>
		/// Switches the game's own input off, and also the UI unless nativeOnly is true. A press in
		/// progress ends with onReleaseEvent (no tap).
		/// </summary>
		public void DeactivateInput(bool nativeOnly = false)
		{
			_isNativeInputActive = false;
			if (!nativeOnly)
			{
				SetUIInput(false);
			}

			EndGestures();
		}

		/// <summary>
		/// True while both the game's own input and the UI are on.
		/// </summary>
		public bool IsInputActive()
		{
			return _isNativeInputActive && _isUIInputActive;
		}

		public bool IsPointerOverGameObject()
		{
			return EventSystem != null && EventSystem.IsPointerOverGameObject();
		}

		/// <summary>
		/// Gives the pinch step of this frame: the finger distance of the last frame less this
		/// frame's, so closing fingers give a positive step and spreading ones a negative step;
		/// false when no pinch is going on.
		/// </summary>
		public bool CheckPinchZoom(out float zoomDelta)
		{
			zoomDelta = 0f;
			if (!_isNativeInputActive || Input.touchCount < 2)
			{
				return false;
			}

			Touch a = Input.GetTouch(0);
			Touch b = Input.GetTouch(1);
			if (a.phase == TouchPhase.Ended || b.phase == TouchPhase.Ended)
			{
				return false;
			}

			zoomDelta = Vector2.Distance(a.position - a.deltaPosition, b.position - b.deltaPosition) - Vector2.Distance(a.position, b.position);
			return zoomDelta != 0f;
		}

		#endregion

		#region Unity methods

		protected override void onAwake()
		{
			if (_sensibility == null)
			{
				_sensibility = ScriptableObject.CreateInstance<SensibilityConfig>();
			}
		}

		private void Update()
		{
			if (!_isNativeInputActive)
			{
				return;
			}

			if (Input.touchCount > 1)
			{
				UpdatePinch();
				return;
			}

			Vector2 position = Input.mousePosition;

			if (Input.GetMouseButtonDown(0))
			{
				_isPressing = true;
				_isTap = true;
				_pressPosition = position;

				if (onPressEvent != null)
				{
					onPressEvent(position);
				}
			}
			else if (_isPressing && Input.GetMouseButton(0))
			{
				if (Vector2.Distance(position, _pressPosition) > _sensibility.GestureDeltaDistance)
				{
					_isTap = false;
				}

				if (onPressingEvent != null)
				{
					onPressingEvent(position);
				}
			}
			else if (_isPressing)
			{
				// Released: a press that never left the gesture distance is a tap.
				bool isTap = _isTap && Vector2.Distance(position, _pressPosition) <= _sensibility.GestureDeltaDistance;
				_isPressing = false;

				if (onReleaseEvent != null)
				{
					onReleaseEvent();
				}

				if (isTap && onTapEvent != null)
				{
					onTapEvent(position);
				}
			}
		}

		#endregion

		#region Private methods

		private void SetUIInput(bool active)
		{
			_isUIInputActive = active;

			if (EventSystem != null)
			{
				EventSystem.enabled = active;
			}
		}

		/// <summary>
		/// The press becomes a pinch: no pressing or tap while it lasts, and the lift of either
		/// finger ends it with onReleaseEvent, so the zoom listeners get their release.
		/// </summary>
		private void UpdatePinch()
		{
			_isPressing = true;
			Touch a = Input.GetTouch(0);
			Touch b = Input.GetTouch(1);
			float zoomDelta;

			if (CheckPinchZoom(out zoomDelta) && onZoom != null)
			{
				onZoom(zoomDelta, a.position, b.position);
			}

			if (a.phase == TouchPhase.Ended || b.phase == TouchPhase.Ended)
			{
				EndGestures();
			}
		}

		private void EndGestures()
		{
			if (_isPressing)
			{
				_isPressing = false;

				if (onReleaseEvent != null)
				{
					onReleaseEvent();
				}
			}
		}

		#endregion
	}
}
