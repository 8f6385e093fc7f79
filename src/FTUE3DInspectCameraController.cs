/*
 * Runs a three-step tutorial over a 3D inspect puzzle, advanced by pinch-zoom gestures and element
 * presses. Init receives the puzzle and camera and first asks FTUEManager whether the trigger may
 * fire. If it may not, or if the puzzle has no valid points, the component disables itself.
 * Otherwise it sorts the valid points, turns the puzzle toward the first one, hides every point's
 * shine and subscribes to element presses. _currentStep then goes from 0 to 1 when a zoom-in is
 * released, from 1 to 2 on the next press, and from 2 to 3 when zooming back out; each move plays
 * the next narrative step.
 */
using System;
using System.Collections.Generic;
using InputSystem;
using NarrativesSystem;
using UnityEngine;

public class FTUE3DInspectCameraController : ZoomInputListener
{
    [SerializeField] private FTUETrigger _ftueTriggerPointer;

    private MGInteractivePuzzle _interactivePuzzle;

    /// <summary>
    /// Tutorial progress: 0 waits for a zoom-in release, 1 waits for a press, 2 waits for a
    /// zoom-out, and 3 is finished.
    /// </summary>
    private int _currentStep = 0;

    /// <summary>
    /// Filled and sorted in Init; index 0 is the point the puzzle turns toward and the first to get
    /// its shine back.
    /// </summary>
    private List<PuzzleInteractivePoint> _validPoints;

    public void Init(MGInteractivePuzzle interactivePuzzle, Camera coreCamera)
    {
        _interactivePuzzle = interactivePuzzle;

        if (FTUEManager.Instance.CanTrigger(_ftueTriggerPointer))
        {
            _validPoints = _interactivePuzzle.GetValidPoints();

            Vector3 cam_pos = coreCamera.transform.position;
            // Points at or below viewport height 0.55 sort before points above it. Within the same
            // band, the point whose world height is closest to the camera's comes first. For
            // example, a point at viewport y 0.3 sorts ahead of one at y 0.7, whatever their
            // heights.
            _validPoints.Sort((a,b) => {
                Vector3 a_pos = coreCamera.WorldToViewportPoint(a.transform.position);
                Vector3 b_pos = coreCamera.WorldToViewportPoint(b.transform.position);

                if (a_pos.y > 0.55f && b_pos.y <= 0.55f)
                    return 1;
                if (b_pos.y > 0.55f && a_pos.y <= 0.55f)
                    return -1;

                return Mathf.Abs(a.transform.position.y - cam_pos.y).CompareTo(Mathf.Abs(b.transform.position.y - cam_pos.y));
            });

            if (_validPoints.Count > 0)
            {
                Vector3 lookAtPos;
                // The puzzle turns toward the best-ranked point; the out position is not used
                // here.
                _interactivePuzzle.RotateTowardsObject(_validPoints[0], out lookAtPos, true);

                foreach (var currPoint in _validPoints)
                {
                    // Shine stays hidden until the steps restore it: the first point at step 0,
                    // and every point at step 2.
                    currPoint.dontShowShine = true;
                }

                _ftueTriggerPointer.enabled = true;
                _interactivePuzzle.OnElementPressed += onElementPressed;
            }
            else
            {
                enabled = false;
            }
        }
        else
        {
            enabled = false;
        }
    }

    protected override  void onZoomRelease (Vector2 lastTouchapos, Vector2 lasttouchbpos)
    {
        // Step 0 advances only when the fingers lift with zoom above 0.1, so a pinch that ends
        // near zero zoom does not count.
        if (_currentStep == 0 && _interactivePuzzle.CurrentZoom > 0.1f)
        {
            _validPoints[0].dontShowShine = false;
            _currentStep++;
            NarrativesManager.Instance.PlayNextStep();
        }
    }

    private void onElementPressed(PuzzleInteractivePoint point)
    {
        if (_currentStep == 1)
        {
            // After unsubscribing, later presses no longer reach this handler, so step 1 can
            // advance only once.
            _interactivePuzzle.OnElementPressed -= onElementPressed;
            _currentStep++;
            NarrativesManager.Instance.PlayNextStep();
        }
    }

    protected override void onZoom (float diff, Vector2 touchapos, Vector2 touchbpos)
    {
        // This check runs on each zoom update rather than on release, so the last step fires as
        // soon as zoom drops under 0.1.
        if (_currentStep == 2 && _interactivePuzzle.CurrentZoom < 0.1f)
        {
            foreach (var currPoint in _validPoints)
            {
                currPoint.dontShowShine = false;
            }

            _currentStep++;
            NarrativesManager.Instance.PlayNextStep();
            enabled = false;
        }
    }

    /// <summary>
    /// Plain press events play no part in the tutorial, so these overrides are empty.
    /// </summary>
    protected override void onPress (Vector2 fingerPos) { }
    protected override void onPressing (Vector2 fingerPos) { }
    protected override void onRelease () { }
}
