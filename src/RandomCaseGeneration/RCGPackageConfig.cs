/*
 * Editor-created asset for one random case generation package: its tags, a list of theme bodies, a
 * flag that keeps it out of new generations, and the character set as its originator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RandomCaseGeneration
{
    [CreateAssetMenu(menuName = "RCG/Package")]
    public class RCGPackageConfig : ScriptableObject
    {
        [HideInInspector]
        public string iD;
        public List<string> packageTags;
        public List<Body> body;
        [Tooltip("This packages wont be loaded on new RCGs, yet will still be active for those persons who already had that package active on their games")]
        public bool deprecated = false;
        [Tooltip("This can never be None!!!")]
        public NarrativesSystem.ECharactersList originator = NarrativesSystem.ECharactersList.eHomicideDet;
    }
}
