/*
 * Confirmation model plus a hard-currency amount, which the police station rush sets to its cost.
 */
using UnityEngine;

public class HardCurrencyConfirmationPopupModel : GenericConfirmationPopupModel
{
    public int HardCurrencyAmount;
}
