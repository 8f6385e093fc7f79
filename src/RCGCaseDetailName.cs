/*
 * Builds the case title shown on the board by putting a number derived from the case code into a
 * localized format string, and stores the result on the node handler as its case name key.
 */
using UnityEngine;
using UnityEngine.UI;

public class RCGCaseDetailName : Singleton<RCGCaseDetailName>
{
    [SerializeField]
    private Text _caseLabelName;
    [SerializeField]
    private string _applangaKeyCaseNameFormat;
    [SerializeField]
    private string _randomCaseNameFormat;
    
    private RCGCaseBoardNodesHandler _handler;
    private string _caseName;
    private string _formattedCaseName;

    public void Initialize()
    {
        // The explicit cast requires the registered handler to be an RCGCaseBoardNodesHandler.
        _handler = (RCGCaseBoardNodesHandler) Singleton<CaseBoardNodesHandler>.Instance;
        _caseName = _handler.caseCode;

        if (!string.IsNullOrEmpty(_applangaKeyCaseNameFormat))
        {
            // The localized format replaces the serialized one, and the serialized format is
            // passed in as the fallback.
            _randomCaseNameFormat = ApplangaSDK.Unity.Applanga.GetString(_applangaKeyCaseNameFormat, _randomCaseNameFormat);
        }

        _formattedCaseName = GetFormattedName(_randomCaseNameFormat, _caseName);

        _handler.caseNameKey = _formattedCaseName;
        _caseLabelName.text = _formattedCaseName;
    }

    public static string GetFormattedName(string randomCaseNameFormat, string caseName)
    {
        // The {0} placeholder receives the absolute hash of the case code; for example, "Case {0}"
        // with a hash of -1234 gives "Case 1234".
        return string.Format(randomCaseNameFormat, Mathf.Abs(caseName.GetHashCode()));
    }

    public string GetCaseName()
    {
        return _formattedCaseName;
    }
}
