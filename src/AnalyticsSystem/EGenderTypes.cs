namespace AnalyticsSystem
{
	/// <summary>
	/// Gender chosen on player identification. The values are the IDs of the form's toggles, and
	/// analytics sends them as they are.
	/// </summary>
	public enum EGenderTypes
	{
	}
}
