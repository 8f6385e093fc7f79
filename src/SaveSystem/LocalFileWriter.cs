using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;

namespace SaveSystem
{
    /// <summary>
    /// Stores each entry as one "key;json" line in a single text file.
    /// </summary>
    public class LocalFileWriter : IPersistanceWriter
    {
        private string _filePathAndName;

        public LocalFileWriter(string path)
        {
            _filePathAndName = path;
        }
        
        public void WriteToPersistance(HashSet<ReflectionEntry> dataToSave)
        {
            string debug = "<color=green>Saved Data to file \"" + _filePathAndName + "\":</color>";

            // StreamWriter with a path overwrites the file, so the lines of the entries not passed
            // in this call are read first and written back.
            List<string> keptLines = new List<string>();
            if (File.Exists(_filePathAndName))
            {
                HashSet<string> keys = new HashSet<string>(dataToSave.Select(e => e.DictionaryKey));
                keptLines.AddRange(File.ReadAllLines(_filePathAndName).Where(l => !keys.Contains(l.Split(new char[] { ';' }, 2)[0])));
            }

            using (var sw = new StreamWriter(_filePathAndName))
            {
                foreach (string line in keptLines)
                {
                    sw.WriteLine(line);
                }
                foreach (var entry in dataToSave)
                {
                    string tag = entry.DictionaryKey;
                    string json = JsonConvert.SerializeObject(entry.GetFieldValue());
                    sw.WriteLine(tag + ";" + json);
                }
            }
        }

        /// <summary>
        /// Nothing to flush, because each write closes the file when it finishes.
        /// </summary>
        public void Flush()
        {

        }

        public void ReadFromPersistance(ref HashSet<ReflectionEntry> dataToUpdate) 
        {
            string debug = "<color=yellow>Loaded Data</color>";

            Dictionary<string, object> dict = new Dictionary<string, object>();

            // Before the first save there is no file, and every entry keeps its current value.
            if (!File.Exists(_filePathAndName))
            {
                return;
            }

            using (var sr = new StreamReader(_filePathAndName))
            {
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // Splits at the first ';' only, since the JSON may contain semicolons. Every
                    // line needs a ';'.
                    string[] entry = line.Split(new char[] { ';' }, 2);
                    // For a duplicate key the first line wins and later ones are ignored.
                    if (dict.ContainsKey(entry[0]))
                    {
                        continue;
                    }
                    dict.Add(entry[0], JsonConvert.DeserializeObject(entry[1]));
                }
            }

            foreach (ReflectionEntry entry in dataToUpdate)
            {
                string key = entry.DictionaryKey;

                // An entry with no stored line keeps its current value and stays in the caller's
                // set, so later full saves still write it.
                if (!dict.ContainsKey(key))
                {
                    continue;
                }

                object value = dict[key];

                //I don't know why but jArray and jObject come back from the JSONConvert - need to deserialize again
                if (value == null || (value.GetType() != typeof(JArray) && value.GetType() != typeof(JObject)))
                {
                    // Plain JSON values come back as long, double, string or bool. SetFieldValue
                    // converts them to the field type.
                    entry.SetFieldValue(value);
                }
                else
                {
                    // Re-parses using the field's current runtime type (its declared type while null).
                    entry.SetFieldValue(JsonConvert.DeserializeObject(value.ToString(), entry.GetValueType()));
                }

            }
        }
    }
}
