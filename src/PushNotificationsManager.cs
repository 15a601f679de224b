/*
 * Keeps a saved list of pending local notifications and mirrors it into the
 * SimpleAndroidNotifications NotificationManager. Callers go through ScheduleLocalNotification,
 * CancelNotification or CancelAllNotifications. Each change edits the AndroidNotifications list,
 * saves it to PlayerPrefs as base64 DataContract XML, cancels every OS notification and re-sends
 * the remaining future entries, since the code reaches the plugin only through CancelAll and
 * SendCustom. The AndroidNotificationsScheduled flag links cancelling and sending:
 * ScheduleAndroidNotifications does nothing until CancelAndroidNotifications has cleared it. A
 * coroutine polls every NotificationsCheckInterval seconds to prune entries that are about to
 * fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Serialization;
using UnityEngine;

public class PushNotificationsManager : MonoBehaviour
{
	private static PushNotificationsManager instance;
	/// <summary>
	/// Poll period of the pruning coroutine, in real-time seconds. It is also how far ahead that
	/// coroutine prunes, and plus 10 it is the minimum delay for a new entry (20 seconds at the
	/// current value).
	/// </summary>
	int NotificationsCheckInterval = 10;

	/// <summary>
	/// PlayerPrefs key under which the serialised list is stored.
	/// </summary>
	string AndroidNotificationsKey = "ANDROIDNOTS";
	string AndroidNofiticationsGroupName = "Space Pioneer";
	string AndroidNofiticationsChannelId = "Space Pioneer";
	bool ApplicationHasFocus = true;

	/// <summary>
	/// Starts true, so entries loaded at startup are not re-sent to the OS until something calls
	/// CancelAndroidNotifications, which clears it; a scheduling pass sets it again.
	/// </summary>
	bool AndroidNotificationsScheduled = true;

	[Serializable]
	struct AndroidPushNotification
	{
		/// <summary>
		/// Cast to int and used as the OS notification id; CreateAndroidNotification updates an
		/// entry with a matching id instead of adding one, so the list holds at most one entry per
		/// id value.
		/// </summary>
		public LocalPushNotificationIds Id;
		/// <summary>
		/// Absolute time in Utils.getSystemTimestamp units, built as now plus the delay's whole
		/// seconds, so both sides are treated as seconds.
		/// </summary>
		public long ScheduledTime;
		public string Title;
		public string Message;
		public string ChannelName;
	}
	


	List<AndroidPushNotification> AndroidNotifications = new List<AndroidPushNotification>();


	public static PushNotificationsManager Instance
	{
		get
		{
			// Unity's overloaded bool test, so a destroyed instance also yields null.
			if (!instance)
				return null;

			return instance.GetComponent<PushNotificationsManager>();
		}
	}

	void Awake()
	{
		// Keeps the first manager; any later copy destroys its whole GameObject and returns before
		// DontDestroyOnLoad.
		if (instance != null && instance != this)
		{
			Destroy(this.gameObject);
			return;
		}
		else
		{
			instance = this;
		}

		DontDestroyOnLoad(this.gameObject);
    }


	void Start()
	{
        ConsoleCommandManager.RegisterConsoleCommand("testnot", TestNot, "TestNot");

		// Enabled unconditionally here; ScheduleLocalNotification ignores requests while this is
		// false.
		GameData.Instance.allowedNotifications = true;
		// Loaded before the coroutine starts, so its first pruning pass sees the saved entries.
		LoadAndroidNotificationsFromPrefs();
		StartCoroutine(ClearIncomingNotifications());
		HashSet<string> CustomEvents = new HashSet<string>();
		CustomEvents.Add("custom_event");
		SwrveComponent.Instance.Config.PushNotificationEvents = CustomEvents;
		SwrveComponent.Instance.SDK.PushNotificationListener = new CustomPushNotificationListener();
	}

    /// <summary>
    /// Console test that schedules several ids at 30 to 110 seconds. All exceed the 20-second
    /// minimum for new entries, but any whose target hour falls in the 23:00–07:59 window are
    /// skipped.
    /// </summary>
    void TestNot()
    {
		ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_TEST, TimeSpan.FromSeconds(30), "Space Pioneer", "Test 1 after 30 seconds");
		ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_BASE_ATTACK, TimeSpan.FromSeconds(50), "Space Pioneer", "Test 2 after 50 seconds");
		ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_BASE_UPGRADECOMPLETE, TimeSpan.FromSeconds(70), "Space Pioneer", "Test 3 after 70 seconds");
		ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_CHEST, TimeSpan.FromSeconds(90), "Space Pioneer", "Test 4 after 90 seconds");
		ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_EVENTS, TimeSpan.FromSeconds(110), "Space Pioneer", "Test 5 after 110 seconds");

		ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_BASE_CLAIMCRYSTALS, TimeSpan.FromSeconds(30), "Space Pioneer", "Test 5 after 110 seconds");

	}

	string GetChannelName(LocalPushNotificationIds NotificationId)
	{
		// Ids without a case fall back to the common channel. Both event ids share one display
		// name but get separate channel ids in GetChannelId.
		switch (NotificationId)
		{
			case LocalPushNotificationIds.NOTIFY_CHEST:
				return Localizer.text("NOTIF_CHANNEL_REWARDS");
			case LocalPushNotificationIds.NOTIFY_BASE_UPGRADECOMPLETE:
				return Localizer.text("NOTIF_CHANNEL_RESEARCH_BASE");
			case LocalPushNotificationIds.NOTIFY_EVENTS:
				return Localizer.text("NOTIF_CHANNEL_EVENTS");
			case LocalPushNotificationIds.NOTIFY_EVENTS_END:
				return Localizer.text("NOTIF_CHANNEL_EVENTS");
			case LocalPushNotificationIds.NOTIFY_BASE_UNLOCKED:
				return Localizer.text("NOTIF_CHANNEL_RESEARCH_BASE");
			case LocalPushNotificationIds.NOTIFY_BASE_CLAIMCRYSTALS:
				return Localizer.text("NOTIFY_BASE_CLAIMCRYSTALS");
			default:
				return Localizer.text("NOTIF_CHANNEL_COMMON");
		}
	}


	string GetChannelId(LocalPushNotificationIds NotificationId)
	{
		string channelId = "com.fennoren.outerpioneer.";
		switch (NotificationId)
		{
			case LocalPushNotificationIds.NOTIFY_CHEST:
				channelId += "rewards";
				break;
			case LocalPushNotificationIds.NOTIFY_BASE_UPGRADECOMPLETE:
				channelId += "reserachbase";
				break;
			case LocalPushNotificationIds.NOTIFY_EVENTS:
				channelId += "events";
				break;
			case LocalPushNotificationIds.NOTIFY_EVENTS_END:
				channelId += "eventsend";
				break;
			case LocalPushNotificationIds.NOTIFY_BASE_UNLOCKED:
				channelId += "baseunlocked";
				break;
			case LocalPushNotificationIds.NOTIFY_BASE_CLAIMCRYSTALS:
                channelId += "claimcrystals";
				break;
			default:
				channelId += "common";
				break;
		}

		return channelId;
	}

	/// <summary>
	/// Every NotificationsCheckInterval seconds of real time (not scaled by timeScale), drops
	/// entries due before the next check. Example with interval 10 and now = 1000: an entry at 1009
	/// is removed, one at 1010 stays. Only when something was removed are all OS notifications
	/// cancelled, the rest re-sent and the list saved.
	/// </summary>
	IEnumerator ClearIncomingNotifications()
	{
		while (true)
		{
			yield return new WaitForSecondsRealtime(NotificationsCheckInterval);
			long TimeStamp = Utils.getSystemTimestamp();

			bool AdenExistingNotificationsWereCanceled = false;
			// Walks backwards so RemoveAt never shifts an item that has not been visited yet.
			for (int i = AndroidNotifications.Count - 1; i >= 0; i--)
			{
				if (AndroidNotifications[i].ScheduledTime < TimeStamp + NotificationsCheckInterval)
				{
					AdenExistingNotificationsWereCanceled = true;
					AndroidNotifications.RemoveAt(i);
				}
			}

			if (AdenExistingNotificationsWereCanceled)
			{
				CancelAndroidNotifications();
				ScheduleAndroidNotifications();
				SaveAndroidNotificationsToPrefs();
			}
		}
	}

	public void OnApplicationQuit()
    {
    }

	void SaveAndroidNotificationsToPrefs()
	{
		using (MemoryStream Memory = new MemoryStream())
		{
			DataContractSerializer ser = new DataContractSerializer(typeof(List<AndroidPushNotification>));
			ser.WriteObject(Memory, AndroidNotifications);

			byte[] data = Memory.GetBuffer();
			Memory.Close();

			string NotificationsString = Convert.ToBase64String(data);
			PlayerPrefs.SetString(AndroidNotificationsKey, NotificationsString);
			// Flushes at once rather than waiting for Unity to write prefs on exit.
			PlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// A missing or empty key leaves the current list untouched. Otherwise the list is replaced,
	/// and it stays empty when the decoded bytes are empty or ReadObject throws.
	/// </summary>
	void LoadAndroidNotificationsFromPrefs()
	{
		if (!string.IsNullOrEmpty(PlayerPrefs.GetString(AndroidNotificationsKey)))
		{
			string NotificationsString = PlayerPrefs.GetString(AndroidNotificationsKey);
			byte[] data = System.Convert.FromBase64String(NotificationsString);
			AndroidNotifications = new List<AndroidPushNotification>();

			if (data.Length > 0)
			{
				using (MemoryStream Memory = new MemoryStream())
				{
					Memory.Write(data, 0, data.Length);
					// Rewinds after writing so ReadObject starts at the first byte.
					Memory.Seek(0, SeekOrigin.Begin);

					DataContractSerializer Ser = new DataContractSerializer(typeof(List<AndroidPushNotification>));
					try
					{
						AndroidNotifications = (List<AndroidPushNotification>)Ser.ReadObject(Memory);
					}
					catch (Exception)
					{
					}

					Memory.Close();
				}
			}
		}
	}
	/// <summary>
	/// Calls the plugin's CancelAll and clears the flag so the next ScheduleAndroidNotifications
	/// call actually sends.
	/// </summary>
	void CancelAndroidNotifications()
	{
		Assets.SimpleAndroidNotifications.NotificationManager.CancelAll();
		AndroidNotificationsScheduled = false;
	}

	/// <summary>
	/// Re-sends each future entry with its remaining delay; for example ScheduledTime 1300 at now
	/// 1000 gives a 300-second delay. Entries already past are removed, and the list is saved if
	/// any were. It does nothing unless CancelAndroidNotifications ran since the last pass, which
	/// keeps the same list from being sent twice.
	/// </summary>
	void ScheduleAndroidNotifications()
	{
		if (!AndroidNotificationsScheduled && AndroidNotifications.Count > 0)
		{
			long TimeStamp = Utils.getSystemTimestamp();
			bool AdenExistingNotificationsWereCanceled = false;
			for (int i = AndroidNotifications.Count-1; i >= 0; i--)
			{				
				AndroidPushNotification PN = AndroidNotifications[i];
				if (PN.ScheduledTime > TimeStamp)
				{
					long Delay = AndroidNotifications[i].ScheduledTime - TimeStamp;
					Assets.SimpleAndroidNotifications.NotificationParams AN = new Assets.SimpleAndroidNotifications.NotificationParams();
					AN.Id = (int)AndroidNotifications[i].Id;
					AN.Delay = TimeSpan.FromSeconds(Delay);
					AN.Title = AndroidNotifications[i].Title;
					AN.Message = AndroidNotifications[i].Message;
					AN.Ticker = AndroidNotifications[i].Message;
					AN.Sound = true;
					AN.Vibrate = true;
					AN.Light = true;
					AN.SmallIcon = Assets.SimpleAndroidNotifications.NotificationIcon.SpacePioneer;
					
					AN.SmallIconColor = ListConfig<ColorSpecs,ColorIds>.getSpecs(ColorIds.COLOR_GALACTIC).color;

					AN.LargeIcon = "app_icon";
					AN.GroupName = AndroidNofiticationsGroupName;
					AN.GroupSummary = Localizer.text("NOTIF_GROUP_SUMMARY");
					AN.Multiline = true;
					// Channel id and name are derived from the notification id, not from the
					// stored ChannelName.
					AN.ChannelId = GetChannelId(AndroidNotifications[i].Id);
					AN.ChannelName = GetChannelName(AndroidNotifications[i].Id);
					AN.CustomSound = "notify";
					Assets.SimpleAndroidNotifications.NotificationManager.SendCustom(AN);
				}
				else
				{
					AndroidNotifications.RemoveAt(i);
					AdenExistingNotificationsWereCanceled = true;
				}
			}
			if (AdenExistingNotificationsWereCanceled)
            {
                SaveAndroidNotificationsToPrefs();
            }
			// Marks the pass done; with an empty list this block is skipped and the flag stays
			// false.
			AndroidNotificationsScheduled = true;
        }
	}

	/// <summary>
	/// Removes every entry with this id, then cancels and re-sends the rest. It does not save;
	/// CancelNotification saves afterwards.
	/// </summary>
	void RemoveAndroidNotification(LocalPushNotificationIds Id)
	{
		for (int i = AndroidNotifications.Count - 1; i >= 0; i--)
		{
			if (AndroidNotifications[i].Id == Id)
			{
				AndroidNotifications.RemoveAt(i);
			}
		}
		CancelAndroidNotifications();
		ScheduleAndroidNotifications();
	}

	/// <summary>
	/// Updates the entry with the same id in place, or adds a new one only when the delay exceeds
	/// NotificationsCheckInterval + 10 seconds. With the interval at 10, a new 15-second request is
	/// dropped and a 30-second one is kept. In both cases the list is saved and all OS
	/// notifications re-sent.
	/// </summary>
	void CreateAndroidNotification(LocalPushNotificationIds Id, TimeSpan delay, string title, string message, string channel = "")
	{
		int Index = -1;
		long Now = Utils.getSystemTimestamp();
		for (int i = 0; i < AndroidNotifications.Count; i++)
		{
			if (AndroidNotifications[i].Id == Id)
			{
				
				AndroidPushNotification PN = AndroidNotifications[i];
				PN.ScheduledTime = Now + (long)delay.TotalSeconds;
				PN.Title = title;
				PN.Message = message;
				if (!string.IsNullOrEmpty(channel))
				{
					PN.ChannelName = channel;
				}
				// Writes the modified copy back, because the list holds structs and PN is a copy.
				AndroidNotifications[i] = PN;
				Index = i;
				break;
			}
		}

		if (Index == -1)
		{
			if ((long)delay.TotalSeconds > NotificationsCheckInterval + 10)
			{
				AndroidPushNotification AN = new AndroidPushNotification();
				AN.Id = Id;
				AN.ScheduledTime = Now + (long)delay.TotalSeconds;
				AN.Title = title;
				AN.Message = message;

				AndroidNotifications.Add(AN);
			}
		}
		SaveAndroidNotificationsToPrefs();
		CancelAndroidNotifications();
		ScheduleAndroidNotifications();
	}

	/// <summary>
	/// Replaces any pending notification with this id. It skips requests while notifications are
	/// disallowed or when the target local hour is 23 or earlier than 8. Example: at 22:50 a
	/// 20-minute delay lands at 23:10, hour 23, so nothing is scheduled and the old entry is kept.
	/// </summary>
	public void ScheduleLocalNotification(LocalPushNotificationIds Id, TimeSpan delay, string title, string message)
	{
		DateTime TargetTime = DateTime.Now + delay;
		const int EARLIEST_TIME_TO_NOTIFY_HOUR = 23;
		const int LATEST_TIME_TO_NOTIFY_HOUR = 8;
		int TimeHour = TargetTime.Hour;
		bool TimeCanBeNoon = TimeHour >= EARLIEST_TIME_TO_NOTIFY_HOUR || TimeHour < LATEST_TIME_TO_NOTIFY_HOUR;
		if (GameData.Instance.allowedNotifications && !TimeCanBeNoon)
		{
			// Removing first means CreateAndroidNotification always takes its add path from here,
			// so the 20-second minimum applies to every call.
			CancelNotification(Id);

			int NotificationId = (int)Id;
			CreateAndroidNotification(Id, delay, title, message, string.Empty);
		}
	}

	/// <summary>
	/// Repeats the push-event setup done in Start.
	/// </summary>
	public void Register()
	{
		HashSet<string> CustomEvents = new HashSet<string>();
		CustomEvents.Add("custom_event");
		SwrveComponent.Instance.Config.PushNotificationEvents = CustomEvents;
	}
	
	public void CancelNotification(LocalPushNotificationIds Id)
	{
		int NotificationId = (int)Id;
		RemoveAndroidNotification(Id);
		// Persists the list after RemoveAndroidNotification has cancelled and re-sent it.
		SaveAndroidNotificationsToPrefs();
	}
	
	/// <summary>
	/// Drops every entry, cancels all OS notifications and saves the empty list. Nothing is
	/// re-sent, because ScheduleAndroidNotifications skips an empty list.
	/// </summary>
	public void CancelAllNotifications()
	{
		AndroidNotifications = new List<AndroidPushNotification>();
		CancelAndroidNotifications();
		SaveAndroidNotificationsToPrefs();
	}

	
}
