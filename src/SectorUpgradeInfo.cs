/*
 * Asset data for sector upgrades, stored as a ScriptableObject: for each sector, a highlight asset
 * path, the alternative asset paths, the matching clean material paths and thumbnails.
 * SectorPresenter indexes SectorsConfiguration by SectorID and uses an alternative's position to
 * pick the clean material at the same position, so the lists must share one order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "District/Sector Upgrade Info")]
public class SectorUpgradeInfo : ScriptableObject
{
	[Tooltip("List of configuration for every sector in district. Assumes that idx 0 = Sector 1, idx 1 = Sector 2 and so on.")]
	public SectorUpgradeConfiguration[] SectorsConfiguration;

	[Serializable]
	public class SectorUpgradeConfiguration
	{
		[Tooltip("Used only for readability in Editor.")]
		public string SectorName;

		[AssetPath] 
        public string UpgradeHighlightPath;
        [AssetPath] 
        public List<string> UpgradeAlternativePath;
        [AssetPath] 
        public List<string> UpgradeAlternativeCleanMaterialPath;
        public List<Sprite> UpgradeAlternativesThumbnail;
    }
}
