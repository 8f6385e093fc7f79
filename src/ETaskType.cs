/// <summary>
/// Kind of task a minigame or node stands for. eNone is the default, meaning no task is set yet.
/// Config tables are keyed by these names, and analytics sends the number as TATY_n.
/// </summary>
public enum ETaskType
{
    eNone = 0,
    eHidden,
    eSearch,
    eMatch,
    eReveal,
    e3DInspect,
    eAutopsy,
    eAssignment,
    eTutorial
}
