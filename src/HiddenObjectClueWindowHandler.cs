/*
 * Shows a clue image for a found hidden object in a canvas that is hidden at start. On dismissal
 * it resumes the minigame, runs the stored completion callback and raises an FTUE event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HiddenObjectClueWindowHandler : Singleton<HiddenObjectClueWindowHandler>
{
    private Canvas _coreCanvas;

    [SerializeField]
    private Image _clueImage;

    private Action _onCompleteAction;

    protected void Start()
    {
        _coreCanvas = GetComponentInChildren<Canvas>(true);

        _coreCanvas.gameObject.SetActive(false);
    }
    
    public void ShowClue(HOClickableSprite relevantClue, Action onComplete = null)
    {
        _onCompleteAction = onComplete;

        _coreCanvas.gameObject.SetActive(true);

        // A custom silhouette sprite takes priority over the object's thumbnail.
        if (relevantClue.CustomSpriteSilhouette != null)
        {
            _clueImage.sprite = relevantClue.CustomSpriteSilhouette;
        }
        else
        {
            _clueImage.sprite = relevantClue.ThumbnailSprite;
        }

    }

    public void HideClueDisplay()
    {
        MGController.Instance.RequestResumeGame();
        _coreCanvas.gameObject.SetActive(false);

        // Only the callback from the latest ShowClue is stored. A null callback is skipped.
        _onCompleteAction?.Invoke();

        FTUEManager.Instance.ExtraEnableEvent();
    }
}
