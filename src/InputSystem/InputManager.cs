using System;
using UnityEngine;

namespace InputSystem
{
	/// <summary>
	/// Reads the pointer each frame and raises the game's touch events: onPressEvent when it goes
	/// down, onPressingEvent while it is held, and onReleaseEvent when it is lifted, followed by
	/// onTapEvent when it did not move further than the gesture distance. Two-finger pinches
	/// raise onZoom; the engine of this build offers a single pointer, so it never pinches here.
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
		/// True while two fingers pinch: never, with the single pointer of this build.
		/// </summary>
		public bool IsZooming
		{
			get { return false; }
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
		/// Gives the pinch step of this frame; false when no pinch is going on.
		/// </summary>
		public bool CheckPinchZoom(out float zoomDelta)
		{
			zoomDelta = 0f;
			return IsZooming;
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
