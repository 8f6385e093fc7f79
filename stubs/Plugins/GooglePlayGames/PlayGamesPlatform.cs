// Stand-in for Google Play Games (GooglePlayGames): Activate makes it the Social platform; sign-in signs in a local player, reports are logged.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform s_instance;

        readonly LocalUser _localUser = new LocalUser();

        PlayGamesPlatform()
        {
        }

        /// <summary>Sets this platform as <see cref="Social.Active"/> and returns it.</summary>
        public static PlayGamesPlatform Activate()
        {
            if (s_instance == null)
            {
                s_instance = new PlayGamesPlatform();
            }
            Social.Active = s_instance;
            Debug.Log("[Play Games stand-in] Activate");
            return s_instance;
        }

        public ILocalUser localUser
        {
            get { return _localUser; }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("[Play Games stand-in] ReportProgress " + achievementID + " " + progress);
            if (callback != null)
            {
                callback(true);
            }
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("[Play Games stand-in] ShowAchievementsUI");
        }
    }
}
