using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What an autopsy action tells the wounds helper: where to point and whether the tutorial hand
/// shows.
/// </summary>
public interface IAutopsyInfo
{
    List<Vector2> GetHelperPixels();
    bool ShowFtueHand();
}
