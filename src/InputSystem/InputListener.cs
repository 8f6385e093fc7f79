/*
 * Base for components that react to press, hold and release input. Subclasses implement the three
 * handlers, and the base attaches them to InputManager's events when the component is enabled or
 * started and detaches them when it is disabled or destroyed.
 */
using UnityEngine;
using ParticleVFX;

namespace InputSystem
{
	public abstract class InputListener : MonoBehaviour 
	{
		protected abstract void onPress(Vector2 fingerPos);
		protected abstract void onPressing(Vector2 fingerPos);
		protected abstract void onRelease();

		protected virtual void OnEnable()
		{
			enableInput();
		}

		protected virtual void Start()
		{
			// Start runs after OnEnable, so it gets a second chance to subscribe if InputManager
			// had no instance when OnEnable ran.
			enableInput();
		}

		protected virtual void enableInput()
		{
			if(InputManager.Instance != null)
			{
				// Each handler is removed before it is added, so running this from both OnEnable
				// and Start still leaves one subscription per event. Removing a handler that is
				// not subscribed does nothing.
				InputManager.Instance.onPressEvent -= onPress;
				InputManager.Instance.onPressingEvent -= onPressing;
				InputManager.Instance.onReleaseEvent -= onRelease;

				InputManager.Instance.onPressEvent += onPress;
				InputManager.Instance.onPressingEvent += onPressing;
				InputManager.Instance.onReleaseEvent += onRelease;
			}
		}

		protected virtual void OnDisable()
		{
			disableInput();
		}

		void OnDestroy()
		{
			disableInput();
		}

		/// <summary>
		/// Desactiva la suscripción a los eventos de input.
		/// </summary>
		protected virtual void disableInput()
		{
			if(InputManager.Instance != null)
			{
				InputManager.Instance.onPressEvent -= onPress;
				InputManager.Instance.onPressingEvent -= onPressing;
				InputManager.Instance.onReleaseEvent -= onRelease;
			}
		}
	}
}
