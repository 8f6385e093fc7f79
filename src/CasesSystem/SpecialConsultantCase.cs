/*
 * Serializable, inspector-authored special consultant case that serves the IConsultantInfo
 * contract for map labels and briefing windows. Scene, victim, suspect, narrative IDs and spawn
 * requirements are plain fields. The getters return them directly, or wrap location, weapon and
 * cause of death in LocalizedEntry objects. GetGameCase returns the object itself, so callers
 * holding only the interface can read CaseMapType and ID and cast back to this type.
 */
using NarrativesSystem;
using RandomCaseGeneration;
using SceneManagement;
using System;
using UnityEngine;

namespace CasesSystem
{
    [Serializable]
    public class SpecialConsultantCase : GameCase, IConsultantInfo
    {
        [Header("Core Scene to Load")]
        [EnumSearch(typeof(SceneIndexEnum))]
        public SceneIndexEnum SceneToLoad;

        [Header("Case Attributes")]
        public IDRCGData.RCGPerson Victim;
        public IDRCGData.RCGPerson Suspect;
        
        public string Location;
        public ECharactersList Originator;
        public string CauseOfDeath;
        public string Weapon;

        [NarrativeField]
        public string StartNarrativeID;
        [NarrativeField]
        public string PreCaseboardNarrativeId;

        [Header("Case Requirements")]
        public SpecialRequirements Requirements;

        /// <summary>
        /// Conditions a special case must meet before it spawns, grouped as a value type so it is
        /// copied whole when read.
        /// </summary>
        [Serializable]
        public struct SpecialRequirements
        {
            public int SoftCurrency;
            public int PlayerLevel;
            public int SafetyRankLatestDistrict;
            public string PartnerCaseID;
            public int PoliceStation;
            public string SpecialConsultantCaseID;

            [Tooltip("Current active sector must have this ID for case to spawn")]
            public string DistrictSectorID;
            [Tooltip("Current active sector must have spawned at least this amount of cases to appear")]
            public int MinimumCasesGeneratedInSector;
        }

        /// <summary>
        /// Builds a new entry on each call, using the same string as both Tag and TagTextKey; the
        /// location and cause-of-death getters below work the same way.
        /// </summary>
        public RCGAttributesDatabase.LocalizedEntry GetWeapon()
        {
            return new RCGAttributesDatabase.LocalizedEntry
            {
                Tag = Weapon,
                TagTextKey = Weapon
            };
        }

        public string GetStartNarrativeID()
        {
            return StartNarrativeID;
        }

        public string GetID()
        {
            return ID;
        }

        public IDRCGData.RCGPerson GetVictim()
        {
            return Victim;
        }

        public IDRCGData.RCGPerson GetSuspect()
        {
            return Suspect;
        }

        public RCGAttributesDatabase.LocalizedEntry GetLocation()
        {
            return new RCGAttributesDatabase.LocalizedEntry
            {
                Tag = Location,
                TagTextKey = Location
            };
        }

        public ECharactersList GetOriginator()
        {
            return Originator;
        }

        public RCGAttributesDatabase.LocalizedEntry GetCauseOfDeath()
        {
            return new RCGAttributesDatabase.LocalizedEntry
            {
                Tag = CauseOfDeath,
                TagTextKey = CauseOfDeath
            };
        }

        /// <summary>
        /// Returns this instance, which lets ConsultantCaseLabel cast the result back to
        /// SpecialConsultantCase after checking CaseMapType.
        /// </summary>
        public GameCase GetGameCase()
        {
            return this;
        }
    }
}
