/*
 * Asks the native message layer to delete messages and finishes with only a label and a success
 * flag. OnExecutionStart passes the AskID and static callback; the callback finds and removes the
 * ask by ID, then OnDeleteMessagesComplete records the results and marks it finished.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;
using System.Runtime.InteropServices;

namespace Swim.Social
{
	public class DeleteMessagesAsk : Ask
	{
		public string Label { get; set; }

		#region Ask Functions
		protected override void OnExecutionStart()
		{
			NativeMessageFunctions.DeleteMessages(AskID, Utils.NotNullString(Label), Callback_OnDeleteMessagesComplete);
		}

		internal void OnDeleteMessagesComplete(string Label, bool Succeded)
		{
			Result_Label = Label;
			Result_Succeded = Succeded;

			MarkAsFinished();
		}

		#endregion

		#region Results

		public bool Result_Succeded { get; private set; }

		#endregion

		#region Delegate Functions

		[MonoPInvokeCallbackAttribute(typeof(NativeMessageFunctions.SCOnDeleteMessagesCompleteDelegate))]
		private static void Callback_OnDeleteMessagesComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)]string Label, bool Succeded)
		{
			// A null lookup means no pending ask of this type has the ID; the result is logged and
			// dropped.
			var Ask = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<DeleteMessagesAsk>(AskID);
			if (Ask == null)
			{
				Debug.LogError("Callback_OnGetFriendsComplete: Ask not found with id: " + AskID);
				return;
			}

			Ask.OnDeleteMessagesComplete(Label, Succeded);
		}

		#endregion
	}
}
