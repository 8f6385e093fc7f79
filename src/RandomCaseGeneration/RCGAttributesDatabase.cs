/*
 * Authoring lists of locations, causes of death, weapons and originators for random case
 * generation. Each text attribute pairs a tag with its localization key.
 */
using NarrativesSystem;
using UnityEngine;

namespace RandomCaseGeneration
{
    [CreateAssetMenu(menuName = "RCG/RCG Attributes Assets Database")]
    public class RCGAttributesDatabase : ScriptableObject
    {
        [System.Serializable]
        public class LocalizedEntry
        {
            public string Tag;
            public string TagTextKey;
        }

        public LocalizedEntry[] locationsDB;
        public LocalizedEntry[] causeOfDeathDB;
        public LocalizedEntry[] weaponDB;
        public ECharactersList[] originatorDB;
    }
}
