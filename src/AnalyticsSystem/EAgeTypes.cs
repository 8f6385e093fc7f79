namespace AnalyticsSystem
{
	/// <summary>
	/// Age range chosen on player identification. The values are the IDs of the form's toggles,
	/// and analytics sends them as they are.
	/// </summary>
	public enum EAgeTypes
	{
	}
}
