/*
 * Fills a staff card shown as a gacha reward with its name, type, art, bonus texts and
 * rarity-tinted backgrounds. Its level progress counts the copies just granted. Init must run
 * before ShowFigurine, because Init stores the card that ShowFigurine reads.
 */
using StaffSystem;
using UnityEngine;
using UnityEngine.UI;

public class GachaStaffCardController : MonoBehaviour
{
    [Header("Character")]
    [SerializeField] private Text _characterNameText;
    [SerializeField] private Image _characterImage;
    [SerializeField] private Image _characterTypeImage;
    [SerializeField] private Text _characterTypeText;

    [Header("Status Info")]
    [SerializeField] private Text _energyInfoText;
    [SerializeField, Tooltip("Current Level")] private Text _levelText;
    [SerializeField, Tooltip("Current Duplicates/Needed duplicates")] private Text _levelInfoText;
    [SerializeField] private Slider _levelSlider;
    [SerializeField] private GameObject _lvlUpIcon;
    [SerializeField] private Image[] _customizedBackground;
    [SerializeField] private Transform _figurineHolder;
    [SerializeField] private Text _bonus1;
    [SerializeField] private Text _bonus2;
    [SerializeField] private Text _bonus3;

    private StaffMemberDatabase.StaffCard _staff;

    public void Init(StaffMemberDatabase.StaffCard staff, RosterItem rosterItem, int justGranted)
    {
        _staff = staff;

        // A card at or above the configured max level shows a full bar and never shows the
        // level-up icon.
        bool maxed = rosterItem.Level >= Singleton<GlobalConfigManager>.Instance.Staff.MaxStaffLevel;
        _characterNameText.text = staff.Name;
        _characterTypeText.text = staff.Type.ToString();
        _characterImage.sprite = staff.CardImage;
        _characterTypeImage.sprite = Singleton<StaffCardBuilder>.Instance.GetTypeIcon(staff.Type);
        int duplicatesNeeded = staff.DuplicatesToLevel(rosterItem.Level);
        // Adds this draw's copies to those already owned, so the progress shown is what the card
        // will have after collection.
        int duplicates = rosterItem.Duplicates + justGranted;

        if (maxed)
        {
            _levelInfoText.text = duplicates.ToString();
            _levelSlider.value = 1;
        }
        else
        {
            _levelInfoText.text = duplicates + "/" + duplicatesNeeded;
            // The float cast avoids integer division: 3 owned and 5 needed fill the slider to 0.6
            // rather than 0.
            _levelSlider.value = (float)duplicates / duplicatesNeeded;
        }
        _levelText.text = rosterItem.Level.ToString();

        // Shown once owned copies reach the requirement, e.g. 5 of 5, unless the card is maxed.
        _lvlUpIcon.SetActive(duplicates >= duplicatesNeeded && !maxed);

        _bonus1.text = string.Format("+{0}", _staff.HintsGranted);
        _bonus2.text = string.Format("x{0}", _staff.ScoreMultiplier);
        _bonus3.text = string.Format("{0}%", _staff.ReputationMultiplier);
        var rarityColor = Singleton<StaffCardBuilder>.Instance.GetRarityColor(staff.Rarity);

        foreach (var customBg in _customizedBackground)
        {
            customBg.color = rarityColor;
        }
    }

    public void ShowFigurine()
    {
        var obj = Instantiate(_staff.FigurinePrefab, _figurineHolder, false);

        // Puts the figurine on the card's layer so that cameras rendering the card also render it.
        obj.layer = gameObject.layer;
    }
}
