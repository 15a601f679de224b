// Stand-in for the Simple Android Notifications plugin (local notifications): keeps the notifications scheduled with SendCustom until they are due or CancelAll removes them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon
	{
		SpacePioneer
	}

	public class NotificationParams
	{
		public int Id;
		public TimeSpan Delay;
		public string Title;
		public string Message;
		public string Ticker;
		public bool Sound = true;
		public bool Vibrate = true;
		public bool Light = true;
		public NotificationIcon SmallIcon;
		public Color SmallIconColor;
		public string LargeIcon;
		public string GroupName;
		public string GroupSummary;
		public bool Multiline;
		public string ChannelId;
		public string ChannelName;
		public string CustomSound;

		// When the notification is due (UTC), set when it is scheduled.
		public DateTime DueTime;
	}

	public static class NotificationManager
	{
		private static readonly List<NotificationParams> scheduled = new List<NotificationParams>();

		/// <summary>The notifications still waiting, due ones dropped.</summary>
		public static List<NotificationParams> Scheduled
		{
			get
			{
				DateTime now = DateTime.UtcNow;
				scheduled.RemoveAll(n => n.DueTime <= now);
				return new List<NotificationParams>(scheduled);
			}
		}

		/// <summary>Schedules the notification after its delay; one with the same id is replaced.</summary>
		public static void SendCustom(NotificationParams notification)
		{
			if (notification == null)
			{
				return;
			}
			notification.DueTime = DateTime.UtcNow + notification.Delay;
			scheduled.RemoveAll(n => n.Id == notification.Id);
			scheduled.Add(notification);
			Debug.Log("Local notification " + notification.Id + " scheduled in " + notification.Delay + ": " + notification.Title + " - " + notification.Message);
		}

		public static void CancelAll()
		{
			scheduled.Clear();
		}
	}
}
