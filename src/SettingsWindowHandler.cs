/*
 * Settings window whose UI lives in its first child. Each show copies the SettingsManager and
 * MAAudioManager flags into the toggles, and the toggle handlers write them back. Every toggle is
 * the inverse of its stored skip or mute flag. It also shows the version and player ID, a credits
 * popup and achievements, and opens a support mail link.
 */
using ApplangaSDK.Unity;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindowHandler : MonoBehaviour, IWindowHandler
{
    [Header("Options")]
    [SerializeField]
    private Toggle _showAutopsiesToggle;
    [SerializeField]
    private Toggle _musicToggle;
    [SerializeField]
    private Toggle _sfxToggle;

    [Header("Info")]
    [SerializeField]
    private Text _gameVersion;
    [SerializeField]
    private Text _playerID;
    [SerializeField]
    private GameObject _creditsPopup;

    [Header("Credits")]
    [SerializeField]
    private GameObjectLocalizationHandler _creditsLogoLocalizationHandler;

    GameObject _root;

    /// <summary>
    /// Caches the root before HideWindow, which needs it.
    /// </summary>
    void Awake()
    {
        _root = transform.GetChild(0).gameObject;
        HideWindow();
    }

    public void ShowWindow(params object[] args)
    {
        _root.SetActive(true);
        RefreshWindow();
        DistrictSceneController.RegisterWindowHandler(this);
    }

    public void HideWindow()
    {
        _root.SetActive(false);
        DistrictSceneController.UnregisterWindowHandler(this);
    }

    private void RefreshWindow()
    {
        this._showAutopsiesToggle.isOn = !SettingsManager.Instance.SkipAutopsies;
        this._musicToggle.isOn = !MAAudioManager.Instance.MuteMusic;
        this._sfxToggle.isOn = !MAAudioManager.Instance.MuteSFX;

        this._gameVersion.text = Application.version;
        this._playerID.text = GameSparksManager.Instance.UserID;
    }

    public void ToggleAutopsies()
    {
        // Showing autopsies clears SkipAutopsies and sets AcceptanceTimes to 2; hiding them sets
        // it to 0.
        SettingsManager.Instance.SkipAutopsies = !this._showAutopsiesToggle.isOn;
        SettingsManager.Instance.AcceptanceTimes = this._showAutopsiesToggle.isOn ? 2 : 0;
    }

    public void ToggleMusic()
    {
        MAAudioManager.Instance.MuteMusic = !this._musicToggle.isOn;
    }

    public void ToggleSFX()
    {
        MAAudioManager.Instance.MuteSFX = !this._sfxToggle.isOn;
    }

    /// <summary>
    /// Localizes the credits logo only when opening, and only if a handler is assigned.
    /// </summary>
    public void ShowCredits(bool show)
    {
        if (show && this._creditsLogoLocalizationHandler != null)
        {
            _creditsLogoLocalizationHandler.DoObjectLocalization();
        }
        this._creditsPopup.SetActive(show);
    }

    public void ShowAchievements()
    {
        SocialManager.Instance.showAchievements();
    }

    public void ReportIssue()
    {
        string email = "support@studio.example";
        // Placeholders: the current time in UTC, user ID, platform name and app version.
        string subject = "[{0}][{1}][{2}][{3}] ALERT";
        subject = string.Format(subject, new object[] { TimeManagement.TimeManager.Instance.GetCurrentTime().ToUniversalTime(),
            GameSparksManager.Instance.UserID.ToString(), AssetBundles.Utility.GetPlatformName(), Application.version });

        string mailto = "mailto:" + email + "?subject=" + EscapeUrl(subject);

        Application.OpenURL(mailto);
    }

    /// <summary>
    /// EscapeURL turns spaces into "+" and encodes literal plus signs as %2B, so this replace
    /// changes only spaces, e.g. "a b" -&gt; "a+b" -&gt; "a%20b".
    /// </summary>
    private string EscapeUrl(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
