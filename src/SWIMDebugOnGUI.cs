/*
 * Full-screen IMGUI debug overlay for the SWIM social service. Start disables every
 * GraphicRaycaster, JoystickHandler and JoystickPlacer it finds so touches stop reaching the game.
 * It then picks a Facebook ID, either the real one from GameData or a fake built from the player
 * name, and registers a static SWIMDebugInfo that SWIMManager fills in. Update asks SWIMManager to
 * refresh that info about once a second, and OnGUI draws the controls on the left half of the
 * screen and the log on the right. A downloaded profile replaces the local player data after a
 * countdown and then loads MainMenu.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Swim.Social;

/// <summary>
/// Snapshot of SWIM connection data handed to SWIMManager through RegisterDebugInfo and shown by
/// the overlay.
/// </summary>
public class SWIMDebugInfo
{
	public string UDID;
	public int AccountID;
	public string DeviceID;
	public string CarrierID;
	public System.DateTime ServerTime;
	public string SWIMConnectionState;
	public string LastSWIMSocialEvent;
	public string EnvironmentType;

	public string ServerAddress;
	public int ServerPort;

	public List<string> SWIMLog = new List<string>();
	public int MaxLogMessageCount;
}

public class SWIMDebugOnGUI : MonoBehaviour
{
	string status = "Ready";

	string FBUserID;
	bool isFacebookIDFake = true;
	string playerName = string.Empty;

	/// <summary>
	/// Input components switched off while the overlay is up; EXIT and the toggle button switch
	/// them back on.
	/// </summary>
	List<MonoBehaviour> input = new List<MonoBehaviour>();

	void Start()
	{
		input = FindObjectsOfType<GraphicRaycaster>().Select(x => (MonoBehaviour)x).ToList();
		input.AddRange(FindObjectsOfType<JoystickHandler>().ToList());
		input.AddRange(FindObjectsOfType<JoystickPlacer>().ToList());

		input.ForEach(x => x.enabled = false);

		if (string.IsNullOrEmpty(GameData.Instance.GetPlayerFaceBookID()))
		{
			SetFBUserIDNameBased();
		}
		else
		{
			SetFBRealUserID();
		}

		playerName = GameData.Instance.getPlayerName();

		if (debugInfo == null)
		{
			debugInfo = new SWIMDebugInfo();
			debugInfo.MaxLogMessageCount = 1000;
		}

		if (SWIMManager.Instance != null)
		{
			SWIMManager.Instance.RegisterDebugInfo(debugInfo);
		}
	}

	void SetFBRealUserID()
	{
		FBUserID = GameData.Instance.GetPlayerFaceBookID();
		isFacebookIDFake = false;
	}

	void SetFBUserIDNameBased()
	{
		// Builds a numeric ID from the name's hash, so the same name gives the same fake ID on
		// each call.
		FBUserID = Mathf.Abs(GameData.Instance.getPlayerName().GetHashCode()).ToString("####################");
		isFacebookIDFake = true;
	}

	bool previousFBLoggedIn;

	/// <summary>
	/// Static, so it outlives a destroyed overlay; Start creates it and sets the 1000-message limit
	/// only on the first run.
	/// </summary>
	static SWIMDebugInfo debugInfo;

	float timeSinceLastUpdate;
	bool allowInGameInput;
	void OnGUI()
	{
		// Background opacity shows the mode: 0.9 while game input is blocked, 0.5 while it is
		// allowed.
		GUI.color = new Color(0, 0, 0, !allowInGameInput ? 0.9f : 0.5f);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);

		// Layout is built for a 450-unit-high screen. At 1920x1080 the scale is 2.4, so each half
		// area is 1920/2/2.4 = 400 units wide.
		float scale = Screen.height / 450f;
		GUI.matrix = Matrix4x4.Scale(Vector3.one * scale);

		GUI.color = Color.white;
		GUILayout.BeginArea(new Rect(0, 0, Screen.width / 2 / scale, Screen.height / scale));
		GUILayout.Label("SWIM DEBUGGER (" + debugInfo.EnvironmentType + " )");
		if (GUILayout.Button("EXIT"))
		{
			if (SWIMManager.Instance != null)
			{
				SWIMManager.Instance.UnregisterDebugInfo();
			}

			input.ForEach(x => x.enabled = true);

			// Destroys only this component, which also stops a running reset countdown coroutine.
			Destroy(this);
		}

		GUILayout.Label("Server Time: " + ((SocialSDK.Instance != null) ? SWIMManager.Instance.GetCurrentServerTime() : System.DateTime.MinValue));

		GUILayout.BeginHorizontal();
		GUILayout.Label("Player Name: ");
		// TextField returns the edited text each frame, so it is stored back to keep the edit.
		playerName = GUILayout.TextField(playerName);
		if (GUILayout.Button("Change"))
		{
			GameData.Instance.setPlayerName(playerName);
			status = "Player name set to " + playerName;
			// Replaces whatever ID was shown, even a real one, with a fake ID from the new name.
			SetFBUserIDNameBased();
		}
		GUILayout.EndHorizontal();

		GUILayout.Label("SWIM Endpoint: " + (debugInfo.ServerAddress ?? string.Empty) + ":" + debugInfo.ServerPort);
		GUILayout.Label("UDID: " + (debugInfo.UDID ?? string.Empty));
		GUILayout.Label("DeviceID: " + ((SocialSDK.Instance != null) ? debugInfo.DeviceID : "0"));
		GUILayout.Label("AccountID: " + ((SocialSDK.Instance != null) ? debugInfo.AccountID : 0));
		GUILayout.Label("SWIM State: " + ((SocialSDK.Instance != null) ? debugInfo.SWIMConnectionState : EConnectionState.Disconnected.ToString()));
		GUILayout.Label("SWIM Last Event: " + (debugInfo.LastSWIMSocialEvent ?? string.Empty));

		GUILayout.BeginHorizontal();
		GUILayout.Label("Facebook ID: " + (isFacebookIDFake ? "(Fake)" : string.Empty));
		// This editable ID is the one the two check-in buttons below send.
		FBUserID = GUILayout.TextField(FBUserID);
		GUILayout.EndHorizontal();


		if (GUILayout.Button("Toggle Game Interaction"))
		{
			allowInGameInput = !allowInGameInput;
			input.ForEach(x => x.enabled = allowInGameInput);
		}
		if (GUILayout.Button("Login to real FB"))
		{
			FBManager.FBlogin();
		}
		if (GUILayout.Button("Checkin with above FB ID"))
		{
			// Remote profile mode: DefaultLoginService checks in with this ID and uses the profile
			// stored on the server.
			SWIMManager.Instance.LoginService.LoginWithFacebook(LoginType.ContinueWithRemoteProfile, FBUserID);
		}
		if (GUILayout.Button("Add network with above FB ID"))
		{
			// Local profile mode: the Facebook network is force-added to the current account,
			// keeping local data.
			SWIMManager.Instance.LoginService.LoginWithFacebook(LoginType.ContinueWithLocalProfile, FBUserID);
		}

		if (GUILayout.Button("Send local profile to SWIM"))
		{
			status = "Sending profile ...";
			string profileData = GameData.Instance.getPlayerDataAsBase64();
			SWIMManager.Instance.UploadProfileToRemote(profileData,
				() =>
				{
					// Size is the Base64 text length: 2048 characters shows as 2.00 kB.
					status = string.Format("Send profile successfull {0:N2} kB", profileData.Length / 1024d);
				},
				() =>
				{
					status = string.Format("Send profile failed {0:N2} kB", profileData.Length / 1024d);
				});
		}

		if (GUILayout.Button("Download remote profile from SWIM"))
		{
			status = "Downloading profile ...";
			SWIMManager.Instance.DownloadRemoteProfile(
				(profile) =>
				{
					// An empty download leaves local data untouched; only a non-empty profile
					// starts the reset.
					if (string.IsNullOrEmpty(profile))
					{
						status = "Profile downloaded but empty";
					}
					else
					{
						status = string.Format("Profile downloaded succesfully {0:N2} kB", profile.Length / 1024d);
						StartCoroutine(UpdateLocalProfileRoutine(profile));
					}
				},
				() => { status = "Profile download failed"; });
		}
		GUILayout.Label(status);
		GUILayout.EndArea();

		GUILayout.BeginArea(new Rect(Screen.width / 2 / scale, 0, Screen.width / 2 / scale, Screen.height / scale));
		// The scroll position is kept in a field so it persists between frames; the vertical
		// scrollbar is always shown.
		scroll = GUILayout.BeginScrollView(scroll, false, true);
		for (int i = 0; i < debugInfo.SWIMLog.Count; i++)
		{
			GUILayout.Label(debugInfo.SWIMLog[i]);
		}
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}

	void ConflictOccured()
	{
		status = "Conflict Occured";
	}

	void LoginErrorOccured()
	{
		status = "LoginError Occured";
	}

	void RegisterWithFBFinish()
	{
		status = "Register with FB succeed (checking profile ...)";
		// After registering, only checks whether a remote profile exists and reports it. It does
		// not apply the profile.
		SWIMManager.Instance.DownloadRemoteProfile(
			(profileStr) =>
			{
				status = "Register with FB succeed, profile " + (string.IsNullOrEmpty(profileStr) ? "empty" : "exists");

			},
			() =>
			{
				status = "Register with FB succeed but profile download failed";
			});
	}

	Vector2 scroll;

	void Update()
	{
		// Acts only when the login state changes. A logout keeps the last ID shown.
		if (previousFBLoggedIn != FBManager.IsLoggedIn)
		{
			previousFBLoggedIn = FBManager.IsLoggedIn;

			if (FBManager.IsLoggedIn)
			{
				SetFBRealUserID();
			}
		}

		// Uses unscaled time so the refresh keeps running when Time.timeScale is 0.
		timeSinceLastUpdate += Time.unscaledDeltaTime;
		if (timeSinceLastUpdate > 1.0f && SWIMManager.Instance != null)
		{
			timeSinceLastUpdate = 0f;
			SWIMManager.Instance.UpdateDebugInfo();
		}
	}

	/// <summary>
	/// Counts down four real-time seconds, unaffected by timeScale, then overwrites the player data
	/// and reloads MainMenu.
	/// </summary>
	IEnumerator UpdateLocalProfileRoutine(string profile)
	{
		status = "Game reset in 4 ...";
		yield return new WaitForSecondsRealtime(1.0f);
		status = "Game reset in 3 ...";
		yield return new WaitForSecondsRealtime(1.0f);
		status = "Game reset in 2 ...";
		yield return new WaitForSecondsRealtime(1.0f);
		status = "Game reset in 1 ...";
		yield return new WaitForSecondsRealtime(1.0f);
		GameData.Instance.setPlayerDataFromBase64(profile);
		TransitionManager.Instance.transitionTo("MainMenu");
	}
}
