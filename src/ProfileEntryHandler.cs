/*
 * Fills one profile entry row with its icon, localized text and a type icon, and can tint the text
 * with the highlight color.
 */
using UnityEngine;
using UnityEngine.UI;
using ApplangaSDK.Unity;

public class ProfileEntryHandler : MonoBehaviour
{
    [SerializeField]
    private Image _clueImage;
    [SerializeField]
    private Image[] _clueTypeIcons;
    [SerializeField]
    private Text _entryText;
    [SerializeField]
    private Color _highlightedTextColor = Color.green;

    public void ConfigEntry(ProfileEntry info, bool highlight)
    {
        // The entry type value minus one indexes _clueTypeIcons, so type value 0 shows no type
        // icon and value 1 shows the first icon.
        int pos = (int)info.Type - 1;
        _clueImage.sprite = info.Icon;
        if(pos >= 0)
            _clueTypeIcons[pos].gameObject.SetActive(true);
        _entryText.text = Applanga.GetString(info.LocKey, info.LocKey);
        if (highlight)
            _entryText.color = _highlightedTextColor;
    }
}
