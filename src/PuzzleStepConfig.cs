/*
 * Serializable data for one puzzle step: the point to use, the points needed before it, and the
 * colliders active during it.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PuzzleStepConfig
{
    [Tooltip("Trigger to be interacted with")]
    public PuzzleInteractivePoint elementTriggered;


    [Tooltip("List of triggers that must be interacted with before the element trigger can be used")]
    public List<PuzzleInteractivePoint> requirementsList;


    [Tooltip("List of triggers that must be interacted with before the element state change request is fired")]
    public List<PuzzleInteractivePoint> keeperPointList;


    [Tooltip("Colliders that are active when this step is active")]
    public List<Collider> colliders;

    public PuzzleStepConfig(PuzzleInteractivePoint element)
    {
        // Sets only the element and an empty requirements list; the keeper and collider lists are
        // not created here.
        elementTriggered = element;
        requirementsList = new List<PuzzleInteractivePoint>();
    }
}
