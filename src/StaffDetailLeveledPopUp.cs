/*
 * Result popup for a finished level-up: writes name, district, level before and after and safety
 * points into their fields, then opens the base popup with only a close callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaffDetailLeveledPopUp : PopupHandler
{
    [SerializeField]
    private Text _staffNameText;

    [SerializeField]
    private Text _districtName;

    [SerializeField]
    private Text _levelBeforeText;

    [SerializeField]
    private Text _levelAfterText;

    [SerializeField]
    private Text _safetyPointsText;

    public void Show(string staffName, string districtName, string levelBefore, string levelAfter, string safetyPoints, System.Action onClose)
    {
        _staffNameText.text = staffName;
        _districtName.text = districtName;
        _levelBeforeText.text = levelBefore;
        _levelAfterText.text = levelAfter;
        _safetyPointsText.text = safetyPoints;

        // Only onClose is passed on, and the message is empty because each value has its own
        // field.
        Show(string.Empty, onClose);
    }
}
