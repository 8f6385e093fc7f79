using System.Collections.Generic;

namespace SaveSystem
{
    /// <summary>
    /// Where SaveDataManager keeps the tagged fields: PlayerPrefsWriter or LocalFileWriter.
    /// </summary>
    public interface IPersistanceWriter
    {
        void WriteToPersistance(HashSet<ReflectionEntry> dataToSave);

        void Flush();

        void ReadFromPersistance(ref HashSet<ReflectionEntry> dataToUpdate);
    }
}
