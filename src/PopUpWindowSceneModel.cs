/*
 * Popup data: description text plus the actions run on completion or on cancel.
 */
using System;
using SceneManagement;
using UnityEngine;

public class PopUpWindowSceneModel : SceneModel
{
    public string Description;
    public Action OnComplete;
    public Action OnCancel;
}
