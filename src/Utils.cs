using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shared helpers of the game: the clock synchronised with the game server, time formatting, data
/// (de)serialisation, randomness, lookups and quitting.
/// </summary>
public static class Utils
{
	public const long SECONDS_A_DAY = 24L * 60L * 60L;

	// Seconds to add to the device's UTC clock to get the game server's clock; set by initializeSystemTime.
	private static long serverTimeOffset = 0;
	private static bool systemTimeInitialized = false;

	/// <summary>Frame-rate independent lerp factor: 1 per frame at 60 frames per second of unscaled time.</summary>
	public static float UnscaledDeltaLerp
	{
		get { return Mathf.Clamp01(Time.unscaledDeltaTime * 60f); }
	}

	private static long LocalTimestamp()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	/// <summary>
	/// Takes the game server's clock as the time source when the server connection is up (profile sync on)
	/// and has an actual time, otherwise (or when forced) the device clock is used.
	/// </summary>
	public static void initializeSystemTime(bool forceLocalTime)
	{
		serverTimeOffset = 0;
		if (!forceLocalTime && SWIMManager.Instance != null && SWIMManager.Instance.IsProfileSyncFeaturesEnabled == true && SWIMManager.Instance.IsCurrentServerTimeActual())
		{
			long serverTimestamp = SWIMManager.Instance.GetCurrentServerTimestamp();
			if (serverTimestamp > 0)
			{
				serverTimeOffset = serverTimestamp - LocalTimestamp();
			}
		}
		systemTimeInitialized = true;
	}

	/// <summary>Current time in seconds since 1970 (UTC), on the server's clock once initialised.</summary>
	public static long getSystemTimestamp()
	{
		if (!systemTimeInitialized)
		{
			return LocalTimestamp();
		}
		return LocalTimestamp() + serverTimeOffset;
	}

	public static DateTime getDateTimeFromTimestamp(long timestamp)
	{
		return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp);
	}

	/// <summary>Up to maxParts units from days down to seconds, starting at the first non-zero unit, e.g. "1d 02h 05m".</summary>
	public static string timeInSecondsToDHMS(long seconds, int maxParts = 2, bool padded = false)
	{
		if (seconds < 0)
		{
			seconds = 0;
		}
		long[] values = { seconds / SECONDS_A_DAY, (seconds % SECONDS_A_DAY) / 3600, (seconds % 3600) / 60, seconds % 60 };
		string[] units = { "d", "h", "m", "s" };
		List<string> parts = new List<string>();
		for (int i = 0; i < values.Length && parts.Count < maxParts; i++)
		{
			if (parts.Count == 0 && values[i] == 0 && i < values.Length - 1)
			{
				continue;
			}
			string number = (padded && parts.Count > 0) ? values[i].ToString("D2") : values[i].ToString();
			parts.Add(number + units[i]);
		}
		return string.Join(" ", parts.ToArray());
	}

	/// <summary>"HH:MM:SS"; without alwaysShowHours an hour-less time is "MM:SS".</summary>
	public static string timeInSecondsToHMS(long seconds, bool alwaysShowHours = true)
	{
		if (seconds < 0)
		{
			seconds = 0;
		}
		long hours = seconds / 3600;
		long minutes = (seconds % 3600) / 60;
		long secs = seconds % 60;
		if (hours == 0 && !alwaysShowHours)
		{
			return string.Format("{0:D2}:{1:D2}", minutes, secs);
		}
		return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, secs);
	}

	public static string timeInSecondsToMS(float seconds)
	{
		long total = (long)Mathf.Max(0f, seconds);
		return string.Format("{0:D2}:{1:D2}", total / 60, total % 60);
	}

	/// <summary>"1.2.3" becomes 1002003 (three digits per part), so versions compare as numbers.</summary>
	public static long VersionStringToLong(string version)
	{
		long result = 0;
		if (string.IsNullOrEmpty(version))
		{
			return result;
		}
		string[] parts = version.Split('.');
		for (int i = 0; i < 3; i++)
		{
			long part = 0;
			if (i < parts.Length)
			{
				long.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out part);
			}
			result = result * 1000 + part;
		}
		return result;
	}

	/// <summary>Parses a comma separated list like "50, 500, 2500"; entries that are not numbers are skipped.</summary>
	public static int[] getArrayOfIntsFromString(string text)
	{
		List<int> result = new List<int>();
		if (string.IsNullOrEmpty(text))
		{
			return result.ToArray();
		}
		foreach (string entry in text.Split(','))
		{
			int value;
			if (int.TryParse(entry.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				result.Add(value);
			}
		}
		return result.ToArray();
	}

	// The SWIM SDK's files (src/Swim) call these by the plain name Utils, which finds this class: they are the SDK's own.
	public static string NotNullString(string text) => Swim.Social.Internal.Utils.NotNullString(text);

	public static T DeserializeData<T>(string data) where T : class => Swim.Social.Internal.Utils.DeserializeData<T>(data);

	/// <summary>Maps value from [fromMin, fromMax] to [toMin, toMax] linearly (no clamping).</summary>
	public static float ScaleValue(float value, float fromMin, float fromMax, float toMin, float toMax)
	{
		if (Mathf.Approximately(fromMax, fromMin))
		{
			return toMin;
		}
		return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
	}

	/// <summary>count points on a horizontal circle around center; the last point closes the circle.</summary>
	public static Vector3[] getCirclePoints(Vector3 center, float radius, int count)
	{
		Vector3[] points = new Vector3[count];
		for (int i = 0; i < count; i++)
		{
			float angle = (count > 1 ? i / (float)(count - 1) : 0f) * Mathf.PI * 2f;
			points[i] = center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
		}
		return points;
	}

	public static int random(int maxExclusive)
	{
		return UnityEngine.Random.Range(0, maxExclusive);
	}

	public static float random(float max)
	{
		return UnityEngine.Random.Range(0f, max);
	}

	public static T randomFromArray<T>(T[] array)
	{
		return array[UnityEngine.Random.Range(0, array.Length)];
	}

	public static T RandomEntry<T>(IList<T> list)
	{
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	/// <summary>Index picked with probability proportional to its weight; -1 when there is nothing to pick.</summary>
	public static int PickRandomIndex(IList<float> weights)
	{
		float total = 0f;
		foreach (float weight in weights)
		{
			total += Mathf.Max(0f, weight);
		}
		if (weights.Count == 0)
		{
			return -1;
		}
		if (total <= 0f)
		{
			return UnityEngine.Random.Range(0, weights.Count);
		}
		float pick = UnityEngine.Random.Range(0f, total);
		float cumulative = 0f;
		for (int i = 0; i < weights.Count; i++)
		{
			cumulative += Mathf.Max(0f, weights[i]);
			if (pick < cumulative)
			{
				return i;
			}
		}
		return weights.Count - 1;
	}

	public static bool isInArray<T>(T value, T[] array)
	{
		return array != null && Array.IndexOf(array, value) >= 0;
	}

	public static bool isHealthTypeInArray(HealthType type, HealthType[] types)
	{
		return isInArray(type, types);
	}

	/// <summary>Runs the trials in order until one reports success.</summary>
	public static bool SequencedTrials<T>(T data, params Func<T, bool>[] trials)
	{
		foreach (Func<T, bool> trial in trials)
		{
			try
			{
				if (trial(data))
				{
					return true;
				}
			}
			catch (Exception e)
			{
				Debug.Log("Utils.SequencedTrials: trial failed: " + e.Message);
			}
		}
		return false;
	}

	public static GameObject findGameObjectRecursively(Transform parent, string name)
	{
		foreach (Transform child in parent)
		{
			if (child.name == name)
			{
				return child.gameObject;
			}
			GameObject found = findGameObjectRecursively(child, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static GameObject findGameObjectWithTagRecursively(Transform parent, string tag)
	{
		foreach (Transform child in parent)
		{
			if (child.gameObject.tag == tag)
			{
				return child.gameObject;
			}
			GameObject found = findGameObjectWithTagRecursively(child, tag);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static Canvas findParentCanvas(GameObject gameObject)
	{
		Transform current = gameObject.transform;
		while (current != null)
		{
			Canvas canvas = current.GetComponent<Canvas>();
			if (canvas != null)
			{
				return canvas;
			}
			current = current.parent;
		}
		return null;
	}

	/// <summary>Whether the Android activity class is present; off Android nothing can block it.</summary>
	public static bool IsAndroidActivityAlive(string activityClassName)
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			return true;
		}
		try
		{
			using (AndroidJavaClass activityClass = new AndroidJavaClass(activityClassName))
			{
				return activityClass != null;
			}
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>The device's Android API level; 0 off Android.</summary>
	public static int GetSDKLevel()
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			return 0;
		}
		using (AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION"))
		{
			return version.GetStatic<int>("SDK_INT");
		}
	}

	/// <summary>Swrve is up and its remote resources have arrived, so resource attributes read remote values.</summary>
	public static bool isSwrveInitializedAndDownloadedResources()
	{
		return SWRVE.IsInitializedAndResourcesDownloaded();
	}

	/// <summary>Asks the store to restore earlier purchases again (when the store is up).</summary>
	public static void repeatAutoRestore()
	{
		if (ShopManager.Instance != null && ShopManager.Instance.IsInitialized())
		{
			ShopManager.Instance.RestorePurchases();
		}
	}

	/// <summary>A drag only starts after the finger moved about 2 mm, so taps on scroll views are not taken for swipes.</summary>
	public static void FixTapSwipeProblem()
	{
		if (EventSystem.current != null)
		{
			float dpi = Screen.dpi > 0 ? Screen.dpi : 160f;
			EventSystem.current.pixelDragThreshold = Mathf.Max(5, (int)(dpi * 2f / 25.4f));
		}
	}

	public static void ForceQuit()
	{
		Application.Quit();
	}
}
