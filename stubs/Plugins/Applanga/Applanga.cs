// Replacement for the Applanga localization SDK (ApplangaSDK.Unity): there is no string table here, so every lookup answers its default text.
using System.Collections.Generic;

namespace ApplangaSDK.Unity
{
    public static class Applanga
    {
        /// <summary>Always true: nothing has to be fetched before strings can be asked for.</summary>
        public static bool Initialized
        {
            get { return true; }
        }

        /// <summary>No default given: the key itself comes back.</summary>
        public static string GetString(string key)
        {
            return key;
        }

        public static string GetString(string key, string defaultValue)
        {
            return defaultValue ?? key;
        }

        /// <summary>The default text with its {0}-style placeholders filled from <paramref name="args"/>.</summary>
        public static string GetString(string key, string defaultValue, params object[] args)
        {
            string text = defaultValue ?? key;
            if (text == null || args == null || args.Length == 0)
            {
                return text;
            }

            try
            {
                return string.Format(text, args);
            }
            catch (System.FormatException)
            {
                return text;
            }
        }

        /// <summary>The default text with each %{name} replaced by its value in <paramref name="args"/>.</summary>
        public static string GetString(string key, string defaultValue, Dictionary<string, string> args)
        {
            string text = defaultValue ?? key;
            if (text == null || args == null)
            {
                return text;
            }

            foreach (KeyValuePair<string, string> arg in args)
            {
                text = text.Replace("%{" + arg.Key + "}", arg.Value);
            }
            return text;
        }
    }
}
