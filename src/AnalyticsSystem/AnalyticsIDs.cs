using System.Collections.Generic;
using UnityEngine;

namespace AnalyticsSystem
{
	/// <summary>
	///     A static class that containts all the convertible keys used for analytics events.
	/// </summary>
	public static class AnalyticsIDs
	{
		/// <summary>
		/// Names are read by position in GetPoliceStationID, so the order of the members after
		/// eNone must follow the district index.
		/// </summary>
		private enum EPoliceStationIDs
		{
			eNone = -1,
			/// <summary>
			/// Index 0 resolves to FACI_100: GetNames sorts by unsigned value, so eNone (-1) comes
			/// last.
			/// </summary>
			FACI_100 = 0, //PoliceDepartment
			FACI_101 = 1,
			FACI_102 = 2,
			FACI_103 = 3,
			FACI_104 = 4,
			FACI_105 = 5,
			FACI_106 = 6,
			FACI_107 = 7,
			FACI_108 = 8
		}

		private enum EDistrictIDs
		{
			eNone = -1,
			DIST_100 = 0,
			DIST_101 = 1
		}

		#region Archive Code Caption

		/// <summary>
		/// Searched in order by GetPartnerCaseID; the position gives the PART number, so entries
		/// must not be reordered.
		/// </summary>
		public static readonly List<string> c_partnerCaseCodes = new List<string>
		{
			"P00_02_SA_NB_",
			"P01_SA_J5S_",
			"P02_SA_GM_",
			"F00_00_"
		};

		/// <summary>
		/// Keys not listed here are returned unchanged by GetPartnerArchiveCaseCode.
		/// </summary>
		private static readonly Dictionary<string, string> c_ArchiveCodes = new Dictionary<string, string>
		{
			{"P00_00_SA_NB_", "00_SA_NB"},
			{"P00_01_SA_NB_", "00_SA_NB"},
			{"P00_02_SA_NB_", "00_SA_NB"},
			{"P01_SA_J5S_", "01_SA_J5S"},
			{"P02_SA_GM_", "02_SA_GM"},
			{"F00_00_", "F00_00_"}
		};

		#endregion

		#region RCG Caption Codes

		private static readonly Dictionary<string, string> c_RCGHOArchiveCodes = new Dictionary<string, string>
		{
			{"RCG_HiddenObject_Followers_Alley", "RCGH_100"},
			{"RCG_HiddenObject_Drugs_Lair", "RCGH_101"},
			{"RCG_HiddenObject_Hitman_Room", "RCGH_102"},
			{"RCG_HiddenObject_Ritual_Room", "RCGH_103"},
			{"HiddenObject_Prologue", "RCGH_104"}
		};

		#endregion

		private static Dictionary<string, EInAppPurchasesType> _iAPHashMap =
			new Dictionary<string, EInAppPurchasesType>
			{
				{"cash_case", EInAppPurchasesType.eCashCase},
				{"handful_of_gold", EInAppPurchasesType.eHandfulOfGold},
				{"pile_of_gold", EInAppPurchasesType.ePileOfGold},
				{"case_of_gold", EInAppPurchasesType.eCaseOfGold},
				{"box_of_gold", EInAppPurchasesType.eBoxOfGold},
				{"chest_of_gold", EInAppPurchasesType.eChestOfGold},
				{"mountain_of_gold", EInAppPurchasesType.eMountainOfGold},
                { "StarterPack", EInAppPurchasesType.eStarterPack}
			};

		private static Dictionary<string, EGoldProductPurchasable> _purchasableProductsWithGold =
			new Dictionary<string, EGoldProductPurchasable>
			{
				{"PremiumPack", EGoldProductPurchasable.ePremiumPack},
				{"MegaPack", EGoldProductPurchasable.eMegaPack}
			};

		/// <summary>
		/// "MegaPack" is also a key in the gold product map, so the same store ID gives a different
		/// enum depending on which lookup is used.
		/// </summary>
		private static Dictionary<string, ECashProductPurchasable> _purchasableProductsWithCash =
			new Dictionary<string, ECashProductPurchasable>
			{
				{"MegaPack", ECashProductPurchasable.eMegaPack},
				{"SpecialPack", ECashProductPurchasable.eSpecialPack},
				{"FacilityUpgrade", ECashProductPurchasable.eFacilityUpgraded}
			};
		

		public static Dictionary<string, ECashSources> GachaCashSources = new Dictionary<string, ECashSources>
			{
                { GameSparksManager.s_commonGacha, ECashSources.eCommonPack },
                { GameSparksManager.s_specialGacha, ECashSources.eSpecialPack},
                { GameSparksManager.s_megaGacha, ECashSources.eMegaPack },
                { GameSparksManager.s_premiumGacha, ECashSources.ePremiumPack },
                { GameSparksManager.s_starterGacha, ECashSources.eStarterPack },
                { GameSparksManager.s_archiveGacha, ECashSources.eArchivePack },
                { GameSparksManager.s_dailyReward, ECashSources.eDailyReward }
            };
		
		public static Dictionary<string, EGoldSources> GachaGoldSources = new Dictionary<string, EGoldSources>
			{
                { GameSparksManager.s_commonGacha, EGoldSources.eCommonPack },
                { GameSparksManager.s_specialGacha, EGoldSources.eSpecialPack },
                { GameSparksManager.s_megaGacha, EGoldSources.eMegaPack },
                { GameSparksManager.s_premiumGacha, EGoldSources.ePremiumPack},
                { GameSparksManager.s_starterGacha, EGoldSources.eStarterPack },
                { GameSparksManager.s_archiveGacha, EGoldSources.eArchivePack },
                { GameSparksManager.s_dailyReward, EGoldSources.eDailyReward }
            };

		public static string GetPartnerArchiveCaseCode(string caseCode)
		{
			// Unknown codes pass through unchanged instead of failing.
			return c_ArchiveCodes.TryGetValue(caseCode, out var result) ? result : caseCode;
		}

		public static string GetTaskID(ETaskType type)
		{
			return $"TATY_{(int) type}";
		}

		/// <summary>
		///     Returns the ID of the police station by destrict ID.
		/// </summary>
		/// <param name="districtID"></param>
		/// <returns></returns>
		public static string GetPoliceStationID(string districtID)
		{
			var districtIndex = DistrictPresenter.GetDistrictIndex(districtID);
			// GetNames lists eNone last (sorted by unsigned value), so index 0 gives "FACI_100";
			// an index past the FACI members gives "eNone", and one past the end throws.
			return System.Enum.GetNames(typeof(EPoliceStationIDs))[districtIndex];
		}

		/// <summary>
		///     Returns the District ID, required by analytics.
		/// </summary>
		/// <param name="districtID"></param>
		/// <returns></returns>
		public static string GetDistrictID(string districtID)
		{
			var districtIndex = DistrictPresenter.GetDistrictIndex(districtID);
			// Same as above: index 0 gives "DIST_100", as the int overload does.
			return System.Enum.GetNames(typeof(EDistrictIDs))[districtIndex];
		}

		public static string GetDistrictID(int districtIndex)
		{
			// Casts by value, so 0 gives "DIST_100"; a value with no member gives the number as
			// text, for example "5".
			return ((EDistrictIDs) districtIndex).ToString();
		}

		public static string GetSectorID(int districtIndex, int sectorIndex)
		{
			var districtLength = DistrictsHandler.Instance.GetDistrictLength(districtIndex);
			// With 4 sectors per district, district 1 sector 2 gives 100 + 4 + 2 = 106, so
			// "SECT_106"; this assumes every district has the same sector count.
			var sectorID = 100 + districtIndex * districtLength + sectorIndex;
			return $"SECT_{sectorID}";
		}

		public static string GetNetworkID(NetworkReachability reachability)
		{
			// Only LAN/Wi-Fi gives NETW_100; carrier data and no connection both give NETW_101.
			if (reachability == NetworkReachability.ReachableViaLocalAreaNetwork)
			{
				return "NETW_100";
			}
			return "NETW_101";
		}

		/// <summary>
		///     Returns the censorship level as an ID defined by analytics
		/// </summary>
		/// <param name="level"></param>
		/// <returns></returns>
		public static string GetCensorshipLevelID(ECensorshipLevel level)
		{
			return $"CENS_{(int) level}";
		}

		/// <summary>
		///     Returns the partner casefile ID, defined by analytics.
		///     It returns a Key-Pair value with "PART_100", where 100 means Alpha case file ("P00_00_SA_NB_"), "P01_SA_J5S_" = 101 etc.
		/// </summary>
		/// <param name="caseCode"></param>
		/// <returns></returns>
		public static string GetPartnerCaseID(string caseCode)
		{
			var partnerIndex = -1;
			for (var i = 0; i < c_partnerCaseCodes.Count; i++)
			{
				// Contains matches a partial code too, so "SA_" or an empty string matches the
				// first entry, PART_100.
				if (c_partnerCaseCodes[i].Contains(caseCode) ||
				    GetPartnerArchiveCaseCode(c_partnerCaseCodes[i]).Equals(caseCode))
				{
					partnerIndex = i;
					break;
				}
			}

			if (partnerIndex == -1)
			{
				// Throws rather than returning a default, so the caller must pass a known partner
				// code.
				throw new System.Exception($"Analytics error: Partner Case with code {caseCode} not found!");
			}

			var arrayID = 100 + partnerIndex;
			return $"PART_{arrayID}";
		}

		public static string GetRCGHiddenObjectArchiveID(string hiddenObjectArchiveId)
		{
			var analyticsCode = string.Empty;
			// Unknown hidden-object IDs give an empty string rather than throwing.
			return c_RCGHOArchiveCodes.TryGetValue(hiddenObjectArchiveId, out analyticsCode) ? analyticsCode : string.Empty;
		}

		/// <summary>
		///     Returns the source ID, used for safety points, defined by analytics
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string GetSafetySourceID(ESafetyPointsSources source)
		{
			return $"SASO_{(int) source}";
		}

		/// <summary>
		///     Returns the source ID, used for CASH, defined by analytics
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string GetCashSourceID(ECashSources source)
		{
			return $"CASO_{(int) source}";
		}

		/// <summary>
		///     Returns the source ID, used for Gold, defined by analytics
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string GetGoldSourceID(EGoldSources source)
		{
			return $"GOSO_{(int) source}";
		}

		/// <summary>
		///     Returns the gold product type and ID based purchases obtained with gold
		/// </summary>
		/// <param name="storeProductID"></param>
		/// <returns></returns>
		public static EGoldProductPurchasable GetGoldProductType(string storeProductID)
		{
			// Throws KeyNotFoundException for IDs not in the map, as do the cash and IAP lookups.
			return _purchasableProductsWithGold[storeProductID];
		}

		/// <summary>
		///     Returns the product ID, used for Gold purchases, defined by analytics
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string GetGoldProductID(EGoldProductPurchasable source)
		{
			return $"GOLD_{(int) source}";
		}

		/// <summary>
		///     Returns the cash product type and ID based purchases obtained with cash
		/// </summary>
		/// <param name="storeProductID"></param>
		/// <returns></returns>
		public static ECashProductPurchasable GetCashProductType(string storeProductID)
		{
			return _purchasableProductsWithCash[storeProductID];
		}

		/// <summary>
		///     Returns the product ID, used for cash purchases, defined by analytics
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string GetCashProductID(ECashProductPurchasable source)
		{
			return $"CASH_{(int) source}";
		}

		/// <summary>
		///     Returns the transaction ID, used for IAP, defined by analytics
		/// </summary>
		/// <param name="pID"></param>
		/// <returns></returns>
		public static string GetIAPTransactionID(string pID)
		{
			var type = _iAPHashMap[pID];
			return $"IAP_{(int) type}";
		}

		public static string GetFTUEStepID(EFTUEFunnelStep step)
		{
			return $"FUNN_{(int) step}";
		}
	}
}
