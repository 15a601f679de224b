/*
 * Wraps a native settings record so that each property reads and writes the record the heap holds
 * under this wrapper's pointer. Construct allocates that record and attaches it. A wrapper made
 * with the bare constructor has no record, so every property throws ObjectDisposedException, as it
 * also does after Dispose. The string setters store null as an empty string.
 */
using System;
using System.IO;
using Swim.Social.Internal;
using UnityEngine;

namespace Swim.Social
{
	/// <summary>
	/// The settings handed to the native Setup; the native side copies them, so they may be disposed after.
	/// </summary>
	public class SDKSettingsData : SCData
	{
		public SDKSettingsData()
		{
		}

		public static SDKSettingsData Construct()
		{
			var Settings = new SDKSettingsData();
			// Without this Attach the pointer stays zero, and Data treats the wrapper as disposed.
			Settings.Attach(NativeHeap.Alloc(new NativeSettings()));
			return Settings;
		}

		private NativeSettings Data
		{
			get
			{
				var Settings = Native<NativeSettings>();
				// A null record means Dispose freed the pointer or nothing was ever attached.
				// Throwing here stops a setter from silently writing nowhere.
				if (Settings == null)
					throw new ObjectDisposedException("SDKSettingsData");
				return Settings;
			}
		}

		public string UDID { get { return Data.UDID; } set { Data.UDID = Internal.Utils.NotNullString(value); } }
		public string ServerAddress { get { return Data.ServerAddress; } set { Data.ServerAddress = Internal.Utils.NotNullString(value); } }
		public int ServerPort { get { return Data.ServerPort; } set { Data.ServerPort = value; } }
		public int AppId { get { return Data.AppId; } set { Data.AppId = value; } }
		public string GameVersion { get { return Data.GameVersion; } set { Data.GameVersion = Internal.Utils.NotNullString(value); } }
		public string BlowFishKey { get { return Data.BlowFishKey; } set { Data.BlowFishKey = Internal.Utils.NotNullString(value); } }
		public string BlowFishPassword { get { return Data.BlowFishPassword; } set { Data.BlowFishPassword = Internal.Utils.NotNullString(value); } }
		public string ServerCAPath { get { return Data.ServerCAPath; } set { Data.ServerCAPath = Internal.Utils.NotNullString(value); } }
		public string NetworkIdUsedForAutoCheckin { get { return Data.NetworkIdUsedForAutoCheckin; } set { Data.NetworkIdUsedForAutoCheckin = Internal.Utils.NotNullString(value); } }
		public byte NetworkTypeUsedForAutoCheckin { get { return Data.NetworkTypeUsedForAutoCheckin; } set { Data.NetworkTypeUsedForAutoCheckin = value; } }

		/// <summary>A relative certificate path is taken as a file shipped in the streaming assets.</summary>
		public void AdjustCertificatePath()
		{
			// For example, a relative "certs/ca.pem" is joined onto
			// Application.streamingAssetsPath. An empty path or a rooted one is left as it is.
			if (!string.IsNullOrEmpty(ServerCAPath) && !Path.IsPathRooted(ServerCAPath))
				ServerCAPath = Path.Combine(Application.streamingAssetsPath, ServerCAPath);
		}
	}
}
