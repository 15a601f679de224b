/*
 * Fetches messages through the native message layer. OnExecutionStart sends only the AskID, label
 * and static callback. The callback wraps the returned pointer as a DataArray of messages, finds
 * and removes the ask by ID, and OnGetMessagesComplete stores the label, messages and success
 * flag, then marks the ask finished.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;
using System.Runtime.InteropServices;

namespace Swim.Social
{
	public class GetMessagesAsk : Ask
	{
		public string Label { get; set; }

		#region Ask Functions
		protected override void OnExecutionStart()
		{
			NativeMessageFunctions.GetMessages(AskID, Utils.NotNullString(Label), Callback_OnGetMessagesComplete);
		}

		internal void OnGetMessagesComplete(string Label, DataArray<SCMessage> Messages, bool Succeded)
		{
			Result_Label = Label;
			Result_Succeded = Succeded;
			Result_Messages = Messages;

			MarkAsFinished();
		}

		#endregion

		#region Results
		public DataArray<SCMessage> Result_Messages { get; private set; }
		public bool Result_Succeded { get; private set; }
		#endregion

		#region Delegate Functions

		[MonoPInvokeCallbackAttribute(typeof(NativeMessageFunctions.SCOnGetMessagesCompleteDelegate))]
		private static void Callback_OnGetMessagesComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)]string Label, IntPtr MessagesArray, bool Succeded)
		{
			var Messages = new DataArray<SCMessage>(MessagesArray);

			// Null means no pending GetMessagesAsk has this ID; the messages are logged and
			// dropped.
			var Ask = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<GetMessagesAsk>(AskID);
			if (Ask == null)
			{
				Debug.LogError("Callback_OnGetMessagesComplete: Ask not found with id: " + AskID);
				return;
			}

			Ask.OnGetMessagesComplete(Label, Messages, Succeded);
		}

		#endregion
	}
}
