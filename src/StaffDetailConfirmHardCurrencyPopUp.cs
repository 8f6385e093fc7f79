/*
 * Confirmation popup that writes a hard-currency amount into its own text field, then passes the
 * message and both callbacks to the base popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaffDetailConfirmHardCurrencyPopUp : PopupHandler
{
    [SerializeField]
    private Text _hardCurrency;

    public void Show(string msg, string currencyAmount, System.Action onConfirm, System.Action onClose)
    {
        _hardCurrency.text = currencyAmount;
        base.Show(msg, onConfirm, onClose);
    }
}
