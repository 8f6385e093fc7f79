/*
 * Forwards a UI drop on this object to the OnDrop of the nearest parent FigurineSlotUIHelper,
 * through SendMessage.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using SectorProtectionSystem;

public class DropPropagator : MonoBehaviour, IDropHandler
{

    public void OnDrop(PointerEventData eventData)
    {
        FigurineSlotUIHelper parent = GetComponentInParent<FigurineSlotUIHelper>();
        parent.SendMessage("OnDrop", eventData);
    }

}
