/*
 * A serializable set of modifiers: additive energy terms, reputation and score multipliers, and a
 * hint count. Clear returns each field to its initializer value.
 */
using System;
using UnityEngine;

[Serializable]
public class MGModifiers
{
    public float EnergyModPercent;
    public int   EnergyModFlat;
    public float ReputationMultiplier = 1;
    public int   ScoreMultiplier      = 1;
    public int   HintsGranted         = 0;

    /// <summary>
    /// Multipliers return to 1 and the additive fields to 0, so a cleared instance changes nothing
    /// when applied.
    /// </summary>
    public void Clear()
    {
        EnergyModFlat         = 0;
        EnergyModPercent      = 0;
        ReputationMultiplier = 1;
        ScoreMultiplier      = 1;
        HintsGranted         = 0;
    }
}
