// Replacement for the GameSparks SDK's data wrappers (GSData, GSRequestData): a dictionary of JSON values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    /// <summary>
    /// A JSON object. Nested objects are held as GSData, arrays as List&lt;object&gt;, whole numbers as
    /// long, other numbers as double.
    /// </summary>
    public class GSData
    {
        private readonly IDictionary<string, object> _data;

        public GSData()
        {
            _data = new Dictionary<string, object>();
        }

        public GSData(IDictionary<string, object> data)
        {
            _data = data ?? new Dictionary<string, object>();
        }

        public IDictionary<string, object> BaseData { get { return _data; } }

        public string JSON { get { return JsonConvert.SerializeObject(ToPlain(this)); } }

        public bool ContainsKey(string key)
        {
            return _data.ContainsKey(key);
        }

        public string GetString(string key)
        {
            object value;
            if (!_data.TryGetValue(key, out value) || value == null)
                return null;
            return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public int? GetInt(string key)
        {
            double? value = GetNumber(key);
            return value.HasValue ? (int?)(int)value.Value : null;
        }

        public float? GetFloat(string key)
        {
            double? value = GetNumber(key);
            return value.HasValue ? (float?)(float)value.Value : null;
        }

        public GSData GetGSData(string key)
        {
            object value;
            _data.TryGetValue(key, out value);
            return value as GSData;
        }

        public List<GSData> GetGSDataList(string key)
        {
            object value;
            if (!_data.TryGetValue(key, out value) || !(value is IEnumerable) || value is string)
                return null;
            List<GSData> list = new List<GSData>();
            foreach (object entry in (IEnumerable)value)
            {
                list.Add(entry as GSData);
            }
            return list;
        }

        private double? GetNumber(string key)
        {
            object value;
            if (!_data.TryGetValue(key, out value) || value == null || value is bool)
                return null;
            if (value is IConvertible && !(value is string))
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            double parsed;
            if (value is string && double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                return parsed;
            return null;
        }

        public override string ToString()
        {
            return JSON;
        }

        #region JSON conversion
        /// <summary>Reads a JSON object into a GSData.</summary>
        public static GSData FromJson(string json)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            JToken token = JsonConvert.DeserializeObject<JToken>(json, settings);
            return FromToken(token) as GSData;
        }

        /// <summary>Turns a JSON token into GSData, List&lt;object&gt;, long, double, string, bool or null.</summary>
        private static object FromToken(JToken token)
        {
            if (token == null)
                return null;
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        dict[property.Name] = FromToken(property.Value);
                    }
                    return new GSData(dict);
                case JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(FromToken(item));
                    }
                    return list;
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return token.ToString();
            }
        }

        /// <summary>Turns GSData and lists back into plain dictionaries and lists for serialising.</summary>
        private static object ToPlain(object value)
        {
            GSData data = value as GSData;
            if (data != null)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> pair in data.BaseData)
                {
                    dict[pair.Key] = ToPlain(pair.Value);
                }
                return dict;
            }
            IDictionary<string, object> map = value as IDictionary<string, object>;
            if (map != null)
            {
                return ToPlain(new GSData(map));
            }
            if (value is IEnumerable && !(value is string))
            {
                List<object> list = new List<object>();
                foreach (object item in (IEnumerable)value)
                {
                    list.Add(ToPlain(item));
                }
                return list;
            }
            return value;
        }
        #endregion
    }

    /// <summary>The body of a request: a GSData that callers fill.</summary>
    public class GSRequestData : GSData
    {
        public GSRequestData AddString(string paramName, string value)
        {
            BaseData[paramName] = value;
            return this;
        }
    }
}
