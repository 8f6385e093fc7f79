using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Clicks an object from code (the tutorial uses it to press buttons for the player): the
/// object's pointer down, up and click handlers run as for a tap. IsForcedClick is true while they
/// run, so handlers that tell taps from drags by timing accept the click.
/// </summary>
public static class FakeClickUtility
{
    public static bool IsForcedClick { get; private set; }

    /// <summary>
    /// Waits a frame first, so the code that asked for the click finishes before the object
    /// reacts.
    /// </summary>
    public static IEnumerator CoClickButton(GameObject target)
    {
        yield return null;

        if (target == null)
        {
            yield break;
        }

        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.pointerPress = target;

        IsForcedClick = true;
        try
        {
            foreach (IPointerDownHandler handler in target.GetComponents<IPointerDownHandler>())
            {
                handler.OnPointerDown(eventData);
            }

            foreach (IPointerUpHandler handler in target.GetComponents<IPointerUpHandler>())
            {
                handler.OnPointerUp(eventData);
            }

            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(eventData);
            }
        }
        finally
        {
            IsForcedClick = false;
        }
    }
}
