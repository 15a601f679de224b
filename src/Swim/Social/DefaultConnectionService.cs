using System;
using System.Collections;
using UnityEngine;

namespace Swim.Social
{
/// <summary>
/// Default connection service for SWIM
/// </summary>
public class DefaultConnectionService : ISwimConnectionService
{
	/// <summary>
	/// Path to pem certificate
	/// </summary>
	private const string CertPath = "ca.pem";

	/// <summary>
	/// Blowfish key value
	/// </summary>
	private const string blowfishIV = "BLOWFISH_KEY_PLACEHOLDER";

	/// <summary>
	/// Blowfish hash password sent to server.
	/// </summary>
	private const string blowfishPWD = "BLOWFISH_PASSWORD_PLACEHOLDER";

	/// <summary>
	/// SWIM environment type
	/// </summary>
	public const string SWIMEnvironmentType = "PRODUCTION";

	/// <summary>
	/// Called when player logs in from another instance of the game.
	/// </summary>
	public Action LoginFromAnotherDevice = () => { };

	/// <summary>
	/// Incorrect version so game have to be updated.
	/// </summary>
	public Action IncorrectGameVersion = () => { };

	/// <summary>
	/// Called when player is banned on SWIM server
	/// </summary>
	public Action<string, string, string, int> PlayerBanned = (a, b, c, d) => { };

	/// <summary>
	/// Network type used for autochekin with 'DefaultNetworkIdToCheckin', default as 'Guest'
	/// </summary>
	public int DefaultNetworkTypeToCheckin = (int)Swim.Social.ENetworkType.eNT_Guest;

	/// <summary>
	/// Network id used for autochekin with 'DefaultNetworkTypeToCheckin'. It will be the default settings for SWIM autochekin.
	/// </summary>
	public string DefaultNetworkIdToCheckin = string.Empty;

	/// <summary>
	/// Error code thrown from server.
	/// </summary>
	public int ServerErrorCode = -1;

	/// <summary>
	/// If player is banned on SWIM server, there is a message from server about ban
	/// </summary>
	public string SwimPlayerBannedReport = string.Empty;

	/// <summary>
	/// Error message to show for a server error or maintenance
	/// </summary>
	public string ServerErrorMessage;
	
	/// <summary>
	/// Is SWIM error a maitanance message/error?
	/// </summary>
	public bool ErrorIsMaitananceMessage;

	/// <summary>
	/// Set when the error message should not be shown
	/// </summary>
	public bool SuspendErrorMessage;

	/// <summary>
	/// Is player banned on SWIM server?
	/// </summary>
	public bool SwimPlayerIsBanned;

	/// <summary>
	/// number of "auto-reconnects" (disconnect followed by connect within a short period of time)
	/// </summary>
	private int reconnections = 0;

	/// <summary>
	/// maximum reconnections - after which the user gets a "connection error" dialog box
	/// NOTE: don't set this to 1! When reconnecting with an unstable wifi, you'll get
	/// disconnected AFTER it reconnects, which will make you effectively start the game without
	/// auto-login.
	/// </summary>
	private const int minReconnectionsUntilError = 2;

	/// <summary>
	/// SDK instance this service was initialized with
	/// </summary>
	private SocialSDK SDKInstance;

	/// <summary>
	/// Track the last reconnection time
	/// </summary>
	private DateTime lastReconnect = DateTime.MinValue;

	/// <summary>
	/// Frequently reconnecting to SWIM shows a dialog
	/// </summary>
	private readonly TimeSpan reconnectOftenInterval = TimeSpan.FromSeconds(60);

	/// <summary>
	/// Inits default connection service
	/// </summary>
	/// <param name="SDK">SDK instance</param>
	public void Initialize(SocialSDK SDK)
	{
		// Kept so GetSDKInstance and the settings-based Connect use the same instance.
		SDKInstance = SDK;
		// sets up callbacks indicating that user is login from another device or there is newer game version
		SDK.OnCheckInFromAnotherDeviceError += SDK_OnCheckInFromAnotherDeviceError;
		SDK.OnVersionTooOldError += SDK_OnVersionTooOldError;
		SDK.OnConnectionStateChanged += SDK_OnConnectionStateChanged;
		SDK.OnMessageReceived += SdkOnOnMessageReceived;
		SDK.OnMaintananceModeError += SdkOnOnMaintananceModeError;
		SDK.OnPlayerBannedError += SdkOnOnPlayerBannedError;
		ConsoleCommandManager.RegisterConsoleCommand("maswim", FakeSwimMaitanance, "Raises fake swim maitanance");
		ConsoleCommandManager.RegisterConsoleCommand("erswim", FakeSwimError, "Raises fake swim maitanance");
	}

	public SocialSDK GetSDKInstance()
	{
		return SDKInstance;
	}
	
	/// <summary>
	/// Fakes the SWIM maitanance error
	/// </summary>
	private void FakeSwimMaitanance()
	{
		// An end time 100000 units in the future makes it show as planned maintenance with an end
		// date.
		SdkOnOnMaintananceModeError(null, Utils.getSystemTimestamp() + 100000, Utils.getSystemTimestamp());
	}

	/// <summary>
	/// Fakes the SWIM custom error
	/// </summary>
	private void FakeSwimError()
	{
		// An end time of zero takes the generic server error branch.
		SdkOnOnMaintananceModeError(null, 0, Utils.getSystemTimestamp());
	}

	/// <summary>
	/// Raised when player is banned on SWIM server
	/// </summary>
	/// <param name="AccountId"></param>
	private void SdkOnOnPlayerBannedError(string ReasonName, string ReasonText, string ReasonOther, int AccountId)
	{
		SwimPlayerIsBanned = true;
		// Kept as formatted text so the ban can be shown or logged after the event.
		SwimPlayerBannedReport = string.Format("Player {0} Banned! (Reason: {1} {2} {3}) ", AccountId, ReasonName, ReasonText, ReasonOther);
		PlayerBanned(ReasonName, ReasonText, ReasonOther, AccountId);
	}

	/// <summary>
	/// Raised when swim is in maintance mode.
	/// </summary>
	/// <param name="message"></param>
	/// <param name="endTime"></param>
	/// <param name="actualTime"></param>
	private void SdkOnOnMaintananceModeError(string message, long endTime, long actualTime)
	{
		// Zero means no known end, so the generic server text is used and the error is not flagged
		// as maintenance.
		if(endTime == 0)
		{
			ServerErrorMessage = Localizer.text("MAINTENANCE_SERVER");
			ErrorIsMaitananceMessage = false;
		}
		else
		{
			DateTime endDate = Utils.getDateTimeFromTimestamp(endTime);
			// A blank server message falls back to the localized text that takes the end date.
			if (message == null || message.Trim() == string.Empty)
			{
				message = string.Format(Localizer.text("MAINTENANCE_PLANNED"), endDate);
			}

			// A server message with a {0} placeholder gets the end date filled in.
			if (message.Contains("{0}"))
			{
				message = string.Format(message, endDate);
			}
		
			ServerErrorMessage = message;
			ErrorIsMaitananceMessage = true;
		}
		// Set in both branches, so any call puts the manager in maintenance mode.
		SWIMManager.Instance.IsSwimInMaintenanceMode = true;
	}

	private static void EmptyAction()
	{
	    //body of method have to be empty
	}

	/// <summary>
	/// Raised when message from server is received.
	/// </summary>
	/// <param name="scMessage"></param>
	private void SdkOnOnMessageReceived(SCMessage scMessage)
	{
		// Durable messages are ignored here; only the transient login-elsewhere notice is handled.
		if (!scMessage.IsDurable)
		{
			if (scMessage.Body == "LoginFromAnotherDevice")
			{
				// Checks out first and suppresses the connection error text, so the disconnect
				// that follows does not overwrite the login-elsewhere handling.
				SocialSDK.Instance.CheckOut();
				SuspendErrorMessage = true;
				LoginFromAnotherDevice();
			}
		}
	}

	private void SDK_OnVersionTooOldError(string RequiredVersion)
	{
		IncorrectGameVersion();
	}

	private void SDK_OnConnectionStateChanged(EConnectionState NewConnectionState)
	{
		// Waiting for manual reconnect shows the generic server error unless a login from another
		// device already suppressed it.
		if (NewConnectionState.Equals(EConnectionState.WaitingForManualReconnect) && !SuspendErrorMessage)
		{
			ServerErrorMessage = Localizer.text("MAINTENANCE_SERVER");
			ErrorIsMaitananceMessage = false;
		}

        CrashlyticsHelper.SetKeyValue("SWIM_Connection_State", NewConnectionState);
        CrashlyticsHelper.Log("SWIM changed connection state to " + NewConnectionState);
	}

	private void SDK_OnCheckInFromAnotherDeviceError(int AccountID)
	{
		SuspendErrorMessage = true;
		LoginFromAnotherDevice();
	}
	
	public static IEnumerator ReconnectWhenReady()
	{
		// Waits at least one frame, then polls each frame until the internet is reachable before
		// asking the service to reconnect.
		do
			yield return null;
		while (!InternetConnectionManager.Instance.getInternetReachability());

		SocialSDK.Instance.ManuallyReconnect();
	}

	// Instructs SWIM SDK to connect to its server.
	public void Connect(int appId, string swimServerAddres, int swimServerPort)
	{
		using (var settings = SDKSettingsData.Construct())
		{
			// Left empty on every connect.
			settings.UDID = string.Empty;

			settings.ServerAddress = swimServerAddres;
			settings.AppId = appId;
			settings.GameVersion = Application.version;
			settings.ServerPort = swimServerPort;
			settings.BlowFishKey = blowfishIV;
			settings.BlowFishPassword = blowfishPWD;
			settings.ServerCAPath = CertPath;

			// Auto check-in is set only when a network id is given; otherwise the type is ignored.
			if (!string.IsNullOrEmpty(DefaultNetworkIdToCheckin))
			{
				settings.NetworkIdUsedForAutoCheckin = DefaultNetworkIdToCheckin;
				settings.NetworkTypeUsedForAutoCheckin = (byte)DefaultNetworkTypeToCheckin;
			}
			// Setup must run before SwimStart, while the settings object is still alive inside the
			// using.
			SocialSDK.Instance.Setup(settings);
		}

		SocialSDK.Instance.SwimStart(true);
	}

	// Instructs SWIM SDK to connect to its server.
	public void Connect(ConfigurableSDKSettings Settings)
	{	
		using (var SDKSettings = SDKSettingsData.Construct())
		{
			Settings.FillSDKSettingsData(SDKSettings);

			SDKInstance.Setup(SDKSettings);
		}

		SDKInstance.SwimStart(true);
	}

}
}
