/*
 * Shows a pop-up with a localized title and a staff member's name and status log, taken from the
 * card given to Show. Init must run first, because it caches the first child as the root that Show
 * and Hide toggle.
 */
using UnityEngine;
using ApplangaSDK.Unity;
using UnityEngine.UI;
using TimeManagement;
using StaffSystem;

public class StaffStatusPopUpController : MonoBehaviour
{
    StaffCardController Card;
    [SerializeField]
    Text _mainText;
    [SerializeField]
    Text _titleText;
    [SerializeField]
    string _statusTextKey = "Staff_Status";
    GameObject _root;

    public void Init()
    {
        _root = transform.GetChild(0).gameObject;
        _root.transform.localScale = Vector3.one;
    }

    public void Show(StaffCardController card)
    {
        Card = card;
        UpdateUI();
        _root.SetActive(true);
    }

    public void Hide()
    {
        _root.SetActive(false);
    }

    void UpdateUI()
    {
        // Card stays null until Show is called, so nothing is written before then.
        if (Card == null) return;

        _titleText.text = $"{ Applanga.GetString(_statusTextKey, _statusTextKey) }";
        _mainText.text = $"{Card.Staff.Name}: \n{Card.Staff.RosterPointer.GetStatusLog()}";
    }

    public void Close()
    {
        StaffTrayWindowHandler.Instance.CloseStaffPopUp();
    }
}
