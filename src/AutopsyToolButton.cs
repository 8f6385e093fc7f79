/*
 * UI button for one autopsy tool. Pressing it deselects the other buttons, plays its pressed
 * animation and asks AutopsyToolsLogic to make its tool current. If that succeeds, it unregisters
 * itself as the active FTUE. For FTUE it reports its tool name as the trigger id.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutopsyToolButton : MonoBehaviour, ITriggerInfo
{    
    public AutopsyTools ToolType;

    [SerializeField]
    private GameObject _toolHighlight;

    private Button _button;
    private Animator _anim;

    /// <summary>
    /// Must run before the other methods, which use the cached Animator and Button.
    /// </summary>
    public void Initialize()
    { 
        _anim = GetComponentInChildren<Animator>(true);
        _button = GetComponentInChildren<Button>(true);

        _anim.SetTrigger("Normal");
    }

    public void ExecuteHighlight()
    {
        _toolHighlight.gameObject.SetActive(true);
    }
    public void StopHighlight()
    {
        _toolHighlight.gameObject.SetActive(false);
    }

    public void Activate()
    {
        _button.interactable = true;
        _anim.SetTrigger("Normal");
    }

    public void Deactivate()
    {
        _button.interactable = false;
        _anim.SetTrigger("Disabled");
    }

    /// <summary>
    /// A disabled button keeps its Disabled animation instead of returning to Normal.
    /// </summary>
    public void CancelTool()
    {
        if (_button.interactable)
            _anim.SetTrigger("Normal");
    }
    
    public void RequestTool()
    {
        AutopsyToolsLogic.Instance.CancelAllButtonsSelection(this);
        _anim.SetTrigger("Pressed");

        // SetTool returns false only when no controller has been set yet.
        if (AutopsyToolsLogic.Instance.SetTool(ToolType))
        {
            FTUEManager.Instance.UnregisterActiveFTUE(this);
        }

        StopHighlight();
    }
        
    public string GetTriggerID()
    {
        return ToolType.ToString();
    }

    public string GetPreTriggerID()
    {
        return string.Empty;
    }

    public bool GetResetTriggerOnLoad()
    {
        return false;
    }

    public FTUETrigger GetTrigger()
    {
        return null;
    }
}
