/*
 * Sends a request to add friends by account ID through native code and gets the outcome back
 * through a static native callback. Callers fill Label, AccountIDs and optionally Networks before
 * execution. The callback finds the request by its AskID and removes it from the SDK's pending
 * set. It then stores the label, success flag and returned friend array before marking the request
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Swim.Social.Internal;
using UnityEngine;

namespace Swim.Social
{
	public class AddFriendsAsk : Ask
	{
		public string Label { get; set; }
		public List<int> AccountIDs { get; private set; }
		public DataArray<SCNetworkData> Networks { get; set; }

		public AddFriendsAsk()
		{
			AccountIDs = new List<int>();
		}

		protected override void OnExecutionStart()
		{
			// The list is copied to an array and its count is passed alongside, because the native
			// call takes an array and a length.
			int[] accountIDs = AccountIDs.ToArray();

			if (Networks == null) {
				// A null Networks is replaced by an array wrapping a zero pointer, so the native
				// call is never handed a null object.
				Networks = new DataArray<SCNetworkData>(IntPtr.Zero);
			}

			NativeFriendsFunctions.AddFriends(AskID, Utils.NotNullString(Label), Callback_OnAddFriendsComplete,
				accountIDs, AccountIDs.Count, Networks);
		}

		internal void OnAddFriendsComplete(string Label, DataArray<SCPlayerData> FriendsArray, bool Succeded)
		{
			this.Result_Label = Label;
			this.Result_Succeded = Succeded;
			this.Result_Friends = FriendsArray;
			MarkAsFinished();
		}

		public DataArray<SCPlayerData> Result_Friends { get; private set; }
		public bool Result_Succeded { get; private set; }

		/// <summary>
		/// The attribute lets this static method be handed to native code as a function pointer.
		/// The native friend array is wrapped before the lookup, and an unknown AskID only logs an
		/// error.
		/// </summary>
		[MonoPInvokeCallback(typeof(NativeFriendsFunctions.OnAddFriendsCompleteDelegate))]
		static void Callback_OnAddFriendsComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, IntPtr FriendsArrayPtr, bool Succeded)
		{
			DataArray<SCPlayerData> friendsArray = new DataArray<SCPlayerData>(FriendsArrayPtr);

			AddFriendsAsk addFriendsAsk = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<AddFriendsAsk>(AskID);

			if (addFriendsAsk == null) {
				Debug.LogError("Callback_OnAddFriendsComplete: Ask not found with id: " + AskID);
				return;
			}
			addFriendsAsk.OnAddFriendsComplete(Label, friendsArray, Succeded);
		}
	}
}
