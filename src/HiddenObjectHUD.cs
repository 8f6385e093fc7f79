/*
 * Maps the currently sought hidden objects onto a fixed set of HiddenObjectPresenter slots in the
 * HUD. A slot is free when its Data is null. UpdateHiddenObjectPresentation fills free slots with
 * objects not yet shown, and RemoveHiddenObject frees the slot holding a found object. Initialize
 * also prepares the hint presenter that GetHintPresenter returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HiddenObjectHUD : MonoBehaviour
{
    public List<HiddenObjectPresenter> HiddenObjectsViews = new List<HiddenObjectPresenter>();

    private HintPresenter _hintPresenter;

    public HintPresenter GetHintPresenter
    {
        get
        {
            return _hintPresenter;
        }
    }
    
    public void Initialize(MinigameSceneController sceneController, MGHiddenObject hiddenObjectController)
    {
        foreach (var hiddenObjectView in HiddenObjectsViews)
        {
            hiddenObjectView.Initialize();
        }

        _hintPresenter = GetComponentInChildren<HintPresenter>(true);
        _hintPresenter.Initialize(hiddenObjectController);
    }

    public void UpdateHiddenObjectPresentation(List<HOClickableSprite> currentHiddenObjects)
    {
        // If more objects are sought than there are slots, the call changes nothing at all.
        if (currentHiddenObjects.Count > HiddenObjectsViews.Count)
        {
            return;
        }
        
        foreach (var hiddenObjectToDisplay in currentHiddenObjects)
        {
            // Objects already in a slot keep it, so repeated calls only add the new ones.
            if (HiddenObjectsViews.Any(x => x.Data == hiddenObjectToDisplay))
            {
                continue;
            }
            
            // This guard ensures the FindIndex below finds a free slot rather than -1.
            if (GetHiddenObjectsBeingDisplayed() >= HiddenObjectsViews.Count)
            {
                return;
            }
            
            // The first free slot in list order receives the object.
            var viewIndex = HiddenObjectsViews.FindIndex(x => x.Data == null);
            
            HiddenObjectsViews[viewIndex].SetHiddenObjectUI(hiddenObjectToDisplay);
        }

    }

    public void RemoveHiddenObject(HOClickableSprite hiddenObject)
    {
        // Objects not shown in any slot are ignored, so removing the same object twice is
        // harmless.
        if (HiddenObjectsViews.All(x => x.Data != hiddenObject))
        {
            return;
        }

        HiddenObjectsViews.Find(x => x.Data == hiddenObject).SetHiddenObjectUI(null);
    }

    public void DisplayRelevantClue(HOClickableSprite relevantClue, Action onComplete = null)
    {
        HiddenObjectClueWindowHandler.Instance.ShowClue(relevantClue, onComplete);
    }

    public void DisplayContainer()
    {
        foreach (HiddenObjectPresenter hiddenObjectView in HiddenObjectsViews)
        {
            hiddenObjectView.DisplayContainer();
        }
    }

    public void HideContainer()
    {
        foreach (var hiddenObjectView in HiddenObjectsViews)
        {
            hiddenObjectView.HideContainer();
        }
    }

    /// <summary>
    /// This counts occupied slots, that is, slots with non-null Data.
    /// </summary>
    public int GetHiddenObjectsBeingDisplayed()
    {
        return HiddenObjectsViews.Count(hiddenObject => hiddenObject.Data != null);
    }
}
