/*
 * Fetches the friends list through the native friends layer. OnExecutionStart sends only the
 * AskID, label and static callback. When the native side answers, the callback wraps the friends
 * pointer as a DataArray of player data, finds and removes the ask by ID, and OnGetFriendsComplete
 * stores the label, friends and success flag before marking the ask finished.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;
using System.Runtime.InteropServices;

namespace Swim.Social
{
	public class GetFriendsAsk : Ask
	{
		public string Label { get; set; }

		#region Ask Functions
		protected override void OnExecutionStart()
		{
			NativeFriendsFunctions.GetFriends(AskID, Utils.NotNullString(Label), Callback_OnGetFriendsComplete);
		}

		internal void OnGetFriendsComplete(string Label, DataArray<SCPlayerData> FriendsArray, bool Succeded)
		{
			Result_Label = Label;
			Result_Succeded = Succeded;
			Result_Friends = FriendsArray;

			MarkAsFinished();
		}
		#endregion

		#region Results
		public DataArray<SCPlayerData> Result_Friends { get; private set; }
		public bool Result_Succeded { get; private set; }
		#endregion

		#region Delegate Functions

		[MonoPInvokeCallbackAttribute(typeof(NativeFriendsFunctions.OnGetFriendsCompleteDelegate))]
		private static void Callback_OnGetFriendsComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)]string Label, IntPtr FriendsArrayPtr, bool Succeded)
		{
			var FriendsArray = new DataArray<SCPlayerData>(FriendsArrayPtr);

			// Null means no pending GetFriendsAsk has this ID; the friends data is logged and
			// dropped.
			var Ask = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<GetFriendsAsk>(AskID);
			if (Ask == null)
			{
				Debug.LogError("Callback_OnGetFriendsComplete: Ask not found with id: " + AskID);
				return;
			}

			Ask.OnGetFriendsComplete(Label, FriendsArray, Succeded);
		}

		#endregion
	}
}
