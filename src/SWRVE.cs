using System;
using System.Collections.Generic;
using System.Globalization;
using Swrve;
using UnityEngine;

/// <summary>
/// The game's analytics and remote-config front over the Swrve SDK (SwrveComponent.Instance.SDK):
/// events, currency given, purchases, IAPs, user properties, and resource attributes that fall back
/// to the caller's default.
/// </summary>
public static class SWRVE
{
	/// <summary>Payload of an event: named parameters, written as invariant-culture text.</summary>
	public class EventBuilder
	{
		private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

		public EventBuilder AddParam(string name, object value)
		{
			if (!string.IsNullOrEmpty(name))
			{
				parameters[name] = ToText(value);
			}
			return this;
		}

		public Dictionary<string, string> Build()
		{
			return new Dictionary<string, string>(parameters);
		}
	}

	/// <summary>User properties waiting to be sent; a value equal to the one last sent is not sent again.</summary>
	public class UserPropertiesBuilder
	{
		private readonly Dictionary<string, string> lastSent = new Dictionary<string, string>();
		private readonly Dictionary<string, string> pending = new Dictionary<string, string>();

		public void SetUserPropertiesToSendIfChanged(string name, object value)
		{
			string text = ToText(value);
			string sent;
			if (lastSent.TryGetValue(name, out sent) && sent == text)
			{
				pending.Remove(name);
				return;
			}
			pending[name] = text;
		}

		/// <summary>The pending properties (all known ones when forced), marked as sent.</summary>
		public Dictionary<string, string> TakeToSend(bool force)
		{
			Dictionary<string, string> result = new Dictionary<string, string>(force ? lastSent : new Dictionary<string, string>());
			foreach (KeyValuePair<string, string> entry in pending)
			{
				result[entry.Key] = entry.Value;
				lastSent[entry.Key] = entry.Value;
			}
			pending.Clear();
			return result;
		}
	}

	public static readonly UserPropertiesBuilder userPropertiesBuilder = new UserPropertiesBuilder();

	private static string ToText(object value)
	{
		if (value == null)
		{
			return string.Empty;
		}
		if (value is bool)
		{
			return ((bool)value) ? "true" : "false";
		}
		IFormattable formattable = value as IFormattable;
		return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
	}

	private static SwrveSDK SDK
	{
		get
		{
			if (SwrveComponent.Instance == null || SwrveComponent.Instance.SDK == null || !SwrveComponent.Instance.SDK.Initialised)
			{
				return null;
			}
			return SwrveComponent.Instance.SDK;
		}
	}

	public static bool IsInitializedAndResourcesDownloaded()
	{
		return SDK != null && SDK.ResourceManager.Downloaded;
	}

	public static void SendEvent(string name, EventBuilder payload = null)
	{
		SwrveSDK sdk = SDK;
		if (sdk == null || string.IsNullOrEmpty(name))
		{
			return;
		}
		sdk.NamedEvent(name, payload != null ? payload.Build() : null);
	}

	/// <summary>Currency the player was given ("HC" gems, "SC" coins), with where it came from and the player's level.</summary>
	public static void SendCurrencyGiven(string currency, int amount, string sourceWhere, int level)
	{
		SwrveSDK sdk = SDK;
		if (sdk == null)
		{
			return;
		}
		sdk.CurrencyGiven(currency, amount);
		sdk.NamedEvent("economy.currencyGiven", new EventBuilder().AddParam("currency", currency).AddParam("amount", amount).AddParam("source", sourceWhere).AddParam("topMission", level).Build());
	}

	/// <summary>An in-game purchase of an item paid with in-game currency.</summary>
	public static void SendPurchase(string item, string currency, int cost, int quantity)
	{
		SwrveSDK sdk = SDK;
		if (sdk == null)
		{
			return;
		}
		sdk.Purchase(item, currency, cost, quantity);
	}

	/// <summary>A real-money purchase.</summary>
	public static void SendIAPEvent(int quantity, string productId, float price, string currency, string receipt, string signature, string transactionId, IapRewards rewards)
	{
		SwrveSDK sdk = SDK;
		if (sdk == null)
		{
			return;
		}
		sdk.Iap(quantity, productId, price, currency);
	}

	/// <summary>Sends the user properties that changed since the last send (all of them when forced).</summary>
	public static void SendUserAttributes(bool force = false)
	{
		SwrveSDK sdk = SDK;
		if (sdk == null)
		{
			return;
		}
		Dictionary<string, string> attributes = userPropertiesBuilder.TakeToSend(force);
		if (attributes.Count == 0)
		{
			return;
		}
		sdk.UserUpdate(attributes);
	}

	/// <summary>Tells Swrve whether the player allows notifications.</summary>
	public static void SetPushNotificationsEnabledState()
	{
		bool allowed = GameData.Instance != null && GameData.Instance.allowedNotifications;
		if (SwrveComponent.Instance != null && SwrveComponent.Instance.Config != null)
		{
			SwrveComponent.Instance.Config.PushNotificationEnabled = allowed;
		}
	}

	public static T GetResourceAttribute<T>(string resource, string attribute, T defaultValue)
	{
		SwrveSDK sdk = SDK;
		if (sdk == null || string.IsNullOrEmpty(resource) || string.IsNullOrEmpty(attribute))
		{
			return defaultValue;
		}
		return sdk.ResourceManager.GetResourceAttribute(resource, attribute, defaultValue);
	}

	private static bool HasResourceAttribute(string resource, string attribute)
	{
		SwrveSDK sdk = SDK;
		if (sdk == null)
		{
			return false;
		}
		SwrveResource found = sdk.ResourceManager.GetResource(resource);
		return found != null && found.AttributeExists(attribute);
	}

	/// <summary>A comma separated remote list read as T[]; the default when it is missing or any element does not read as T.</summary>
	public static T[] GetResourceAttributeArray<T>(string resource, string attribute, T[] defaultValue)
	{
		string raw = GetResourceAttribute<string>(resource, attribute, null);
		if (string.IsNullOrEmpty(raw))
		{
			return defaultValue;
		}
		string[] parts = raw.Split(',');
		T[] result = new T[parts.Length];
		Type type = typeof(T);
		try
		{
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i].Trim();
				if (type == typeof(string))
				{
					result[i] = (T)(object)part;
				}
				else if (type.IsEnum)
				{
					result[i] = (T)Enum.Parse(type, part, true);
				}
				else
				{
					result[i] = (T)Convert.ChangeType(part, type, CultureInfo.InvariantCulture);
				}
			}
		}
		catch (Exception)
		{
			return defaultValue;
		}
		return result;
	}

	private static string PlatformSuffix
	{
		get { return Application.platform == RuntimePlatform.IPhonePlayer ? "_iOS" : "_Android"; }
	}

	/// <summary>The attribute for this platform ("Name_Android" / "Name_iOS") when set, else the plain one, else the default.</summary>
	public static T GetPlatformSpecificResourceAttribute<T>(string resource, string attribute, T defaultValue)
	{
		string platformAttribute = attribute + PlatformSuffix;
		if (HasResourceAttribute(resource, platformAttribute))
		{
			return GetResourceAttribute(resource, platformAttribute, defaultValue);
		}
		return GetResourceAttribute(resource, attribute, defaultValue);
	}

	/// <summary>
	/// As the platform-specific read, first for the player's tier ("Name_Payer" or "Name_NonPayer", with the
	/// platform suffix, then without).
	/// </summary>
	public static T GetTierAndPlatformSpecificResourceAttribute<T>(string resource, string attribute, T defaultValue)
	{
		bool paying = GameData.Instance != null && GameData.Instance.IsPayingUser();
		string tierAttribute = attribute + (paying ? "_Payer" : "_NonPayer");
		if (HasResourceAttribute(resource, tierAttribute + PlatformSuffix) || HasResourceAttribute(resource, tierAttribute))
		{
			return GetPlatformSpecificResourceAttribute(resource, tierAttribute, defaultValue);
		}
		return GetPlatformSpecificResourceAttribute(resource, attribute, defaultValue);
	}
}
