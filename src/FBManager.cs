/*
 * Wraps the Facebook SDK in static state: it initializes and activates the app, logs in with read
 * permissions, logs out, and fetches the user's id into GameData. CheckAutoLogin either refreshes
 * an existing session or logs out. Both paths end in RaiseInitializationEvent, which fires
 * OnFBSDKInitialized at most once per run. Each SDK callback delegate is created on first use and
 * cached in a static field for later calls.
 */
using System.Collections.Generic;

using UnityEngine;

using Facebook.Unity;


public static class FBManager
{
	/// <summary>
	/// Set to true after any successful login and never cleared here.
	/// </summary>
	public static bool IsFirstLogIn;
	public static bool IsInLoginState = false;

	public static bool IsLoggedIn
	{
		get { return FB.IsLoggedIn; }
	}

	public static bool IsInitialized
	{
		get { return FB.IsInitialized; }
	}

	//Events
	public static System.Action OnFBSDKInitialized = OnInitializthionEvent;

	/// <summary>
	/// Guards RaiseInitializationEvent so the refresh path and the logout path cannot both fire the
	/// event.
	/// </summary>
	private static bool fbSDKInitializedEventRaised = false;

	static InitDelegate InitCallBack;
	static HideUnityDelegate OnHideUnityCallback;

	static FacebookDelegate<IAccessTokenRefreshResult> RefreshResultCallback;
	static FacebookDelegate<ILoginResult> LoggedInCallback;
	static FacebookDelegate<IGraphResult> GraphResultCallback;

	public static bool AutoLoginDebugBool = false;

	public static void InitFaceBookManager()
	{
		// An already-initialized SDK only needs activation; otherwise SetInit activates the app
		// once Init completes.
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		}
		else
		{
			if(InitCallBack == null)
				InitCallBack = new InitDelegate(SetInit);

			var InitSetter = InitCallBack;

			if(OnHideUnityCallback == null)
				OnHideUnityCallback = new HideUnityDelegate(OnHideHG);

			var OnHideSetter = OnHideUnityCallback;
			FB.Init(InitSetter, OnHideSetter, null);
		}
	}

	private static void OnInitializthionEvent()
	{

	}

	private static void SetInit()
	{
		FB.ActivateApp();
	}

	private static void OnHideHG(bool isGameShow)
	{
	}

	public static void CheckAutoLogin()
	{
		// Auto-login needs a stored Facebook id, a connection and a live SDK session; failing any
		// of these logs out and raises the event straight away.
		if (GameData.Instance.GetPlayerFaceBookID() != string.Empty &&
			InternetConnectionManager.Instance.isConnected() &&
			FB.IsLoggedIn)
		{
			if(RefreshResultCallback == null)
				RefreshResultCallback = new FacebookDelegate<IAccessTokenRefreshResult>(RefreshCallback);

			var RefreshSetter = RefreshResultCallback;
			FB.Mobile.RefreshCurrentAccessToken(RefreshSetter);
		}
		else
		{
			FBlogout();
			RaiseInitializationEvent();
		}
	}

	private static void RaiseInitializationEvent()
	{
		if(!fbSDKInitializedEventRaised)
		{
			fbSDKInitializedEventRaised = true;
			OnFBSDKInitialized();
		}
	}

	public static void FBlogin()
	{
		// Offline calls do nothing, so IsInLoginState and the volume stay unchanged.
		if (InternetConnectionManager.Instance.isConnected())
		{
			// Volume faded out here is faded back in by ReadAuthCallback whatever the login
			// result.
			GameData.Instance.FadeOutGlobalVolume();
			IsInLoginState = true;

			List<string> permissions = new List<string>();
			permissions.Add("public_profile");
			permissions.Add("email");
			permissions.Add("user_friends");

			if(LoggedInCallback == null)
				LoggedInCallback = new FacebookDelegate<ILoginResult>(ReadAuthCallback);

			var LoginSetter = LoggedInCallback;
			FB.LogInWithReadPermissions(permissions, LoginSetter);
			CrashlyticsHelper.SetKeyValue("Facebook_Login_Now", true);
		}
	}

	public static void FBlogout()
	{
		try
		{
			if (FB.IsLoggedIn)
			{
				FB.LogOut();
				// The stored id is cleared only when a session was actually logged out.
				GameData.Instance.SetPlayerFaceBookID(string.Empty);
			}
		}
		catch(System.Exception e)
		{
			Debug.LogError("FaceBook: Logout error: " + e.Data);
		}
	}

	private static void ReadAuthCallback(IResult result)
	{
		GameData.Instance.FadeInGlobalVolume();

		if(!result.Cancelled)
		{
			if (result.Error == null)
			{
				// On success the profile request runs next, and GetID stores the returned id.
				GetProfile();
				if(!IsFirstLogIn)
					IsFirstLogIn = true;

				CrashlyticsHelper.SetKeyValue("Logged_To_Facebook", true);
				CrashlyticsHelper.Log("User logged to Facebook");
			}
			else
			{
				CrashlyticsHelper.SetKeyValue("Logged_To_Facebook", false);
				CrashlyticsHelper.Log("User logging to Facebook error");
			}
		}
		else
		{
			CrashlyticsHelper.SetKeyValue("Logged_To_Facebook", false);
			CrashlyticsHelper.Log("User cancelled login to Facebook");
		}

		IsInLoginState = false;

		CrashlyticsHelper.SetKeyValue("Facebook_Login_Now", false);
	}


	private static void RefreshCallback(IAccessTokenRefreshResult result)
	{
		//Refresh the callback results to keep us logged in
		if (FB.IsLoggedIn)
		{
			GetProfile();
		}

		// Raised whether or not the refresh kept the session, so listeners waiting on
		// CheckAutoLogin are always released.
		RaiseInitializationEvent();
	}

	private static void GetProfile()
	{
		// Only the id field is requested from the Graph API.
		string queryString = "/me?fields=id";
		HttpMethod method = HttpMethod.GET;
		if(GraphResultCallback == null)
			GraphResultCallback = new FacebookDelegate<IGraphResult>(GetID);

		var Setter = GraphResultCallback;
		FB.API(queryString, method, Setter);
	}

	private static void GetID(IResult result)
	{
		// A missing "id" key or any other exception is logged and the stored id is left as it was.
		try
		{
			if (result.Error == null)
			{
				var LastFacebookID = GameData.Instance.GetPlayerFaceBookID();

				GameData.Instance.SetPlayerFaceBookID(result.ResultDictionary["id"].ToString());
				if(GameData.Instance.GetPlayerFaceBookID() != LastFacebookID)
				{
                }
			}
		}
		catch(System.Exception e)
		{
			Debug.LogError("FaceBook: GetID error " + e.Data);
		}
	}

}
