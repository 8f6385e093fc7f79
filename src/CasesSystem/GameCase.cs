/*
 * Serializable base record for a map case: a string ID plus its CaseType, which click and display
 * code checks to choose handling.
 */
using System;
using UnityEngine;

namespace CasesSystem
{
    [Serializable]
    public class GameCase
    {
        [SerializeField] public enum CaseType { Partner, Assignment, Consultant, SpecialConsultant };
        public enum StaffCaseType { Case, Task };

        [SerializeField]
        public string ID;

        [SerializeField]
        public CaseType CaseMapType;
    }
}
