/*
 * Name pools for generated suspects and victims, plus one key per gender.
 */
using UnityEngine;

namespace RandomCaseGeneration
{
    [CreateAssetMenu(menuName = "RCG/RCG Suspect and Victim Names Database")]
    public class RCGNamesDatabase : ScriptableObject
    {
        public string[] firstnameMales;
        public string[] firstnameFemales;
        public string[] lastNames;

        public string maleKey;
        public string femaleKey;
    }
}
