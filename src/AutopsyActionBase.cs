/*
 * Base for autopsy steps: derived classes set the step type and tool list and override the empty
 * virtual hooks for setup, per-frame updates, finger input and mesh hits. The press and drag
 * handlers keep the latest finger position, so derived steps can still use it after release.
 */
using UnityEngine;
using System.Collections.Generic;

public class AutopsyActionBase : MonoBehaviour 
{ 
    [Header("Previous Part Info")]
    public bool usePreviousPartInfo = true;

    protected AutopsyController _controller;

    protected AutopsyActionType _type;

    [Tooltip("These are the tools this autopsy tool will use")]
    protected List<AutopsyTools> _toolsToUse = new List<AutopsyTools>();

    public List<AutopsyTools> ToolsToUse
    {
        get
        {
            return _toolsToUse;
        }
    }

    public AutopsyActionType type
    {
        get
        {
            return _type;
        }
    }

    protected Vector2 _lastFingerPos = Vector2.zero;

    public virtual void AwakeActions() { }

	public virtual void Init(AutopsyController controller)
    {
        // The controller is stored before the previous-part hook below runs, so overrides of
        // StartRoutineFromPreviousPart can already use it.
        _controller = controller;
        if (usePreviousPartInfo)
        {
            StartRoutineFromPreviousPart();
        }
    }

    public virtual void InternalUpdate(float dt) { }

    public virtual void onPress(Vector2 fingerPos)
    {
        _lastFingerPos = fingerPos;
    }
    public virtual void onPressing(Vector2 fingerPos)
    {
        _lastFingerPos = fingerPos;
    }
    public virtual void onRelease() { }
    public virtual void checkHit(Vector2 fingerPos, MeshFilter filter, RaycastHit hit) { }

    public virtual void EndRoutine() { }
    public virtual void StartRoutineFromPreviousPart() { }
}
