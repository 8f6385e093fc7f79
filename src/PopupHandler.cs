using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message popup with a close button and, when a confirm action is given, a confirm button.
/// Show keeps the callbacks and shows the popup; Confirm and Close hide it and then run the
/// matching callback once. The text and button fields are optional.
/// </summary>
public class PopupHandler : MonoBehaviour
{
    [SerializeField]
    protected Text _messageText;
    [SerializeField]
    protected Button _confirmButton;
    [SerializeField]
    protected Text _confirmButtonText;
    [SerializeField]
    protected Button _closeButton;
    [SerializeField]
    protected Text _closeButtonText;

    private Action _onConfirm;
    private Action _onClose;
    private bool _buttonsHooked;

    public void Show(string msg, Action onClose)
    {
        Show(msg, null, onClose);
    }

    /// <summary>
    /// An empty msg keeps the message text, for popups that fill their own fields first.
    /// </summary>
    public void Show(string msg, Action onConfirm, Action onClose)
    {
        _onConfirm = onConfirm;
        _onClose = onClose;

        if (!string.IsNullOrEmpty(msg))
        {
            Debug.Log("[Popup] " + msg);
            if (_messageText != null)
            {
                _messageText.text = msg;
            }
        }

        HookButtons();
        if (_confirmButton != null)
        {
            _confirmButton.gameObject.SetActive(onConfirm != null);
        }

        gameObject.SetActive(true);
    }

    /// <summary>
    /// A null text leaves that button's label as it is.
    /// </summary>
    public void SetButtonText(string confirmText, string closeText = null)
    {
        if (confirmText != null && _confirmButtonText != null)
        {
            _confirmButtonText.text = confirmText;
        }

        if (closeText != null && _closeButtonText != null)
        {
            _closeButtonText.text = closeText;
        }
    }

    public void Confirm()
    {
        Action onConfirm = _onConfirm;
        Hide();

        if (onConfirm != null)
        {
            onConfirm();
        }
    }

    public void Close()
    {
        Action onClose = _onClose;
        Hide();

        if (onClose != null)
        {
            onClose();
        }
    }

    /// <summary>
    /// The callbacks are cleared before they run, so each runs once even if it shows the popup
    /// again.
    /// </summary>
    private void Hide()
    {
        _onConfirm = null;
        _onClose = null;
        gameObject.SetActive(false);
    }

    private void HookButtons()
    {
        if (_buttonsHooked)
        {
            return;
        }

        _buttonsHooked = true;
        if (_confirmButton != null)
        {
            _confirmButton.onClick.AddListener(Confirm);
        }

        if (_closeButton != null)
        {
            _closeButton.onClick.AddListener(Close);
        }
    }
}
