namespace AnalyticsSystem
{
	/// <summary>
	/// Where earned gold came from, sent as GOSO_n. eNone is not reported; the others are numbered
	/// from 100 like the other analytics IDs.
	/// </summary>
	public enum EGoldSources
	{
		eNone = 0,
		eStorePurchase = 100,
		eAdNormal,
		eAdPreminm,
		eMissionReward,
		eDailyReward,
		ePushNotification,
		eCommonPack,
		eSpecialPack,
		eMegaPack,
		ePremiumPack,
		eStarterPack,
		eArchivePack
	}
}
