/*
 * Wraps Google Play Games sign-in, sign-out and achievements, and mirrors the signed-in state into
 * GameData's no-automatic-sign-in flag and a Crashlytics key. InitPlayGamesPlatform configures and
 * activates the platform only on Android, and the other calls go through
 * PlayGamesPlatform.Instance after that. Sign-in results and sign-out both change the flag and
 * then save player data.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;


public class PlayGamesServicesManager
{
    public void InitPlayGamesPlatform()
    {
        if(UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android)
        {
            return;
        }

        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
    }

    public void LogIn()
    {
        // Only an unauthenticated player starts the authenticate flow; an already signed-in player
        // is left as is.
        if (!PlayGamesPlatform.Instance.IsAuthenticated())
        {
            FullLoginToPlayGamesPlatform();
        }
    }

    public void LogoutFromPlayGamesPlatform()
    {
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android)
        {
            return;
        }

        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.SignOut();
        }

        // Marks that Google Play should not sign in automatically and saves player data, whether
        // or not a sign-out happened just above.
        GameData.Instance.SetDoNotAutomaticallyAuthGooglePlay(true);
        GameData.Instance.savePlayerData();
        CrashlyticsHelper.SetKeyValue("GPGS_Logged_In", false);
        CrashlyticsHelper.Log("User logged out from Google PLay Games");
    }

    private void FullLoginToPlayGamesPlatform()
    {
        // Success clears the no-automatic-sign-in flag and failure sets it; both outcomes update
        // the Crashlytics key and log, then save player data.
        PlayGamesPlatform.Instance.Authenticate((bool success) =>
        {
            if (success)
            {
                GameData.Instance.SetDoNotAutomaticallyAuthGooglePlay(false);
                CrashlyticsHelper.SetKeyValue("GPGS_Logged_In", true);
                CrashlyticsHelper.Log("User logged to Google Play Games");
            }
            else
            {
                GameData.Instance.SetDoNotAutomaticallyAuthGooglePlay(true);
                CrashlyticsHelper.SetKeyValue("GPGS_Logged_In", false);
                CrashlyticsHelper.Log("User failed to login to Google Play Games");
            }
            GameData.Instance.savePlayerData();
        }, false);
    }

    public void UnlockAchievementOnPlayGamesPlatform(string achID)
    {
        // Only a failed unlock is reported, to the Unity error log; success does nothing.
        PlayGamesPlatform.Instance.UnlockAchievement(achID, (bool callback) =>
        {
            if (callback)
            {
            }
            else
            {
                UnityEngine.Debug.LogError("GooglePlayGames: Achievement Error: " + callback);
            }
        });
    }

    public void ShowGoogleGamesPlatformAchievements()
    {
        PlayGamesPlatform.Instance.ShowAchievementsUI((UIStatus callback) =>
        {
            // NotAuthorized from the achievements UI means the player signed out inside it, so the
            // local sign-out path runs to set the flag and save.
            if (callback == UIStatus.NotAuthorized)
            {
                UnityEngine.Debug.LogError("GooglePlayGames: Player logout in Achievements window!!");

                var googlePlayGameButton = UnityEngine.Object.FindObjectOfType<GooglePlayGamesButton>();

                if (googlePlayGameButton != null)
                {
                    LogoutFromPlayGamesPlatform();
                }
                else
                {
                    LogoutFromPlayGamesPlatform();
                }
            }
        });
    }
}
