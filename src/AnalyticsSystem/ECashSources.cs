namespace AnalyticsSystem
{
	/// <summary>
	/// Where earned cash came from, sent as CASO_n. eNone is not reported; the others are numbered
	/// from 100 like the other analytics IDs.
	/// </summary>
	public enum ECashSources
	{
		eNone = 0,
		eStorePurchase = 100,
		eMissionReward,
		ePartnerReward,
		eAssignmentReward,
		eConsultingReward,
		eSectorProtection,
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
