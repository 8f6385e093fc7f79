namespace AnalyticsSystem
{
	/// <summary>
	/// What cash was spent on, sent as CASH_n. eNone is not reported. INVALID and Undefined fill the
	/// cash slot of a spend paid in gold, where it is never read. USE_CASH_370 carries its ID in
	/// its name.
	/// </summary>
	public enum ECashProductPurchasable
	{
		INVALID = -2,
		Undefined = -1,
		eNone = 0,
		eMegaPack = 100,
		eSpecialPack,
		eFacilityUpgraded,
		eStaffUpgrade,
		eRushDepartment_Soft,
		eUnlockDepartmentUpgrade_Soft,
		USE_CASH_370 = 370
	}
}
