/*
 * Builds the initialization analytics event, which stamps only environment, build version and
 * device ID, reading nothing from the player profile or the manager flag.
 */
using Amazon.MobileAnalytics.MobileAnalyticsManager;

namespace AnalyticsSystem
{
	public class AnalyticsInitializationEvent : CustomEvent
	{
		public AnalyticsInitializationEvent(string eventType) : base(eventType)
		{
			AddGlobalAttribute("gat_envi", "PROD");
			AddGlobalAttribute("gat_build_version", UnityEngine.Application.version);
			AddGlobalAttribute("gat_device_id", UnityEngine.SystemInfo.deviceUniqueIdentifier);
		    PrintGlobalEvent();
		}
		
		private void PrintGlobalEvent()
		{
		}
	}
}
