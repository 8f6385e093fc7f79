using Amazon.MobileAnalytics.MobileAnalyticsManager;

namespace AnalyticsSystem
{
	/// <summary>
	/// Debug text of any analytics event, start-up events included: one line per attribute, then
	/// one per metric.
	/// </summary>
	public static class CustomEventExtensions
	{
		public static string PrintEventDebug(this CustomEvent customEvent)
		{
			var debugText = string.Empty;
			foreach (var item in customEvent.AllAttributes)
			{
				debugText += $"Attr: {item.Key} -> {item.Value}\n";
			}

			foreach (var item in customEvent.AllMetrics)
			{
				debugText += $"Metric: {item.Key} -> {item.Value}\n";
			}

			return debugText;
		}
	}
}
