using System.Collections;

/// <summary>
/// One animated step of a results screen.
/// </summary>
public interface ITallyStep
{
    IEnumerator PlayStep();
    void StopStep();
    void ShowStep();
    void HideStep();
    bool CanSkipRightNow();
}
