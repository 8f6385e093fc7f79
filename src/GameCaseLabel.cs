/*
 * Base Unity component for a case label that stores the district passed to Init; Display shows the
 * label and its parent object, while Disable hides only the label.
 */
using UnityEngine;

public class GameCaseLabel : MonoBehaviour
{
    protected DistrictPresenter _district;

    public virtual void Init(DistrictPresenter district)
    {
        _district = district;
    }

    public virtual void OnCaseLabelClick()
    {
    }

    public virtual void Display(CasesSystem.GameCase caseInfo)
    {
        gameObject.SetActive(true);
        transform.parent.gameObject.SetActive(true);
    }

    public virtual void Disable()
    {
        gameObject.SetActive(false);
    }

    protected virtual void RefreshUIAppareance()
    {
    }

}
