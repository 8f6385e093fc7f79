using System;
namespace SocialImplementation
{
    /// <summary>
    /// Social interface.
    /// </summary>
    public interface SocialInterface
    {
        /// <summary>
        /// Call before authenticate so the implementation is set up.
        /// </summary>
        void init();

        /// <summary>
        /// Authenticate user.
        /// </summary>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFailure">On failure.</param>
        void authenticate(Action onSuccess = null, Action onFailure = null);

        /// <summary>
        /// Used to check sign-in before reporting achievements or showing the popup.
        /// </summary>
        bool isAuthenticated();

        /// <summary>
        /// Report achievement.
        /// </summary>
        /// <param name="tier">Tier.</param>
        /// <param name="progress">Progress.</param>
        void onAchievementDone(AchievTier tier, double progress);

        /// <summary>
        /// Shows prebuilt achievement popup.
        /// </summary>
        void showAchievementsPopUp();

    }
}
