/// <summary>
/// A tutorial trigger as FTUEManager tracks it.
/// </summary>
public interface ITriggerInfo
{
    string GetTriggerID();
    string GetPreTriggerID();
    bool GetResetTriggerOnLoad();
}
