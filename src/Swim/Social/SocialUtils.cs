using UnityEngine;

namespace Swim.Social.Internal
{
	/// <summary>The SDK's helpers: strings are never handed to the native side as null, data travels as JSON.</summary>
	public static class Utils
	{
		public static string NotNullString(string Value)
		{
			return Value ?? string.Empty;
		}

		public static string SerializeData<T>(T Data) where T : class
		{
			return Data == null ? string.Empty : JsonUtility.ToJson(Data);
		}

		/// <summary>Null for empty data.</summary>
		public static T DeserializeData<T>(string Data) where T : class
		{
			return string.IsNullOrEmpty(Data) ? null : JsonUtility.FromJson<T>(Data);
		}
	}
}
