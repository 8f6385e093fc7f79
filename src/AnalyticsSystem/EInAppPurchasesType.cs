namespace AnalyticsSystem
{
	/// <summary>
	/// Store products bought with real money, sent as IAP_n.
	/// </summary>
	public enum EInAppPurchasesType
	{
		eCashCase = 100,
		eHandfulOfGold,
		ePileOfGold,
		eCaseOfGold,
		eBoxOfGold,
		eChestOfGold,
		eMountainOfGold,
		eStarterPack
	}
}
