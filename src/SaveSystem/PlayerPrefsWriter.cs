/*
 * Stores each saved field in Unity PlayerPrefs as an indented JSON string under the entry's key,
 * then reads the strings back into the fields. WriteToPersistance only sets values, and Flush
 * calls PlayerPrefs.Save to commit them to disk.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SaveSystem
{
    public class PlayerPrefsWriter : IPersistanceWriter
    {
        public PlayerPrefsWriter()
        {
        }

        public void WriteToPersistance(HashSet<ReflectionEntry> dataToSave)
        {
            string debug = "<color=green>Saved Data</color>";

            foreach (ReflectionEntry entry in dataToSave)
            {
                string tag = entry.DictionaryKey;
                string json = JsonConvert.SerializeObject(entry.GetFieldValue(), Formatting.Indented);
                PlayerPrefs.SetString(tag, json);
            }
        }

        public void Flush()
        {
            PlayerPrefs.Save();
        }

        public void ReadFromPersistance(ref HashSet<ReflectionEntry> dataToUpdate)
        {
            string debug = "<color=yellow>Loaded Data</color>";

            foreach (ReflectionEntry entry in dataToUpdate)
            {
                string key = entry.DictionaryKey;
                // The field's current value, serialized, is the default, so a key that was never
                // saved deserializes back to the same value and the field is left as it was.
                string defaultValue = JsonConvert.SerializeObject(entry.GetFieldValue(), Formatting.Indented);
                string json = PlayerPrefs.GetString(key, defaultValue);
                // With no target type, Json.NET returns a long for whole numbers, a double for
                // decimals, or a JObject or JArray for objects and lists. For example, a stored 5
                // comes back as long 5, and SetFieldValue turns it into the field's int.
                var value = JsonConvert.DeserializeObject(json);

                //I don't know why but jArray and jObject come back from the JSONConvert - need to deserialize again
                if (value != null && (value.GetType() == typeof(JArray) || value.GetType() == typeof(JObject)))
                {
                    // Re-parses using the field's current runtime type (its declared type while null).
                    value = JsonConvert.DeserializeObject(value.ToString(), entry.GetValueType());
                }
                entry.SetFieldValue(value);
            }
        }
    }
}
