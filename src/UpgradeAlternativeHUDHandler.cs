/*
 * Controls one selectable upgrade option card in the HUD, with a thumbnail, a cost with currency
 * icon, and a selection button driven by animator triggers. The full Init sets up a selectable
 * option and stores two callbacks that receive the option id. The one-argument Init turns the card
 * into a static preview with no animator, cost or selection button. The select, deselect and
 * confirm handlers swap the button's visibility and fire triggers, and the confirm callback runs
 * one second after confirming.
 */
using System;
using System.Collections;
using ApplangaSDK.Unity;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeAlternativeHUDHandler : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private Image _thumbnail;
    [SerializeField] private GameObject _costContainer;
    [SerializeField] private Text _costText;
    [SerializeField] private GameObject _costIconHardCurrency;
    [SerializeField] private GameObject _costIconSoftCurrency;
    [SerializeField] private GameObject _selectionButtonContainer;
    [SerializeField] private Button _selectionButton;

    private int _selectionOptionId;
    private Action<int> _onOptionSelectedAction;
    private Action<int> _onOptionSelectionConfirmedAction;

    private bool _isFirstInitialization = true;

    public void Init(
        int optionIdentifier, 
        int optionCost,
        ECurrencyTypes optionCostType,
        Sprite optionImg,
        Action<int> onOptionSelected,
        Action<int> onOptionSelectionConfirmed)
    {
        // Only a card initialised a second or later time gets the Reset trigger.
        if (_isFirstInitialization)
        {
            _isFirstInitialization = false;
        }
        else
        {
            _animator.SetTrigger("Reset");
        }

        _selectionOptionId = optionIdentifier;

        _thumbnail.sprite = optionImg;

        // A cost of zero or less shows the localised free text, with "Free" as its fallback.
        _costText.text = optionCost > 0 ? optionCost.ToString() : Applanga.GetString("Common.Free", "Free");
        _costIconHardCurrency.SetActive(optionCostType == ECurrencyTypes.eHardCurrency);
        _costIconSoftCurrency.SetActive(optionCostType == ECurrencyTypes.eSoftCurrency);

        _onOptionSelectedAction = onOptionSelected;
        _onOptionSelectionConfirmedAction = onOptionSelectionConfirmed;

        _selectionButton.gameObject.SetActive(true);
    }

    public void Init(
        Sprite optionImg)
    {
        _animator.enabled = false;
        _costContainer.SetActive(false);
        _selectionButtonContainer.gameObject.SetActive(false);
        _thumbnail.sprite = optionImg;
    }

    public void OnSelected()
    {
        _selectionButton.gameObject.SetActive(false);

        // Clearing a pending CancelSelection trigger stops an earlier deselect from firing after
        // Selected.
        _animator.ResetTrigger("CancelSelection");
        _animator.SetTrigger("Selected");

        if (_onOptionSelectedAction != null)
        {
            _onOptionSelectedAction(_selectionOptionId);
        }
    }

    public void OnConfirmSelection()
    {
        _selectionButton.gameObject.SetActive(false);
        _animator.SetTrigger("ConfirmSelection");

        StartCoroutine(WaitForSelectionConfirmation());
    }

    private IEnumerator WaitForSelectionConfirmation()
    {
        // The confirm callback runs one second after the ConfirmSelection trigger.
        yield return new WaitForSeconds(1);

        if (_onOptionSelectionConfirmedAction != null)
        {
            _onOptionSelectionConfirmedAction(_selectionOptionId);
        }
    }

    public void OnDeselected()
    {
        _selectionButton.gameObject.SetActive(true);
        _animator.SetTrigger("CancelSelection");
    }
}
