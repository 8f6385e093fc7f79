// Stand-in for Fabric Answers analytics (Fabric.Answers): each call writes one log line with what it was given.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fabric.Answers
{
    /// <summary>
    /// No event leaves the device. Fabric Answers would send each event to its analytics service.
    /// </summary>
    public class Answers
    {
        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            Debug.Log("[Answers stand-in] LogCustom " + eventName + Describe(customAttributes));
        }

        public static void LogSignUp(string method = null, bool? success = null, Dictionary<string, object> customAttributes = null)
        {
            Debug.Log("[Answers stand-in] LogSignUp method=" + method + " success=" + success + Describe(customAttributes));
        }

        public static void LogPurchase(decimal? price = null, string currency = null, bool? success = null, string itemName = null,
            string itemType = null, string itemId = null, Dictionary<string, object> customAttributes = null)
        {
            Debug.Log("[Answers stand-in] LogPurchase price=" + price + " currency=" + currency + " success=" + success
                + " itemName=" + itemName + " itemType=" + itemType + " itemId=" + itemId + Describe(customAttributes));
        }

        static string Describe(Dictionary<string, object> attributes)
        {
            if (attributes == null || attributes.Count == 0)
            {
                return string.Empty;
            }
            return " {" + string.Join(", ", attributes.Select(a => a.Key + "=" + a.Value)) + "}";
        }
    }
}
