/*
 * Shows a duplicate-count badge and an optional uniqueness marker on a reward visual.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplierUIPresenter : MonoBehaviour
{
    [SerializeField] private GameObject _multiplierAmountParent;
    [SerializeField] private Text _multiplierAmountText;
    [SerializeField] private GameObject _uniquenessParent;

    public void SetDuplicates(int amount, string symbol = "")
    {
        _multiplierAmountParent.SetActive(amount > 1);
        // The symbol comes before the number, so amount 3 with "x" reads "x3".
        _multiplierAmountText.text = string.Format("{1}{0}", amount, symbol);
    }

    public void ShowUniqueness()
    {
        if (_uniquenessParent != null)
            _uniquenessParent.SetActive(true);
    }
}
