using UnityEngine.UI;

/// <summary>
/// A Graphic that draws nothing, so an invisible area can still receive clicks (it counts as a
/// raycast target while enabled).
/// </summary>
public class NonDrawingGraphic : Graphic
{
}
