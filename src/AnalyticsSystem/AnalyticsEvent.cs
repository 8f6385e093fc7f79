/*
 * Builds analytics events on top of the Amazon Mobile Analytics CustomEvent, stamping global
 * attributes and metrics about the build, device, player and current district only while the
 * manager's global-parameter flag is set, then clearing that flag. The extended constructor adds
 * per-event attributes and metrics after that step, and the text and dictionary helpers read them
 * back.
 */
using System.Collections.Generic;
using Amazon.MobileAnalytics.MobileAnalyticsManager;

namespace AnalyticsSystem
{
	public class AnalyticsEvent : CustomEvent
	{
		public const string c_enviroment = "PROD";

		public AnalyticsEvent(string eventType) : base(eventType)
		{
			// When the flag is false the global step is skipped entirely, so the profile and
			// district data are not read at all.
			if (!AnalyticsManager.Instance.GlobalParameterModified) return;
			var districtdata = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();
			AddGlobalAttribute("gat_envi", c_enviroment);
			AddGlobalAttribute("gat_uid", GameSparksManager.Instance.UserID);
            AddGlobalAttribute("gat_country", GameSparksManager.Instance.Country);
			AddGlobalAttribute("gat_build_version", UnityEngine.Application.version);
			AddGlobalAttribute("gat_device_id", UnityEngine.SystemInfo.deviceUniqueIdentifier);
			// Goes through the string overload, which gives the int overload's ID ("D0" is "DIST_100").
			AddGlobalAttribute("gat_district_id", AnalyticsIDs.GetDistrictID(districtdata.DistrictID));
			AddGlobalMetric("gme_reputation_rank", Singleton<PlayerProfile>.Instance.ReputationLevel);
			// Tier and rank are sent one higher than stored, so a stored tier of 0 goes out as 1.
			AddGlobalMetric("gme_safety_tier", districtdata.SafetyTier + 1);
			AddGlobalMetric("gme_safety_rank", districtdata.SafetyRank + 1);
			AddGlobalMetric("gme_gold_wallet", Singleton<PlayerProfile>.Instance.HardC);
			AddGlobalMetric("gme_cash_wallet", Singleton<PlayerProfile>.Instance.SoftC);
		    PrintGlobalEvent();
			// Clearing the flag here means only the first event built after the flag is set again
			// adds the globals.
			AnalyticsManager.Instance.GlobalParameterModified = false;
		}

		/// <summary>
		/// Chaining to the first constructor runs the global step before the per-event entries are
		/// added; null dictionaries throw in these loops.
		/// </summary>
		public AnalyticsEvent(string eventType, IDictionary<string, string> attributes, IDictionary<string, double> metrics) : this(eventType)
		{
			foreach (var item in attributes)
			{
				AddAttribute(item.Key, item.Value);
			}

			foreach (var item in metrics)
			{
				AddMetric(item.Key, item.Value);
			}
		}

		public override string ToString()
		{
			var debugText = string.Empty;
			foreach (var item in AllAttributes)
			{
				debugText += $"Attr: {item.Key} -> {item.Value}\n";
			}

			foreach (var item in AllMetrics)
			{
				debugText += $"Metric: {item.Key} -> {item.Value}\n";
			}

			return debugText;
		}

		/// <summary>
		/// Copies attributes only; metrics are not included.
		/// </summary>
		public Dictionary<string, object> GetCustomAttributes()
		{
			var dict = new Dictionary<string, object>();
			foreach (var item in AllAttributes)
			{
				dict.Add(item.Key, item.Value);
			}

			return dict;
		}
		
		private void PrintGlobalEvent()
		{
		}
	}
}
