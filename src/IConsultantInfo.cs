using CasesSystem;
using NarrativesSystem;
using RandomCaseGeneration;

/// <summary>
/// The details of a consultant case, generated or hand-authored, that labels, briefings and
/// narratives read.
/// </summary>
public interface IConsultantInfo
{
    string GetID();
    IDRCGData.RCGPerson GetVictim();
    IDRCGData.RCGPerson GetSuspect();
    RCGAttributesDatabase.LocalizedEntry GetCauseOfDeath();
    RCGAttributesDatabase.LocalizedEntry GetLocation();
    string GetStartNarrativeID();
    ECharactersList GetOriginator();
    GameCase GetGameCase();
}
