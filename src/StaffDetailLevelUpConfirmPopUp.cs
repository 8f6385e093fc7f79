/*
 * Level-up confirmation popup that hides both energy rows, fills the current and next soft values,
 * the cost and the time to level, then opens the base popup with an empty message.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaffDetailLevelUpConfirmPopUp : PopupHandler
{
    [Header("Lvl Up Variables")]
    [SerializeField]
    private Text _currentEnergy;

    [SerializeField]
    private Text _currentSoft;

    [SerializeField]
    private Text _currentMaxSoft;

    [SerializeField]
    private Text _newEnergy;

    [SerializeField]
    private Text _newSoft;

    [SerializeField]
    private Text _newMaxSoft;

    [SerializeField]
    private Text _lvlUpCostText;

    [SerializeField]
    private Text _timerText;

    public void Show(string currentSoft, string currentMaxSoft, string newSoft, string newMaxSoft, string timeToLevelUp, string lvlUpCost, System.Action onConfirm, System.Action onClose)
    {
        // Each energy row is hidden by switching off the text's parent object, so the whole row
        // disappears and not just the label.
        _currentEnergy.transform.parent.gameObject.SetActive(false);
        _newEnergy.transform.parent.gameObject.SetActive(false);

        _currentSoft.text = currentSoft;
        _newSoft.text = newSoft;
        _currentMaxSoft.text = currentMaxSoft;
        _newMaxSoft.text = newMaxSoft;
        _lvlUpCostText.text = lvlUpCost;
        _timerText.text = timeToLevelUp;

        // The message is empty because every value already sits in its own field; the confirm and
        // close callbacks go straight to the base Show.
        Show(string.Empty, onConfirm, onClose);
    }
}
