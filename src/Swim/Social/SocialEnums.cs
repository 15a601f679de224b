namespace Swim.Social
{
	/// <summary>
	/// Connection states as the native plugin numbers them. The order matters: every state from Connected on
	/// counts as checked in, and everything below Connected as not connected.
	/// </summary>
	public enum EConnectionState
	{
		Disconnected = 0,
		Connecting = 1,
		WaitingForQuickReconnect = 2,
		QuickReconnecting = 3,
		WaitingForReconnect = 4,
		WaitingForRenewingCredentials = 5,
		RenewingCredentials = 6,
		Reconnecting = 7,
		WaitingForManualReconnect = 8,
		Connected = 9,
		CheckedIn = 10
	}

	/// <summary>How much the native plugin logs.</summary>
	public enum ESCLogLevel
	{
		None = 0
	}

	public enum ESocialEvent
	{
		CheckInComplete = 0,
		CheckInFailed = 1
	}

	/// <summary>The critical error that stopped the connection.</summary>
	public enum EErrorType
	{
		VersionTooOld = 1,
		Maintenance = 2,
		CheckInFromAnotherDevice = 3,
		PlayerBanned = 4
	}

	public enum EAppStore
	{
		Google = 1
	}

	public enum EIAPVerificationResult
	{
		Invalid = 1
	}

	public enum EProfanityCheckResult
	{
	}
}
