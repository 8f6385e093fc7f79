/*
 * ScriptableObject asset wrapping one SpecialConsultantCase so each special case can be authored
 * and bundled as its own asset. Every interface method forwards to the wrapped case.
 */
using NarrativesSystem;
using RandomCaseGeneration;
using UnityEngine;

namespace CasesSystem
{
    [CreateAssetMenu(menuName = "Cases/Special Consultant Case Data/In Game")]
    public class SpecialConsultantCaseData : ScriptableObject, IConsultantInfo
    {
        public SpecialConsultantCase data;

        public RCGAttributesDatabase.LocalizedEntry GetWeapon()
        {
            return data.GetWeapon();
        }

        public string GetStartNarrativeID()
        {
            return data.GetStartNarrativeID();
        }

        public string GetID()
        {
            return data.GetID();
        }

        public IDRCGData.RCGPerson GetVictim()
        {
            return data.GetVictim();
        }

        public IDRCGData.RCGPerson GetSuspect()
        {
            return data.GetSuspect();
        }

        public RCGAttributesDatabase.LocalizedEntry GetLocation()
        {
            return data.GetLocation();
        }

        public ECharactersList GetOriginator()
        {
            return data.GetOriginator();
        }

        public RCGAttributesDatabase.LocalizedEntry GetCauseOfDeath()
        {
            return data.GetCauseOfDeath();
        }

        /// <summary>
        /// Returns a copy of the requirements struct, so changes made by the caller do not reach
        /// the asset.
        /// </summary>
        public SpecialConsultantCase.SpecialRequirements GetRequirements()
        {
            return data.Requirements;
        }

        /// <summary>
        /// Returns the wrapped case rather than this asset, so the result can be cast to
        /// SpecialConsultantCase.
        /// </summary>
        public GameCase GetGameCase()
        {
            return data;
        }
    }
}
