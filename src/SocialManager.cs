/*
 * Social services hub that survives scene loads and wraps one Play Games manager and the
 * FBManager. Init sets up Play Games and Facebook, tries Facebook auto-login, then logs into Play
 * Games unless the saved setting opts out. Achievement calls go through the same Play Games
 * manager instance.
 */
using UnityEngine;

public class SocialManager : MonoBehaviour
{
	private static SocialManager instance;
	public static SocialManager Instance
	{
		get
		{
			if(instance == null)
			{
				// Found in the scene on first access and cached after that.
				instance = FindObjectOfType<SocialManager>();
			}
			return instance;
		}
	}

    private static bool created;
    private PlayGamesServicesManager currentPlayGamesManager = new PlayGamesServicesManager();

    private void Awake()
    {
		// The first instance is kept across scene loads; any later instance removes only this
		// component and leaves its GameObject in place.
		if (!created)
		{
	        DontDestroyOnLoad(this.gameObject);
	        created = true;
		}
		else
		{
			Destroy(this);
		}
    }

    public void Init()
    {
        InitGooglePlayGames();
        InitFB();
        CheckFaceBookAutologin();

        if (!GameData.Instance.GetDoNotAutomaticallyAuthGooglePlay())
        {
            LogInGooglePlayGames();
        }
    }

    public void InitGooglePlayGames()
    {
        currentPlayGamesManager.InitPlayGamesPlatform();
    }

    public void LogInGooglePlayGames()
    {
        currentPlayGamesManager.LogIn();
    }

    public void LogoutPlayGameServices()
    {
        currentPlayGamesManager.LogoutFromPlayGamesPlatform();
    }

    private void InitFB()
    {
        //START FACEBOOK MANAGER
        FBManager.InitFaceBookManager();
    }

    private void CheckFaceBookAutologin()
    {
        //FB AUTOLOGIN
        FBManager.CheckAutoLogin();
    }

    public void UnlockAchievement(string achID)
    {
        currentPlayGamesManager.UnlockAchievementOnPlayGamesPlatform(achID);
    }

    public void ShowAchievements()
    {
        currentPlayGamesManager.ShowGoogleGamesPlatformAchievements();
    }
}
