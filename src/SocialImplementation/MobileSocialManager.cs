/*
 * Reports achievements and sign-in through Unity's Social API, leaving subclasses to map a tier to
 * a platform ID and to handle showing achievements while signed out. init runs onInit only the
 * first time, and a failed login clears that guard so the next init repeats it. Progress reports
 * pass the value straight through and ignore the result.
 */
using System;
using UnityEngine;

namespace SocialImplementation
{
    public abstract class MobileSocialManager : SocialInterface
    {
        #region Protected Methods

        protected abstract string getAchievementID(AchievTier t);

        protected abstract void onShowAchievementsFail();

        #endregion Protected Methods

        #region SocialInterface Implementation

        bool isLoggedIn;

        bool _firstLoading;

        public void init()
        {
            if (_firstLoading == false)
            {
                _firstLoading = true;
                onInit();
            }
        }

        /// <summary>
        /// The sign-in-shown flag is saved before the outcome is known, so a failed or cancelled
        /// login still counts as shown.
        /// </summary>
        public void authenticate(Action onSuccess = null, Action onFailed = null)
        {
            // Mark that we have shown google play games login at least once
            Singleton<SocialManager>.Instance.SaveSocialSignInShown(true);
            // authenticate user:
            UnityEngine.Social.localUser.Authenticate((bool success, string msg) =>
            {
                if (success) {
                    loginSucceedEvent(msg);

                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                }
                else {
                    loginFailedEvent(msg);
                    if (onFailed != null)
                    {
                        onFailed();
                    }
                }
            });
        }

        void loginSucceedEvent(string msg = "")
        {
        }

        void loginFailedEvent(string msg = null)
        {
            _firstLoading = false;
        }

        public bool isAuthenticated()
        {
            return UnityEngine.Social.localUser.authenticated;
        }

        public void onAchievementDone(AchievTier t, double progress)
        {
            string id = getAchievementID(t);

            // progress is the 0 to 100 value kept by AchievementsManager, e.g. 50 for half of an
            // EagleEye tier; the callback's result is dropped.
            UnityEngine.Social.Active.ReportProgress(id, progress, delegate(bool success)
            {
            });
        }

        public void showAchievementsPopUp()
        {
            // When signed out the subclass decides; the Android one authenticates first and shows
            // the UI only on success.
            if (isAuthenticated())
            {
                UnityEngine.Social.Active.ShowAchievementsUI();
            }
            else
            {
                onShowAchievementsFail();
            }
        }

        #endregion SocialInterface Implementation

        #region Protected Methods

        protected virtual void onInit()
        {
        }

        #endregion Protected Methods

        #region Public Variables

        public static bool DEBUG = false;

        #endregion Public Variables
    }
}
