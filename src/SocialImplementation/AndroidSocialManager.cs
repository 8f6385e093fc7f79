/*
 * Google Play Games version of the mobile social manager: achievement IDs are the tier's
 * GooglePlayID, init activates the Play Games platform, and showing achievements while signed out
 * first authenticates, then shows the UI.
 */
using UnityEngine;

namespace SocialImplementation
{
    public class AndroidSocialManager : MobileSocialManager
    {
        #region SocialInterface Implementation

        protected override string getAchievementID (AchievTier t)
        {
            return t.GetID();
        }

        protected override void onInit ()
        {
            base.onInit();
            GooglePlayGames.PlayGamesPlatform.Activate();
        }

        #endregion SocialInterface Implementation

        #region Override Methods

        protected override void onShowAchievementsFail()
        {
            authenticate(() => { UnityEngine.Social.Active.ShowAchievementsUI(); });
        }
        #endregion Override Methods
    }
}
