namespace AnalyticsSystem
{
	/// <summary>
	/// What gold was spent on, sent as GOLD_n. eNone is not reported. INVALID and Undefined fill the
	/// gold slot of a spend paid in cash, where it is never read. USE_GOLD_380 carries its ID in
	/// its name.
	/// </summary>
	public enum EGoldProductPurchasable
	{
		INVALID = -2,
		Undefined = -1,
		eNone = 0,
		ePremiumPack = 100,
		eMegaPack,
		ePlayerRecharge,
		eStaffRecharge,
		eRushStaffUpgrade,
		eRushAssignmentCase,
		eRushPoliceStation,
		eRushDepartment_Hard,
		eUnlockDepartmentUpgrade_Hard,
		USE_GOLD_380 = 380
	}
}
