/*
 * Opens the achievements view through SocialManager only when Play Games is signed in; otherwise
 * the call does nothing.
 */
using UnityEngine;
using GooglePlayGames;

public class GooglePlayAchievementButton : MonoBehaviour {
    public  void ShowAchievements()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            SocialManager.Instance.ShowAchievements();
        }
    }
}
