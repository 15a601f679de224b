using System;
using UnityEngine;

namespace Swim.Social
{
	/// <summary>
	/// Connection settings kept as serialized data (set in the inspector or from JSON) and copied into the
	/// native settings on Connect. An empty game version means the application's version.
	/// </summary>
	[Serializable]
	public class ConfigurableSDKSettings
	{
		public int AppId;
		public string ServerAddress = string.Empty;
		public int ServerPort;
		public string GameVersion = string.Empty;
		public string UDID = string.Empty;
		public string BlowFishKey = string.Empty;
		public string BlowFishPassword = string.Empty;
		public string ServerCAPath = string.Empty;
		public byte NetworkTypeUsedForAutoCheckin;
		public string NetworkIdUsedForAutoCheckin = string.Empty;

		public void FillSDKSettingsData(SDKSettingsData Settings)
		{
			Settings.AppId = AppId;
			Settings.ServerAddress = ServerAddress;
			Settings.ServerPort = ServerPort;
			Settings.GameVersion = string.IsNullOrEmpty(GameVersion) ? Application.version : GameVersion;
			Settings.UDID = UDID;
			Settings.BlowFishKey = BlowFishKey;
			Settings.BlowFishPassword = BlowFishPassword;
			Settings.ServerCAPath = ServerCAPath;
			Settings.NetworkTypeUsedForAutoCheckin = NetworkTypeUsedForAutoCheckin;
			Settings.NetworkIdUsedForAutoCheckin = NetworkIdUsedForAutoCheckin;
		}
	}
}
