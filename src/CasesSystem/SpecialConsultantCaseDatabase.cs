/*
 * Coroutine loader that fills the static SpecialConsultantCases array from the special-case asset
 * bundle.
 */
using AssetBundles;
using System.Collections;
using UnityEngine;

namespace CasesSystem
{
    [CreateAssetMenu(menuName = "Cases/Special Consultant Database")]
    public class SpecialConsultantCaseDatabase
    {
        public static SpecialConsultantCaseData[] SpecialConsultantCases;

        /// <summary>
        /// Must run as a coroutine; it polls once per frame and assigns the array only after the
        /// load completes, keeping just the SpecialConsultantCaseData assets.
        /// </summary>
        public static IEnumerator LoadCasesData()
        {
            string bundleToLoad = "scc-case-data";
            AssetBundleLoadAllAssetsOperation op = AssetBundleManager.LoadAllAssets<Object>(bundleToLoad, true);

            while (!op.IsDone())
            {
                yield return null;
            }

            SpecialConsultantCases = op.GetAssets<SpecialConsultantCaseData>();
        }
    }
}
