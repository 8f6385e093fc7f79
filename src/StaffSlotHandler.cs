/*
 * A briefing slot that holds one staff card. Dropping a card that meets the slot's type
 * requirement registers the slot on the staff tray singleton and asks the tray to select that
 * staff; StaffSelected then builds a medium card clone over the slot image. The remove button
 * hands the current card back to the parent briefing handler, and ClearStaff destroys the clone,
 * marks the card unselected in the tray and may reopen the tray. Awake must run first, since it
 * caches the parent handler, the remove button and the default sprite.
 */
using StaffSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StaffSlotHandler : MonoBehaviour, IDropHandler, IPointerClickHandler
{
    public int SlotIndex;
    public StaffRequirement SlotRequirement;

    [SerializeField]
    private Text ChooseButtonText;
    [SerializeField]
    private Image SlotImage;

    private IBriefingWindowHandler _triggeringContext;
    private Sprite _defaultSprite;
    private GameObject _staffSelectedClone;
    private Button _button;

    [HideInInspector]
    public StaffCardController CurrentCard;

    private FTUETrigger _ftueTrigger;

    /// <summary>
    /// A slot counts as empty when no card is assigned; the clone object is not checked.
    /// </summary>
    public bool IsEmpty => CurrentCard == null;

    private void Awake()
    {
        // The sprite set in the scene is kept so ClearStaff can restore it.
        _defaultSprite = SlotImage.sprite;
        _triggeringContext = GetComponentInParent<IBriefingWindowHandler>();

        // Inactive children are searched too, because the remove button starts hidden; it is shown
        // only once a staff member is placed.
        _button = GetComponentInChildren<Button>(true);
        _button.onClick.AddListener(RemoveStaff);
        _button.gameObject.SetActive(false);

        // The tutorial trigger is optional, and StaffSelected finishes it only when one was found.
        _ftueTrigger = GetComponentInChildren<FTUETrigger>(true);        
    }

    public void StaffSelected(StaffCardController member, string newText)
    {
        if (_ftueTrigger != null)
        {
            _ftueTrigger.OnTriggerFinish();
        }

        CurrentCard = member;        

        _button.gameObject.SetActive(true);        

        // Any earlier clone is destroyed before a new one is built, so the slot shows one card at
        // a time.
        if (_staffSelectedClone != null)
            Destroy(_staffSelectedClone);

        _staffSelectedClone = Singleton<StaffCardBuilder>.Instance.BuildMediumCard(member.Staff, transform);
        (_staffSelectedClone.transform as RectTransform).anchoredPosition3D = (SlotImage.transform as RectTransform).anchoredPosition3D + new Vector3(0f, 15f, 0f);
        _staffSelectedClone.transform.SetAsFirstSibling();
        SlotImage.color = new Color(1f, 1f, 1f, 0f);
    }

    public void ClearStaff(bool openStaffTray = true)
    {
        // All clearing work depends on the clone, so calling ClearStaff on an empty slot only
        // hides the remove button.
        if(_staffSelectedClone != null)
        {
            Destroy(_staffSelectedClone);

            Singleton<StaffTrayWindowHandler>.Instance.SetStaffAsSelected(CurrentCard, false);
            CurrentCard = null;
            SlotImage.sprite = _defaultSprite;
            SlotImage.color = Color.white;
            // Passing openStaffTray as false lets a caller clear the slot without reopening the
            // tray.
            if (!Singleton<StaffTrayWindowHandler>.Instance.IsOpen && openStaffTray)
               _triggeringContext.ShowTray();
        }

        if (_button != null)
            _button.gameObject.SetActive(false);
    }

    public void RemoveStaff()
    {
        if (_staffSelectedClone != null)
        {
            // Removal goes through the briefing handler's SelectStaffMember with the current card
            // rather than calling ClearStaff directly.
            _triggeringContext.SelectStaffMember(CurrentCard);
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        GameObject dropped = eventData.pointerDrag;
        StaffCardController changedCard = dropped.GetComponent<StaffCardController>();

        if (changedCard == null)
            return;

        // A requirement of None accepts any staff type; any other requirement needs an exact type
        // match.
        if (changedCard.Staff.Type != SlotRequirement.TypeRequirement && SlotRequirement.TypeRequirement != EStaffType.None)
        {
            return;
        }

        // The current clone is destroyed after the type check, so a rejected drop keeps the shown
        // card.
        if (_staffSelectedClone != null)
            Destroy(_staffSelectedClone);

        // The slot is registered on the tray before SelectStaff, so the tray knows which slot
        // receives the card.
        Singleton<StaffTrayWindowHandler>.Instance.SelectedSlot = this;
        Singleton<StaffTrayWindowHandler>.Instance.SelectStaff(changedCard);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!Singleton<StaffTrayWindowHandler>.Instance.IsOpen)
        {
            _triggeringContext.ShowTray();
        }
    }
}
