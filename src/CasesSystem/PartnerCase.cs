/*
 * Partner case: adds the scene loaded on click and a hidden index that its label shows 1-based.
 */
using SceneManagement;
using System;
using UnityEngine;

namespace CasesSystem
{
    [Serializable]
    public class PartnerCase : GameCase
    {
        [EnumSearch(typeof(SceneIndexEnum))]
        public SceneIndexEnum SceneToLoad;

        [HideInInspector]
        public int CaseIndex;

        public PartnerCase()
        {
            CaseMapType = CaseType.Partner;
        }
    }
}
