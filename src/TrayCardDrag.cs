/*
 * Handles touch input on a staff card in the tray. A mostly sideways drag lifts the card out of
 * the scroll view and moves it, while a mostly vertical drag is passed to the parent ScrollRect. A
 * short tap picks one action from the controller's state: a status popup, the detail view, an
 * energy refill prompt or staff selection. Pointer down sets DistrictSceneController.ForceBlockMap
 * and pointer up clears it, keeping map input blocked while the card is touched. Only one resting
 * card at a time holds the refill prompt; the shared slot for it is LastEnergyRefillStaffSelected
 * on StaffTrayWindowHandler.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine.UI;
using System;
using StaffSystem;

public class TrayCardDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
 #region Private
 private Vector2 offset = Vector2.zero;
 private Canvas _parentCanvas;
 private ScrollRect _parentScroll;
 private bool _validDrag;
 private bool _isDraging;
 private Transform _realParent;
 private TrayMinimalStaffController _controller;
 private DateTime _lastTimeClick;
 /// <summary>
 /// Longest press, in seconds, that still counts as a tap. A press released after 0.1 s is a tap,
 /// and one released after 0.2 s is not.
 /// </summary>
 private double _clickTime = 0.15f;
 private Image[] _interactableImages;
 private int lastIndex = -1;

 private GameObject placeholderPointer;
 #endregion

 #region MonoBehaviour
 private void Awake()
 {
  _parentScroll = GetComponentInParent<ScrollRect>();
  _parentCanvas = GetComponentInParent<Canvas>();
  // Only images that currently catch raycasts are kept, so the end of a drag turns raycasts back
  // on for just those images.
  _interactableImages = GetComponentsInChildren<Image>().Where(i => i.raycastTarget).ToArray();
  _controller = GetComponent<TrayMinimalStaffController>();

  _controller._energyRefillConfirmButton.onClick.AddListener(QuickRefillAction);
  _controller._energyCancelButton.onClick.AddListener(CancelQuickRefillAction);
  _controller._levelUpButton.onClick.AddListener(ShowStaffDetailAction);
 }

 #endregion

 #region IBeginDragHandler implementation
 public void OnBeginDrag(PointerEventData eventData)
 {
  _isDraging = true;
  // Drags whose normalized direction has |y| > 0.9 (near vertical) are passed to the scroll view,
  // as are all drags on blocked cards. Setting pointerDrag and pointerPress makes later drag
  // events go straight to the ScrollRect.
  if (Mathf.Abs(eventData.delta.normalized.y) > 0.9f || _controller.IsBlocked)
  {
   eventData.pointerDrag = _parentScroll.gameObject;
   eventData.pointerPress = _parentScroll.gameObject;
   _parentScroll.SendMessage("OnBeginDrag", eventData);
   _validDrag = false;
   _isDraging = false;


  }
  else
  {
   // The sibling index is saved so the card can return to the same slot when the drag ends.
   lastIndex = transform.GetSiblingIndex();
   _validDrag = true;
   Singleton<StaffTrayWindowHandler>.Instance.OverlaySetActive(false);
   _realParent = transform.parent;
   // Reparenting under the scroll view's parent lets the card move outside the scroll area while
   // it is dragged.
   transform.SetParent(_parentScroll.transform.parent);
   Vector2 localPoint;
   // Convert the position of mouse click vector to local anchored position of the parent transform
   RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentScroll.transform.parent as RectTransform, eventData.position, _parentCanvas.worldCamera, out localPoint);
   // Calculate the difference between the click position and the localPoint
   offset = (transform as RectTransform).anchoredPosition - localPoint;
   // Set the anchored position to the click position + offset
   (transform as RectTransform).anchoredPosition = localPoint + offset;

   // Turning off raycasts on the card lets pointer events reach whatever lies under it while it is
   // dragged.
   foreach (Image img in _interactableImages)
   {
    img.raycastTarget = false;
   }
   // An empty RectTransform of the card's size holds the card's slot in the layout while the card
   // is away.
   placeholderPointer = new GameObject("__placeholder__", new Type[] { typeof(RectTransform) });
   (placeholderPointer.transform as RectTransform).sizeDelta = (transform as RectTransform).sizeDelta;
   placeholderPointer.transform.SetParent(_realParent);
   placeholderPointer.transform.SetSiblingIndex(lastIndex);
  }
 }
 #endregion

 #region IDragHandler implementation
 public void OnDrag(PointerEventData eventData)
 {

  if (!_validDrag)
  {
   // Drags that were handed to the scroll view keep being forwarded here, because this card may
   // still receive the events.
   _parentScroll.SendMessage("OnDrag", eventData);
   return;
  }
  Vector2 localPoint;
  // Convert the position of mouse click vector to local anchored position of the parent transform
  RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentScroll.transform.parent as RectTransform, eventData.position, _parentCanvas.worldCamera, out localPoint);

  // Set the anchored position to the click position + offset
  (transform as RectTransform).anchoredPosition = localPoint + offset;
 }
 #endregion

 #region IEndDragHandler implementation
 public void OnEndDrag(PointerEventData eventData)
 {
  _isDraging = false;
  if (!_validDrag)
  {
   _parentScroll.SendMessage("OnEndDrag", eventData);

   return;
  }

  // Destroy is deferred to the end of the frame, so the placeholder still sits at lastIndex when
  // the card is put back there.
  Destroy(placeholderPointer);

  transform.SetParent(_realParent);
  transform.SetSiblingIndex(lastIndex);
  foreach (Image img in _interactableImages)
  {
   img.raycastTarget = true;
  }

  _validDrag = false;

  Singleton<StaffTrayWindowHandler>.Instance.OverlaySetActive(true);
 }

 /// <summary>
 /// A drag cut off by the app pausing is ended by hand, so the card does not stay detached from the
 /// tray.
 /// </summary>
 private void OnApplicationPause(bool pause)
 {
  if (pause && _isDraging)
  {
   OnEndDrag(new PointerEventData(EventSystem.current));
  }
 }
 #endregion

 #region IPointerUpHandler implementation
 public void OnPointerUp(PointerEventData eventData)
 {
  DateTime time = Singleton<TimeManagement.TimeManager>.Instance.GetCurrentTime();

  // && binds tighter than ||, so a forced click skips both the timing check and the dragging
  // check. Otherwise a press shorter than _clickTime with no drag counts as a tap.
  if ((time - _lastTimeClick).TotalSeconds < _clickTime && !_isDraging || FakeClickUtility.IsForcedClick)
  {
   // The order of the branches matters: busy or leveling cards open the status popup before any
   // later state is checked.
   if (_controller.Busy || _controller.Level)
   {
    Singleton<StaffTrayWindowHandler>.Instance.OpenStatusPopUp(_controller);
   }
   else if (_controller.Invalid)
   {
    Singleton<StaffTrayWindowHandler>.Instance.OpenDetail(_controller);
   }
   else if (_controller.Resting)
   {
    TrayMinimalStaffController previousController = Singleton<StaffTrayWindowHandler>.Instance.LastEnergyRefillStaffSelected;

    // The prompt on the card that was selected before is cancelled and that card goes back to its
    // resting feedback, so only one card shows the prompt.
    if (previousController != null)
    {
     previousController.TriggerEnergyAnimation("Cancel");
     previousController.ShowFeedback(StaffFeedbackState.Resting);
    }

    Singleton<StaffTrayWindowHandler>.Instance.LastEnergyRefillStaffSelected = _controller;

    _controller.ShowFeedback(StaffFeedbackState.EnergyConfirm);
    _controller.TriggerEnergyAnimation("EnergyConfirm");
   }
   else if (!_controller.IsBlocked || _controller.Selected)
   {
    Singleton<StaffTrayWindowHandler>.Instance.SelectStaff(_controller);
   }
  }
  // Runs on every pointer up, tap or not, so the map block set in OnPointerDown is always
  // released.
  _isDraging = false;
  DistrictSceneController.ForceBlockMap = false;
 }
 #endregion

 #region IPointerDownHandler implementation
 public void OnPointerDown(PointerEventData eventData)
 {
  _lastTimeClick = Singleton<TimeManagement.TimeManager>.Instance.GetCurrentTime();
  DistrictSceneController.ForceBlockMap = true;
 }
 #endregion

 #region Quick Refill

 public void QuickRefillAction()
 {
  int refillCost = _controller.Staff.GoldToRecoverFatigue;

  // The refill goes ahead when the cost equals the balance; with a cost of 10 and 10 hard currency
  // it proceeds.
  if (refillCost <= Singleton<PlayerProfile>.Instance.HardC)
  {
   Singleton<PlayerProfile>.Instance.RemoveStaffFatigue(_controller.Staff.UID, refillCost);

   StartCoroutine(WaitForAnimationToRefresh());
  }
  else
  {
   StoreSceneController.DisplayNotEnoughHCPopUp();
  }
 }

 /// <summary>
 /// Clears the shared refill selection, then waits for the animator to enter the "EnergyOutro"
 /// state on layer 0. It then waits that state's length before clearing the feedback and calling
 /// the callback.
 /// </summary>
 IEnumerator WaitForAnimationToRefresh(Action onRefillComplete = null)
 {
  Singleton<StaffTrayWindowHandler>.Instance.LastEnergyRefillStaffSelected = null;

  _controller.TriggerEnergyAnimation("RefillOutro");

  while (!_controller.EnergyStateAnimator.GetCurrentAnimatorStateInfo(0).IsName("EnergyOutro"))
  {
   yield return null;
  }

  yield return new WaitForSeconds(_controller.EnergyStateAnimator.GetCurrentAnimatorStateInfo(0).length);

  _controller.ShowFeedback(StaffFeedbackState.None);

  if (onRefillComplete != null)
   onRefillComplete();
 }

 public void CancelQuickRefillAction()
 {
  // Only a card that is showing the refill prompt reacts. The shared selection is cleared only if
  // it points at this card.
  if (_controller.EnergyConfirmation)
  {
   if (Singleton<StaffTrayWindowHandler>.Instance.LastEnergyRefillStaffSelected == _controller)
   {
    Singleton<StaffTrayWindowHandler>.Instance.LastEnergyRefillStaffSelected = null;
   }

   _controller.ShowFeedback(StaffFeedbackState.Resting);
   _controller.TriggerEnergyAnimation("Cancel");
  }
 }

 #endregion

 public void ShowStaffDetailAction()
 {
  Singleton<StaffTrayWindowHandler>.Instance.OpenDetail(_controller);
 }

 /// <summary>
 /// Runs the refill as two scripted taps. The first shows the prompt with both buttons hidden, so
 /// the player cannot confirm or cancel it. The second refills at a cost of 0, plays the outro and
 /// shows the buttons again.
 /// </summary>
 public void ForceClick(bool firstTap = true, Action onRefillComplete = null)
 {
  // show confirm
  if(firstTap)
  {
   _controller.ShowFeedback(StaffFeedbackState.EnergyConfirm);
   _controller._energyCancelButton.gameObject.SetActive(false);
   _controller._energyRefillConfirmButton.gameObject.SetActive(false);
   _controller.TriggerEnergyAnimation("EnergyConfirm");
  }
  else
  {
   // finish it
   Singleton<PlayerProfile>.Instance.RemoveStaffFatigue(_controller.Staff.UID, 0);

   StartCoroutine(WaitForAnimationToRefresh(onRefillComplete));
   _controller._energyCancelButton.gameObject.SetActive(true);
   _controller._energyRefillConfirmButton.gameObject.SetActive(true);
  }
 }
}
