/*
 * Stores translated strings per language as serializable lists, rebuilds them into nested
 * dictionaries once Unity deserializes the asset, and looks a key up first in the device's system
 * language, then in the configured default language, then falls back to the caller's string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Not Applanga/Translation bundle")]
public class TranslationBundle : ScriptableObject, ISerializationCallbackReceiver {

    [Serializable]
    private class SerializableKeyValue
    {
        public string Key;
        public string Value;
    }

    [Serializable]
    private class DictTranslationSerialization
    {
        public SystemLanguage lang;
        public List<SerializableKeyValue> Translations;
    }
    
    [SerializeField]
    private List<DictTranslationSerialization> Languages;
    /// <summary>
    /// Not serialized; it is built only in OnAfterDeserialize from Languages and is null before
    /// that.
    /// </summary>
    private Dictionary<SystemLanguage, Dictionary<string, string>> QuickAccess;

    [SerializeField]
    private SystemLanguage _defaultLanguage;

    /// <summary>
    /// Nothing to write back, since Languages is the serialized source and QuickAccess is derived
    /// from it.
    /// </summary>
    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        QuickAccess = new Dictionary<SystemLanguage, Dictionary<string, string>>();
        foreach (var lang in Languages)
        {
            // If two entries share a language, the later one replaces the earlier dictionary
            // wholesale.
            QuickAccess[lang.lang] = new Dictionary<string, string>();

            foreach (var kv in lang.Translations)
            {
                // A repeated key keeps its last value.
                QuickAccess[lang.lang][kv.Key] = kv.Value;
            }
        }
    }

    public string GetString(string key, String _default)
    {
        string translation;
        Dictionary<string, string> langDictionary;
        
        //1: search for the string in current language
        //2: search for the string in default language
        //3: return provided default string

        if (QuickAccess.TryGetValue(Application.systemLanguage, out langDictionary) &&
            langDictionary.TryGetValue(key, out translation))
        {
            return translation;
        }

        // Example: system language French lacks the key but the English default has it, so the
        // English text is returned.
        if (QuickAccess.TryGetValue(_defaultLanguage, out langDictionary) &&
            langDictionary.TryGetValue(key, out translation))
        {
            return translation;
        }

        return _default;
    }
}
