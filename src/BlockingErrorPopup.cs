using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An error popup that stays up when its button is pressed: the button runs onClose (which
/// starts a retry) and the owner closes the window once the retry succeeds. ActiveWait shows a
/// waiting indicator and blocks the button while the retry runs. The text, button and indicator
/// fields are optional.
/// </summary>
public class BlockingErrorPopup : MonoBehaviour
{
    [SerializeField]
    private Text _messageText;
    [SerializeField]
    private Button _closeButton;
    [SerializeField]
    private Text _closeButtonText;
    [SerializeField]
    private GameObject _waitIndicator;

    private Action _onClose;
    private bool _isWaiting;
    private bool _buttonHooked;

    public void Show(string msg, Action onClose)
    {
        _onClose = onClose;
        Debug.Log("[Popup] " + msg);

        if (_messageText != null)
        {
            _messageText.text = msg;
        }

        if (!_buttonHooked && _closeButton != null)
        {
            _buttonHooked = true;
            _closeButton.onClick.AddListener(Close);
        }

        ActiveWait(false);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The popup has only its close button, so confirmText is not shown. A null closeText leaves
    /// the label as it is.
    /// </summary>
    public void SetButtonText(string confirmText, string closeText = null)
    {
        if (closeText != null && _closeButtonText != null)
        {
            _closeButtonText.text = closeText;
        }
    }

    /// <summary>
    /// Runs onClose, unless a retry is still waiting; the popup itself stays.
    /// </summary>
    public void Close()
    {
        if (_isWaiting)
        {
            return;
        }

        if (_onClose != null)
        {
            _onClose();
        }
    }

    public void ActiveWait(bool active)
    {
        _isWaiting = active;

        if (_waitIndicator != null)
        {
            _waitIndicator.SetActive(active);
        }

        if (_closeButton != null)
        {
            _closeButton.interactable = !active;
        }
    }
}
