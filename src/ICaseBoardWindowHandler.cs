/// <summary>
/// A window opened from a case-board node; assignment nodes open it with their timed-task view.
/// </summary>
public interface ICaseBoardWindowHandler
{
    void ShowWindow(CaseNode origin, params object[] args);
    void ShowWindow(IAssigment orginNode, params object[] args);
    void HideWindow();
}
