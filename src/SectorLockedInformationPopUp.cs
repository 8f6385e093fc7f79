/*
 * PopupHandler that sets a description and optional background and character sprites, then calls
 * the base Show with an empty first argument and the given callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SectorLockedInformationPopUp : PopupHandler
{
    [SerializeField]
    private Text _descriptionText;
    [SerializeField]
    private Image _backgroundImage;
    [SerializeField]
    private Image _characterImage;

    public void Show(string descriptionText, Sprite background, Sprite character,
        Action onConfirm, Action onClose)
    {
        _descriptionText.text = descriptionText;

        // A null sprite leaves the image's existing sprite unchanged.
        if(background != null)
        {
            _backgroundImage.sprite = background;
        }

        if(character != null)
        {
            _characterImage.sprite = character;
        }

        Show(string.Empty, onConfirm, onClose);
    }
}
