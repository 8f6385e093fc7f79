// Stand-in for the Unity engine: Social and UnityEngine.SocialPlatforms with a local platform that signs in a local player.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
    }

    /// <summary>The player on this machine; Authenticate succeeds at once.</summary>
    public class LocalUser : ILocalUser
    {
        public string userName { get { return "LocalPlayer"; } }
        public string id { get { return "local-player"; } }
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool, string> callback)
        {
            authenticated = true;
            Debug.Log("[Social] local user " + id + " (" + userName + ") signed in");
            if (callback != null) callback(true, string.Empty);
        }
    }

    /// <summary>Default platform: reports are accepted and written to the log.</summary>
    public class LocalSocialPlatform : ISocialPlatform
    {
        readonly LocalUser _localUser = new LocalUser();

        public ILocalUser localUser { get { return _localUser; } }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("[Social] achievement " + achievementID + " progress " + progress);
            if (callback != null) callback(true);
        }

        public void ShowAchievementsUI() { Debug.Log("[Social] show achievements"); }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        static ISocialPlatform _active;

        /// <summary>EngineLoop.Reset goes back to a fresh local platform (signed out).</summary>
        static Social() { EngineLoop.AfterReset += () => _active = null; }

        /// <summary>The platform in use; a LocalSocialPlatform until another is set.</summary>
        public static ISocialPlatform Active
        {
            get { if (_active == null) _active = new LocalSocialPlatform(); return _active; }
            set { _active = value; }
        }

        public static ILocalUser localUser { get { return Active.localUser; } }
    }
}
