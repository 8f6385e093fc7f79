/*
 * Controls one staff-type tab in the tray. It plays the "High" or "Low" animator trigger and tells
 * the tray controller when the tab becomes the selected one. Clicking an active tab does nothing,
 * so repeated clicks do not notify the tray controller again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using StaffSystem;
using UnityEngine.UI;
using System;

public class TrayTabController : MonoBehaviour, IPointerClickHandler
{
 [SerializeField]
 private StaffTrayWindowHandler _trayController;

 private Animator _tabAnimator;
 private bool _isActive;

 [NonSerialized]
 public Sprite StaffSprite;

 public EStaffType StaffType;

 private void Awake()
 {
  _tabAnimator = GetComponent<Animator>();
  // The icon sprite is read from a child named "StaffTypeIcon" and exposed to other code; it is
  // never serialized.
  StaffSprite = transform.Find("StaffTypeIcon").GetComponent<Image>().sprite;

  _isActive = false;
 }

 private void Start()
 {
  _tabAnimator.SetTrigger("Low");
 }

 public void Disable()
 {
  _isActive = false;
  gameObject.SetActive(false);
 }

 /// <summary>
 /// Showing the tab again also resets it to inactive, so the next click activates it.
 /// </summary>
 public void Enable()
 {
  _isActive = false;
  gameObject.SetActive(true);
 }

 public void Activate()
 {
  _isActive = true;
  _tabAnimator.SetTrigger("High");
  _trayController.TabSelected(this);
 }

 public void Deactivate()
 {
  _isActive = false;
  _tabAnimator.SetTrigger("Low");
 }

 public void OnPointerClick(PointerEventData eventData)
 {
  if (!_isActive)
  {
   Activate();
  }
 }
}
