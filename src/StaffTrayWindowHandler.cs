using System;
using System.Collections.Generic;
using SceneManagement;
using StaffSystem;
using UnityEngine;

/// <summary>
/// Tray of the player's staff cards that briefing, timed-process and sector-protection windows open
/// to pick staff. A picked card is handed to the window that opened the tray, its triggering
/// context, which decides which slot takes it.
/// </summary>
public class StaffTrayWindowHandler : Singleton<StaffTrayWindowHandler>
{
    [SerializeField]
    private Transform _cardsContainer;
    [SerializeField]
    private TrayTabController[] _tabs;
    [SerializeField]
    private StaffStatusPopUpController _statusPopUp;
    [SerializeField]
    private GameObject _overlay;

    private GameObject _root;
    private IBriefingWindowHandler _triggeringContext;
    private TaskRequirement _requirements;
    private TrayTabController _currentTab;
    /// <summary>
    /// Cards live as long as their staff is in the collection, because slots keep the card that was
    /// picked.
    /// </summary>
    private List<TrayMinimalStaffController> _cards = new List<TrayMinimalStaffController>();
    /// <summary>
    /// UIDs that the triggering context has marked as picked.
    /// </summary>
    private HashSet<string> _selectedStaff = new HashSet<string>();

    /// <summary>
    /// Slot the next pick goes to; null lets the triggering context choose one.
    /// </summary>
    public StaffSlotHandler SelectedSlot { get; set; }

    /// <summary>
    /// The one card showing the quick energy refill confirm, if any.
    /// </summary>
    public TrayMinimalStaffController LastEnergyRefillStaffSelected { get; set; }

    public bool IsOpen { get; private set; }

    protected override void onAwake()
    {
        // The first child holds the visible tray, so the singleton can stay in the scene hidden. A
        // tray without a child only keeps the state.
        if (transform.childCount > 0)
        {
            _root = transform.GetChild(0).gameObject;
        }
        SetRootActive(false);

        if (_statusPopUp != null)
        {
            _statusPopUp.Init();
            _statusPopUp.Hide();
        }
    }

    /// <summary>
    /// Opens the tray for a window. Picks made before are forgotten; the window marks its filled
    /// slots again after this call.
    /// </summary>
    public void ShowWindow(IBriefingWindowHandler triggeringContext, TaskRequirement requirements)
    {
        _triggeringContext = triggeringContext;
        _requirements = requirements;
        _selectedStaff.Clear();
        SelectedSlot = null;
        LastEnergyRefillStaffSelected = null;

        SetRootActive(true);
        IsOpen = true;

        Refresh();
        OpenDefaultTab();
    }

    public void HideWindow()
    {
        CloseStaffPopUp();
        SelectedSlot = null;
        LastEnergyRefillStaffSelected = null;
        IsOpen = false;
        SetRootActive(false);
    }

    /// <summary>
    /// Brings the cards in line with the staff collection and redraws every card's state.
    /// </summary>
    public void Refresh()
    {
        List<StaffMemberDatabase.StaffCard> collection = Singleton<PlayerProfile>.Instance.StaffCollection;

        for (int i = _cards.Count - 1; i >= 0; i--)
        {
            string uid = _cards[i].Staff.UID;
            if (!collection.Exists(s => s.UID == uid))
            {
                Destroy(_cards[i].gameObject);
                _cards.RemoveAt(i);
            }
        }

        foreach (StaffMemberDatabase.StaffCard staff in collection)
        {
            TrayMinimalStaffController card = _cards.Find(c => c.Staff.UID == staff.UID);
            if (card == null)
            {
                GameObject cardObj = Singleton<StaffCardBuilder>.Instance.BuildMinimalTrayCard(staff, _cardsContainer);
                _cards.Add(cardObj.GetComponent<TrayMinimalStaffController>());
            }
            else if (card.Staff != staff)
            {
                // The profile rebuilt its collection; the card follows the new copy.
                card.Init(staff);
            }
        }

        foreach (TrayMinimalStaffController card in _cards)
        {
            card.ShowFeedback(GetFeedbackState(card));
        }

        ApplyTab();
    }

    /// <summary>
    /// Hands the card to the window that opened the tray; picking a card already placed removes it
    /// there.
    /// </summary>
    public void SelectStaff(StaffCardController card)
    {
        CloseStaffPopUp();

        if (_triggeringContext != null)
        {
            _triggeringContext.SelectStaffMember(card);
        }
    }

    public void SetStaffAsSelected(StaffCardController card, bool selected)
    {
        if (card != null)
        {
            SetStaffAsSelected(card.Staff, selected);
        }
    }

    public void SetStaffAsSelected(StaffMemberDatabase.StaffCard staff, bool selected)
    {
        if (staff == null)
        {
            return;
        }

        if (selected)
        {
            _selectedStaff.Add(staff.UID);
        }
        else
        {
            _selectedStaff.Remove(staff.UID);
        }

        TrayMinimalStaffController card = _cards.Find(c => c.Staff.UID == staff.UID);
        if (card != null)
        {
            card.ShowFeedback(GetFeedbackState(card));
        }
    }

    /// <summary>
    /// Another window takes over the open tray; the previous window's picks are no longer marked.
    /// </summary>
    public void ChangeTriggeringContext(IBriefingWindowHandler triggeringContext)
    {
        if (_triggeringContext == triggeringContext)
        {
            return;
        }

        _triggeringContext = triggeringContext;
        _selectedStaff.Clear();
        SelectedSlot = null;
    }

    public void OpenDetail(StaffCardController card)
    {
        CloseStaffPopUp();

        StaffDetailWindowSceneModel model = new StaffDetailWindowSceneModel
        {
            staffCard = card.Staff,
            sceneIndex = SceneIndexEnum.StaffDetailScreen
        };
        Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.StaffDetailScreen, model);
    }

    public void OpenStatusPopUp(StaffCardController card)
    {
        if (_statusPopUp != null)
        {
            _statusPopUp.Show(card);
        }
    }

    public void CloseStaffPopUp()
    {
        if (_statusPopUp != null)
        {
            _statusPopUp.Hide();
        }
    }

    /// <summary>
    /// The overlay closes the tray on a tap outside the cards; it is turned off while a card is
    /// dragged so the drop reaches the slots.
    /// </summary>
    public void OverlaySetActive(bool active)
    {
        if (_overlay != null)
        {
            _overlay.SetActive(active);
        }
    }

    public void TabSelected(TrayTabController tab)
    {
        foreach (TrayTabController other in _tabs)
        {
            if (other != tab)
            {
                other.Deactivate();
            }
        }

        _currentTab = tab;
        ApplyTab();
    }

    /// <summary>
    /// The first card shown in the tray, or null when none is shown.
    /// </summary>
    public GameObject GetFirstCard()
    {
        TrayMinimalStaffController first = _cards.Find(c => c.gameObject.activeSelf);
        return first != null ? first.gameObject : null;
    }

    /// <summary>
    /// Picked cards show as selected whatever their state; otherwise busy, training and resting come
    /// before the requirement check.
    /// </summary>
    private StaffFeedbackState GetFeedbackState(TrayMinimalStaffController card)
    {
        if (_selectedStaff.Contains(card.Staff.UID))
        {
            return StaffFeedbackState.Selected;
        }

        switch (card.Staff.RosterPointer.State)
        {
            case EStaffStatus.Busy:
                return StaffFeedbackState.Busy;
            case EStaffStatus.Leveling:
                return StaffFeedbackState.Level;
            case EStaffStatus.Resting:
                return card == LastEnergyRefillStaffSelected ? StaffFeedbackState.EnergyConfirm : StaffFeedbackState.Resting;
        }

        return MeetsRequirements(card.Staff) ? StaffFeedbackState.None : StaffFeedbackState.Invalid;
    }

    /// <summary>
    /// True when some slot takes the staff's type (None takes any) at the staff's level, or when
    /// there are no slot requirements.
    /// </summary>
    private bool MeetsRequirements(StaffMemberDatabase.StaffCard staff)
    {
        if (_requirements == null || _requirements.SlotsRequirements == null || _requirements.SlotsRequirements.Count == 0)
        {
            return true;
        }

        foreach (StaffRequirement slot in _requirements.SlotsRequirements)
        {
            bool typeFits = slot.TypeRequirement == EStaffType.None || slot.TypeRequirement == staff.Type;
            if (typeFits && staff.RosterPointer.Level >= slot.LevelRequirement)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Opens the tab of the first typed slot requirement, else the tab for every type, else the first
    /// tab.
    /// </summary>
    private void OpenDefaultTab()
    {
        _currentTab = null;

        if (_tabs == null || _tabs.Length == 0)
        {
            ApplyTab();
            return;
        }

        EStaffType wanted = EStaffType.None;
        if (_requirements != null && _requirements.SlotsRequirements != null)
        {
            StaffRequirement typed = _requirements.SlotsRequirements.Find(r => r != null && r.TypeRequirement != EStaffType.None);
            if (typed != null)
            {
                wanted = typed.TypeRequirement;
            }
        }

        TrayTabController toOpen = Array.Find(_tabs, t => t.StaffType == wanted)
            ?? Array.Find(_tabs, t => t.StaffType == EStaffType.None)
            ?? _tabs[0];

        foreach (TrayTabController tab in _tabs)
        {
            tab.Enable();
        }

        toOpen.Activate();
    }

    private void SetRootActive(bool active)
    {
        if (_root != null)
        {
            _root.SetActive(active);
        }
    }

    private void ApplyTab()
    {
        foreach (TrayMinimalStaffController card in _cards)
        {
            bool shown = _currentTab == null || _currentTab.StaffType == EStaffType.None || card.Staff.Type == _currentTab.StaffType;
            card.gameObject.SetActive(shown);
        }
    }
}
