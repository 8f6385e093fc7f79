/*
 * Treats a short tap on the tray overlay as a request to close the tray, unless an FTUE blocker on
 * this object refuses the click.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;

public class TrayOverlayHelper : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private DateTime lastTimeClicked;
    private double clickTime = 0.1f;

    public void OnPointerDown(PointerEventData eventData)
    {
        lastTimeClicked = Singleton<TimeManagement.TimeManager>.Instance.GetCurrentTime();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        FTUEBlocker blocker = GetComponent<FTUEBlocker>();
        // A blocked click shows the FTUE narrative and stops, so the tray stays open.
        if (blocker != null && !blocker.CanClick())
        {
            Singleton<FTUEManager>.Instance.ShowBlockNarrative();
            return;
        }

        // The limit here is inclusive and shorter than the card's 0.15 s, so a press of exactly
        // 0.1 s still closes the tray.
        if ((Singleton<TimeManagement.TimeManager>.Instance.GetCurrentTime() - lastTimeClicked).TotalSeconds <= clickTime)
        {
            Singleton<SectorProtectionSystem.SectorProtectionManager>.Instance.ForceBlur();
            Singleton<StaffTrayWindowHandler>.Instance.HideWindow();
        }
    }
}
