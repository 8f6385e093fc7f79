/*
 * Confirmation popup data: message key, confirm and close callbacks, and optional button label
 * keys; several popup models extend it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SceneManagement;

public class GenericConfirmationPopupModel : BaseWindowSceneModel
{
    public string msgKey;
    public Action onClose;
    public Action onConfirm;

    // Optional.
    public string closeButtonKey;
    public string confirmButtonKey;
}
