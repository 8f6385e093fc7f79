using SocialImplementation;

/// <summary>
/// Front for the platform social service; always built with the Android implementation.
/// </summary>
public class SocialManager : Singleton<SocialManager>
{
    /// <summary>
    /// This flag tells us if the user saw (at least once) google play sign in screen
    /// Note: this flag does not tell whether the user is logged in (use UnityEngine.Social.localUser.authenticated for that)
    /// Note: we use this flag to know if we should throw the sign in screen as soon as the app opens (because the user
    /// has no google play games account linked) or if we should simply do a silent login and let the user log in
    /// deliberately in his/her own time.
    /// </summary>
    [SaveSystem.SaveData]
    private bool _socialSignInShown;

    private SocialImplementation.SocialInterface activeSocialManager;


    public void Init()
    {
        activeSocialManager = new AndroidSocialManager();

        activeSocialManager.init();
    }

    #region Public Methods

    public void login()
    {
        bool isAuthenticated = activeSocialManager.isAuthenticated();
        // We try to authenticate the user silently on startup so that
        // granted achievements are sent even if the user does not log in
        // deliberately
        if (!isAuthenticated && !_socialSignInShown)
        {
            activeSocialManager.authenticate(tryToGrantMissingAchievements, null);
        }
        else if (isAuthenticated)
        {
            tryToGrantMissingAchievements();
        }
    }

    public void showAchievements()
    {
        // Sign-in is started and the list shown at once; if still signed out,
        // showAchievementsPopUp hands off to the platform fallback.
        activeSocialManager.authenticate(tryToGrantMissingAchievements, null);
        activeSocialManager.showAchievementsPopUp();
    }
    #endregion Public Methods

    #region Private Methods

    public void SaveSocialSignInShown(bool shown)
    {
        _socialSignInShown = shown;
        Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(this);
    }

    public void OnAchievement (AchievTier tier, double progress)
    {
        sendAchievement(tier, progress);
    }

    private void sendAchievement(AchievTier tier, double progress)
    {
        // Customizable for more than one type of social manager
        if (activeSocialManager != null)
        {
            activeSocialManager.onAchievementDone(tier, progress);
        }
    }

    private void tryToGrantMissingAchievements()
    {
        Singleton<AchievementsManager>.Instance.UpdateAchievementsProgress();
    }

    #endregion Private Methods
}
