/*
 * A consultant case whose details come from random generated data. Each getter forwards one field
 * of RCGData, so they all throw NullReferenceException when it is unset, except GetID and
 * GetGameCase. GetOriginator decides which ConsultantRegisterOrder queue the case joins.
 */
using RandomCaseGeneration;
using System;
using NarrativesSystem;
using static RandomCaseGeneration.RCGAttributesDatabase;
using static RandomCaseGeneration.IDRCGData;
using static NarrativesSystem.NarrativesManager;
namespace CasesSystem
{
    [Serializable]
    public class ConsultantCase : GameCase, IConsultantInfo
    {

        // Hide Variables (values that are completely random)
        public IDRCGData RCGData; // This is the random data

        /// <summary>
        /// Setting CaseMapType routes this case into CurrentConsultantCases when it is registered.
        /// </summary>
        public ConsultantCase()
        {
            CaseMapType = GameCase.CaseType.Consultant;
        }

        public LocalizedEntry GetWeapon()
        {
            return RCGData.Weapon;
        }

        public string GetStartNarrativeID()
        {
            return RCGData.StartNarrativeID;
        }

        public string GetID()
        {
            return ID;
        }

        public RCGPerson GetVictim()
        {
            return RCGData.Victim;
        }

        public RCGPerson GetSuspect()
        {
            return RCGData.Suspect;
        }

        public LocalizedEntry GetLocation()
        {
            return RCGData.Location;
        }

        public ECharactersList GetOriginator()
        {
            return RCGData.Originator;
        }

        public LocalizedEntry GetCauseOfDeath()
        {
            return RCGData.CauseOfDeath;
        }

        public GameCase GetGameCase()
        {
            return this;
        }
    }
}
