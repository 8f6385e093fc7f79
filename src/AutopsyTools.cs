/// <summary>
/// Autopsy tools. Max stays last and means no tool.
/// </summary>
public enum AutopsyTools
{
    Scarpel = 0,
    Retractor,
    Pincer,
    Cleaner,
    Camera,
    Max
}
