namespace AnalyticsSystem
{
	/// <summary>
	/// Tutorial funnel steps. eNone (0) is the unset value that callers test for. Step n is 99 + n,
	/// so the first step is FUNN_100, the funnel only starts at eStep1 (the manager ignores other
	/// steps while its last step is below 100), and "step + 1" is the next step.
	/// </summary>
	public enum EFTUEFunnelStep
	{
		eNone = 0,
		eStep1 = 100,
		eStep2 = 101,
		eStep3 = 102,
		eStep5 = 104,
		eStep15 = 114,
		eStep16 = 115,
		eStep17 = 116,
		eStep22 = 121,
		eStep26 = 125,
		eStep27 = 126,
		eStep41 = 140,
		eStep42 = 141,
		eStep43 = 142,
		eStep44 = 143,
		eStep45 = 144,
		eStep46 = 145
	}
}
