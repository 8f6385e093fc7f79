namespace AnalyticsSystem
{
	/// <summary>
	/// Where safety points came from, sent as SASO_n.
	/// </summary>
	public enum ESafetyPointsSources
	{
		ePartnerReward = 100,
		eAssignmentReward,
		eConsultingReward,
		eStaffUpgradeReward
	}
}
