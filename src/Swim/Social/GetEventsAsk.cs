/*
 * Requests events from the native configs-and-events layer, passing EndTime along with the label.
 * The callback wraps the returned pointer as a DataArray of event data, looks up and removes the
 * ask by ID, and OnGetEventsComplete stores the label, events and success flag before marking the
 * ask finished.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;
using System.Runtime.InteropServices;

namespace Swim.Social
{
	public class GetEventsAsk : Ask
	{
		public string Label { get; set; }
		/// <summary>
		/// Sent to the native call as is, with no check here; if never set it goes out as 0.
		/// </summary>
		public Int64 EndTime { get; set; }

		#region Ask Functions
		protected override void OnExecutionStart()
		{
			NativeConfigsAndEventsFunctions.GetEvents(AskID, Utils.NotNullString(Label), EndTime, Callback_OnGetEventsComplete);
		}

		internal void OnGetEventsComplete(string Label, DataArray<SCEventData> EventsArray, bool Succeded)
		{
			Result_Label = Label;
			Result_Succeded = Succeded;
			Result_Events = EventsArray;

			MarkAsFinished();
		}
		#endregion

		#region Results
		public DataArray<SCEventData> Result_Events { get; private set; }
		public bool Result_Succeded { get; private set; }
		#endregion

		#region Delegate Functions
		[MonoPInvokeCallbackAttribute(typeof(NativeConfigsAndEventsFunctions.OnGetConfigsCompleteDelegate))]
		private static void Callback_OnGetEventsComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)]string Label, IntPtr EventArrayPtr, bool Succeded)
		{
			var Events = new DataArray<SCEventData>(EventArrayPtr);

			// Null means no pending GetEventsAsk has this ID; the events are logged and dropped.
			var Ask = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<GetEventsAsk>(AskID);
			if (Ask == null)
			{
				Debug.LogError("Callback_OnGetConfigsComplete: Ask not found with id: " + AskID);
				return;
			}

			Ask.OnGetEventsComplete(Label, Events, Succeded);
		}
		#endregion
	}
}
