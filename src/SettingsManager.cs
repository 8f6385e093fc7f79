/*
 * Holds player settings that persist through SaveDataManager. Each property setter stores the
 * value and at once requests a partial save of this object, and the backing fields are marked
 * SaveData.
 */
using UnityEngine;


public class SettingsManager : Singleton<SettingsManager>
{
    #region Public Properties

    public bool SkipAutopsies
    {
        get
        {
            return _skipAutopsies;
        }

        set
        {
            _skipAutopsies = value;
            // The save runs on every set, even when the value is unchanged.
            Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(this);
        }
    }

    public bool AskedOptOut
    {
        get
        {
            return _askedOptOut;
        }

        set
        {
            _askedOptOut = value;
            Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(this);
        }
    }

    public int AcceptanceTimes
    {
        get
        {
            return _acceptanceTimes;
        }

        set
        {
            _acceptanceTimes = value;
            // Unlike the other setters, this one also passes the field name to PartialSave.
            Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(this,"_acceptanceTimes");
        }
    }
    #region Private Variables

    [SaveSystem.SaveData]
    bool _skipAutopsies;

    [SaveSystem.SaveData]
    bool _askedOptOut;

    [SaveSystem.SaveData]
    int _acceptanceTimes;

    #endregion

    #endregion
}
