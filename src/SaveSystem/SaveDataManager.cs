/*
 * Collects every SaveData field on the MonoBehaviours found when Start runs. Each one is wrapped
 * in a ReflectionEntry keyed by the owner's type name plus the field name, and the set goes to an
 * IPersistanceWriter for Save, Load and Flush. PartialSave only queues an owner or one of its
 * fields by name. LateUpdate then writes the queue and adds those entries to the tracked set.
 * Entries compare by key alone, so only the first instance of a type added to a set is kept. Every
 * other method relies on Start having set up the field set and the writer.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SaveSystem
{
    public class SaveDataManager : Singleton<SaveDataManager>
    {
        private HashSet<ReflectionEntry> _taggedFields;
        private IPersistanceWriter _persistanceWriter;
        /// <summary>
        /// Gets public and non-public fields, both instance and static. With these flags, GetFields
        /// does not return private fields declared on base classes, so those are not collected.
        /// </summary>
        private static readonly BindingFlags c_savedDataVisibilityModifiers = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Pending partial saves for each owner. A null list means every tagged field of that
        /// owner, and a list names single fields.
        /// </summary>
        private Dictionary<object, System.Collections.Generic.List<string>> _partialSaves = new Dictionary<object, System.Collections.Generic.List<string>>();

        public SaveDataManager()
        {
        }

        void Start()
        {
            _taggedFields = FindTaggedFields();
            // PlayerPrefsWriter is the default writer, and SetPersistanceWriter can replace it
            // after Start.
            _persistanceWriter = new PlayerPrefsWriter();
        }

        HashSet<ReflectionEntry> FindTaggedFields()
        {
            HashSet<ReflectionEntry> fields = new HashSet<ReflectionEntry>(new ReflectionEntryComparer());

            // FindObjectsOfType returns only active objects, so fields on inactive ones are not
            // tracked until a partial save or load adds them.
            MonoBehaviour[] sceneObjects = FindObjectsOfType<MonoBehaviour>();

            foreach (MonoBehaviour sceneObject in sceneObjects)
            {
                fields.UnionWith(GetTaggedListFromObject(sceneObject));
            }

            return fields;
        }

        HashSet<ReflectionEntry> GetTaggedListFromObject(object owner)
        {
            HashSet<ReflectionEntry> tags = new HashSet<ReflectionEntry>(new ReflectionEntryComparer());

            System.Type type = owner.GetType();
            FieldInfo[] fieldInfos = type.GetFields(c_savedDataVisibilityModifiers);
            for (int i = 0; i < fieldInfos.Length; ++i)
            {
                SaveDataAttribute saveDataAttribute = System.Attribute.GetCustomAttribute(fieldInfos[i], typeof(SaveDataAttribute)) as SaveDataAttribute;
                if (saveDataAttribute != null)
                {
                    tags.Add(new ReflectionEntry(fieldInfos[i], owner));
                }
            }

            return tags;
        }

        public void SetPersistanceWriter(IPersistanceWriter writer)
        {
            _persistanceWriter = writer;
        }

        [ContextMenu("Save")]
        public void Save()
        {
            _persistanceWriter.WriteToPersistance(_taggedFields);
        }

        /// <summary>
        /// Queuing the whole owner drops any field list queued for it this frame. Later field-level
        /// calls leave it whole, because they skip a null list.
        /// </summary>
        public void PartialSave(object owner)
        {
            if (_partialSaves.ContainsKey(owner))
            {
                _partialSaves[owner] = null;                
            }
            else
            {
                _partialSaves.Add(owner, null);
            }
        }

        void PartialInternalSave(object owner)
        {
            HashSet<ReflectionEntry> fields = GetTaggedListFromObject(owner);
            _taggedFields.UnionWith(fields);
            _persistanceWriter.WriteToPersistance(fields);
        }

        /// <summary>
        /// A name is queued once per frame, so two calls naming the same field before LateUpdate
        /// lead to one write.
        /// </summary>
        public void PartialSave(object owner, string changedObjectName)
        {
            if (_partialSaves.ContainsKey(owner))
            {
                var list = _partialSaves[owner];
                if (list != null && !list.Contains(changedObjectName)) list.Add(changedObjectName);
            }
            else
            {
                var list = new List<string>();
                list.Add(changedObjectName);
                _partialSaves.Add(owner, list);
            }
        }

        /// <summary>
        /// Looks the field up by name without checking for SaveDataAttribute, so any field with
        /// that name is written and tracked. A name the type does not have is skipped.
        /// </summary>
        void PartialInternalSave(object owner, string changedObjectName)
        {
            HashSet<ReflectionEntry> toSave = new HashSet<ReflectionEntry>(new ReflectionEntryComparer());

            System.Type type = owner.GetType();
            FieldInfo fieldInfo = type.GetField(changedObjectName, c_savedDataVisibilityModifiers);
            if (fieldInfo == null) return;

            toSave.Add(new ReflectionEntry(fieldInfo, owner));

            _taggedFields.UnionWith(toSave);
            _persistanceWriter.WriteToPersistance(toSave);
        }

        /// <summary>
        /// Runs after every Update, so all PartialSave calls made in one frame are written together
        /// at the end of it.
        /// </summary>
        void LateUpdate()
        {
            if (_partialSaves.Count>0)
            {
                // Each owner or field is a separate writer call.
                foreach(var pair in _partialSaves)
                {
                    if (pair.Value == null)
                    {
                        PartialInternalSave(pair.Key);
                    }
                    else
                    {
                        var list = pair.Value;
                        for (int i=0;i< list.Count;i++)
                        {
                            PartialInternalSave(pair.Key, list[i]);
                        }
                    }
                }

                _partialSaves.Clear();
            }
        }

        [ContextMenu("Flush")]
        public void Flush()
        {
            _persistanceWriter.Flush();
        }

        [ContextMenu("Load")]
        public void Load()
        {
            // Entries that have no stored value keep their current value and are still saved.
            _persistanceWriter.ReadFromPersistance(ref _taggedFields);
        }

        /// <summary>
        /// Reads only this owner's tagged fields and then tracks them. Because the set keeps the
        /// first entry for each key, an entry already tracked for another instance of the same type
        /// stays, and full saves keep writing that instance's value.
        /// </summary>
        public void PartialLoad(object owner)
        {
            HashSet<ReflectionEntry> fields = GetTaggedListFromObject(owner);

            _persistanceWriter.ReadFromPersistance(ref fields);

            _taggedFields.UnionWith(fields);
        }
    }

    /// <summary>
    /// Binds one FieldInfo to one owner. The key uses the owner's runtime type, so the field
    /// integer on SavingTest gives the key "SavingTest.integer".
    /// </summary>
    public class ReflectionEntry
    {
        public string DictionaryKey { get; private set; }

        FieldInfo field;
        object owner;

        public ReflectionEntry(FieldInfo f, object o)
        {
            this.field = f;
            this.owner = o;
            DictionaryKey = owner.GetType().FullName + "." + field.Name;
        }

        public object GetFieldValue()
        {
            return field.GetValue(owner);
        }

        /// <summary>
        /// The type of the field's current value, or the field's declared type while it is null.
        /// </summary>
        public System.Type GetValueType()
        {
            object value = GetFieldValue();
            return value != null ? value.GetType() : field.FieldType;
        }

        public void SetFieldValue(object v)
        {
            // Nullable<T> is converted to T, since Convert.ChangeType cannot target Nullable. A
            // value of the exact type passes unchanged, and e.g. a long 5 becomes an int 5, or the
            // enum member 5. Null passes as it is, for reference and nullable types.
            System.Type type = IsNullableType() ? System.Nullable.GetUnderlyingType(field.FieldType) : field.FieldType;
            v = v == null ? null : type.IsEnum ? System.Enum.ToObject(type, v) : System.Convert.ChangeType(v, type);

            field.SetValue(owner, v);
        }

        /// <summary>
        /// True only for Nullable&lt;T&gt; value types such as int?, never for reference types.
        /// </summary>
        bool IsNullableType()
        {
            return field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition().Equals(typeof(System.Nullable<>));
        }
    }

    internal class ReflectionEntryComparer : IEqualityComparer<ReflectionEntry>
    {
        public ReflectionEntryComparer()
        {
        }

        public bool Equals(ReflectionEntry e1, ReflectionEntry e2)
        {
            return (e1.DictionaryKey == e2.DictionaryKey);
        }

        public int GetHashCode(ReflectionEntry e)
        {
            return e.DictionaryKey.GetHashCode();
        }
    }
}
