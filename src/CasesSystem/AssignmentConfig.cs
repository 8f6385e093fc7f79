/*
 * The JSON root read by AssignmentCaseManager is a list of assignment case definitions.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using CasesSystem;

namespace CasesSystem
{
    public class AssignmentConfig
    {
        public List<AssignmentCase> PossibleAssigmentCases;
    }
}
