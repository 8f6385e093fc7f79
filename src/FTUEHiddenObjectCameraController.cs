/*
 * Extends the hidden-object camera: after the base zoom-release handling, it advances the showing
 * narrative by one step the first time a zoom is released above 10 percent, and never again.
 */
using NarrativesSystem;
using UnityEngine;

public class FTUEHiddenObjectCameraController : HiddenObjectCameraController
{
    [SerializeField]
    private FTUETrigger _ftueTriggerPointer;

    bool _ftueStepsCheck;
    bool _ftueFinished;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void onZoomRelease(Vector2 lastTouchapos, Vector2 lasttouchbpos)
    {
        base.onZoomRelease(lastTouchapos, lasttouchbpos);

        if(!_ftueFinished && _zoomPercent > 0.1f && NarrativesManager.Instance.IsShowingNarrative())
        {
            _ftueFinished = true;
            NarrativesManager.Instance.PlayNextStep();
        }
    }
}
