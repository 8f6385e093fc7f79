namespace AnalyticsSystem
{
	/// <summary>
	/// Autopsy censorship the player chose, sent as CENS_n.
	/// </summary>
	public enum ECensorshipLevel
	{
		eNormal = 100,
		eSkipped = 101
	}
}
