using UnityEngine;

namespace InputSystem
{
	/// <summary>
	/// Input listener that also follows pinch zoom: onZoom for each pinch step, and onZoomRelease
	/// with the last finger positions once the fingers are lifted after a pinch.
	/// </summary>
	public abstract class ZoomInputListener : InputListener
	{
		private bool _isZooming;
		private Vector2 _lastTouchAPos;
		private Vector2 _lastTouchBPos;

		protected virtual void onZoom(float diff, Vector2 touchapos, Vector2 touchbpos)
		{
		}

		protected virtual void onZoomRelease(Vector2 lastTouchapos, Vector2 lasttouchbpos)
		{
		}

		protected override void enableInput()
		{
			base.enableInput();

			if(InputManager.Instance != null)
			{
				InputManager.Instance.onZoom -= handleZoom;
				InputManager.Instance.onReleaseEvent -= handleRelease;

				InputManager.Instance.onZoom += handleZoom;
				InputManager.Instance.onReleaseEvent += handleRelease;
			}
		}

		protected override void disableInput()
		{
			base.disableInput();

			if(InputManager.Instance != null)
			{
				InputManager.Instance.onZoom -= handleZoom;
				InputManager.Instance.onReleaseEvent -= handleRelease;
			}
		}

		private void handleZoom(float diff, Vector2 touchapos, Vector2 touchbpos)
		{
			_isZooming = true;
			_lastTouchAPos = touchapos;
			_lastTouchBPos = touchbpos;
			onZoom(diff, touchapos, touchbpos);
		}

		private void handleRelease()
		{
			if(_isZooming)
			{
				_isZooming = false;
				onZoomRelease(_lastTouchAPos, _lastTouchBPos);
			}
		}
	}
}
