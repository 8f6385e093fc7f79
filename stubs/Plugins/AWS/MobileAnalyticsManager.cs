// Stand-in for AWS Mobile Analytics (Amazon.MobileAnalytics.MobileAnalyticsManager): sessions and recorded events are written to the log, nothing is sent.
using System.Collections.Generic;
using System.Linq;
using Amazon.Runtime;
using UnityEngine;

namespace Amazon.MobileAnalytics.MobileAnalyticsManager
{
    public interface IEvent
    {
    }

    /// <summary>
    /// An event with string attributes and number metrics. Global attributes and metrics are kept
    /// for every later event, as the SDK does.
    /// </summary>
    public class CustomEvent : IEvent
    {
        static readonly Dictionary<string, string> s_globalAttributes = new Dictionary<string, string>();
        static readonly Dictionary<string, double> s_globalMetrics = new Dictionary<string, double>();

        readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();
        readonly Dictionary<string, double> _metrics = new Dictionary<string, double>();

        public CustomEvent(string eventType)
        {
            EventType = eventType;
        }

        public string EventType { get; private set; }

        public void AddAttribute(string attributeName, string attributeValue)
        {
            _attributes[attributeName] = attributeValue;
        }

        public void AddMetric(string metricName, double metricValue)
        {
            _metrics[metricName] = metricValue;
        }

        public void AddGlobalAttribute(string attributeName, string attributeValue)
        {
            s_globalAttributes[attributeName] = attributeValue;
        }

        public void AddGlobalMetric(string metricName, double metricValue)
        {
            s_globalMetrics[metricName] = metricValue;
        }

        /// <summary>The global attributes with this event's own on top.</summary>
        public IDictionary<string, string> AllAttributes
        {
            get { return Merged(s_globalAttributes, _attributes); }
        }

        /// <summary>The global metrics with this event's own on top.</summary>
        public IDictionary<string, double> AllMetrics
        {
            get { return Merged(s_globalMetrics, _metrics); }
        }

        static Dictionary<string, TValue> Merged<TValue>(Dictionary<string, TValue> global, Dictionary<string, TValue> own)
        {
            Dictionary<string, TValue> all = new Dictionary<string, TValue>(global);
            foreach (KeyValuePair<string, TValue> pair in own)
            {
                all[pair.Key] = pair.Value;
            }
            return all;
        }
    }

    public class MobileAnalyticsManagerConfig
    {
        public bool AllowUseDataNetwork { get; set; }
        public float DBWarningThreshold { get; set; }
        public long MaxDBSize { get; set; }
        public long MaxRequestSize { get; set; }
        public int SessionTimeout { get; set; }
    }

    public class MobileAnalyticsManager
    {
        static readonly Dictionary<string, MobileAnalyticsManager> s_instances = new Dictionary<string, MobileAnalyticsManager>();

        readonly string _appId;

        MobileAnalyticsManager(string appId)
        {
            _appId = appId;
        }

        /// <summary>
        /// Unlike the SDK, which uses the credentials and this config to sign requests and manage
        /// its local event store, this stub ignores the credentials and only logs the config.
        /// </summary>
        public static MobileAnalyticsManager GetOrCreateInstance(string appID, AWSCredentials credentials, RegionEndpoint regionEndpoint,
            MobileAnalyticsManagerConfig maConfig)
        {
            MobileAnalyticsManager manager;
            if (!s_instances.TryGetValue(appID, out manager))
            {
                manager = new MobileAnalyticsManager(appID);
                s_instances[appID] = manager;
            }
            Debug.Log("[AWS stand-in] MobileAnalyticsManager.GetOrCreateInstance app=" + appID + " region=" + regionEndpoint
                + (maConfig != null
                    ? " allowDataNetwork=" + maConfig.AllowUseDataNetwork + " dbWarning=" + maConfig.DBWarningThreshold
                      + " maxDB=" + maConfig.MaxDBSize + " maxRequest=" + maConfig.MaxRequestSize + " sessionTimeout=" + maConfig.SessionTimeout
                    : string.Empty));
            return manager;
        }

        /// <summary>
        /// This stub only logs the event with its merged attributes and metrics, while the SDK
        /// queues it for delivery to the Mobile Analytics service.
        /// </summary>
        public void RecordEvent(IEvent theEvent)
        {
            CustomEvent custom = theEvent as CustomEvent;
            if (custom == null)
            {
                Debug.Log("[AWS stand-in] RecordEvent app=" + _appId + " " + theEvent);
                return;
            }

            Debug.Log("[AWS stand-in] RecordEvent app=" + _appId + " " + custom.EventType
                + " attributes " + Describe(custom.AllAttributes) + " metrics " + Describe(custom.AllMetrics));
        }

        static string Describe<TValue>(IDictionary<string, TValue> values)
        {
            return "{" + string.Join(", ", values.Select(v => v.Key + "=" + v.Value)) + "}";
        }

        /// <summary>
        /// This stub only logs the pause, while the SDK also records the session change itself.
        /// </summary>
        public void PauseSession()
        {
            Debug.Log("[AWS stand-in] PauseSession app=" + _appId);
        }

        public void ResumeSession()
        {
            Debug.Log("[AWS stand-in] ResumeSession app=" + _appId);
        }
    }
}
