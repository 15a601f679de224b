// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): sign-in fails unless a test sets PlayGamesStandIn.AllowSignIn.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    /// <summary>Test switch of the stand-in: whether an Authenticate call signs in (default false: it fails).</summary>
    public static class PlayGamesStandIn
    {
        public static bool AllowSignIn;
    }

    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());

        public HashSet<string> UnlockedAchievements { get; } = new HashSet<string>();
        private bool authenticated;

        private PlayGamesPlatform() { }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public bool IsAuthenticated() => authenticated;

        public void Authenticate(Action<bool> callback, bool silent)
        {
            authenticated = PlayGamesStandIn.AllowSignIn;
            callback?.Invoke(authenticated);
        }

        public void SignOut() { authenticated = false; }

        public void UnlockAchievement(string achievementId, Action<bool> callback)
        {
            bool ok = authenticated && !string.IsNullOrEmpty(achievementId);
            if (ok) UnlockedAchievements.Add(achievementId);
            callback?.Invoke(ok);
        }

        /// <summary>The achievements screen opens and is closed at once; without a signed-in player it answers NotAuthorized.</summary>
        public void ShowAchievementsUI(Action<UIStatus> callback)
        {
            callback?.Invoke(authenticated ? UIStatus.Valid : UIStatus.NotAuthorized);
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum UIStatus { Valid, NotAuthorized }

    public class PlayGamesClientConfiguration
    {
        private PlayGamesClientConfiguration() { }

        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}
