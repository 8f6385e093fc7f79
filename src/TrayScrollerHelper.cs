/*
 * Releases the map input block when the pointer is lifted over the scroller.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TrayScrollerHelper : MonoBehaviour, IPointerUpHandler
{
 public void OnPointerUp(PointerEventData eventData)
 {
  DistrictSceneController.ForceBlockMap = false;
 }
}
