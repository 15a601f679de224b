/*
 * Asks native code to link a network identity to the account and routes each of its three possible
 * replies back to the matching request. OnExecutionStart passes the request fields along with
 * three static callbacks. Each callback finds and removes the request by AskID, then calls the
 * matching instance method. That method records which reply arrived, the label, the success flag
 * and any reply-specific data, and marks the request finished. Because lookup removes the request,
 * only the first reply for an ID reaches it, and later ones just log an error.
 */
using System;
using System.Runtime.InteropServices;
using Swim.Social.Internal;
using UnityEngine;

namespace Swim.Social
{
	public class AddNetworkAsk : Ask
	{
		public byte NetworkType { get; set; }
		public string NetworkID { get; set; }
		public bool ForceAdd { get; set; }
		public bool ForceReplace { get; set; }

		public AddNetworkAsk()
		{

		}

		protected override void OnExecutionStart()
		{
			// ForceAdd and ForceReplace are forwarded unchanged. The three callbacks cover
			// success, a duplicate network and a conflict with another player.
			NativeCheckInFunctions.AddNetwork(AskID, NetworkType, Utils.NotNullString(NetworkID), ForceAdd, ForceReplace,
				Callback_OnAddNetworkComplete,
				Callback_OnAddNetworkFailedDuplicate,
				Callback_OnAddNetworkFailedConflict);
		}

		internal void OnAddNetworkComplete(string Label, bool Succeded)
		{
			this.Result_CalledDelegateType = CalledDelegateType.Complete;
			this.Result_Label = Label;
			this.Result_Succeded = Succeded;
			MarkAsFinished();
		}

		internal void OnAddNetworkFailedDuplicate(string Label, byte NetworkType, bool Succeded)
		{
			this.Result_CalledDelegateType = CalledDelegateType.FailedDuplicate;
			this.Result_Label = Label;
			// Result_DuplicateNetworkType is set only on this path; on the other replies it keeps
			// its default of zero.
			this.Result_DuplicateNetworkType = NetworkType;
			this.Result_Succeded = Succeded;
			MarkAsFinished();
		}

		internal void OnAddNetworkFailedConflict(string Label, SCPlayerData ConflictedPlayer, bool Succeded)
		{
			this.Result_CalledDelegateType = CalledDelegateType.FailedConflict;
			this.Result_Label = Label;
			// Result_ConflictedPlayer is set only on this path; on the other replies it keeps its
			// default.
			this.Result_ConflictedPlayer = ConflictedPlayer;
			this.Result_Succeded = Succeded;
			MarkAsFinished();
		}

		public bool Result_Succeded { get; private set; }
		public byte Result_DuplicateNetworkType { get; private set; }
		public SCPlayerData Result_ConflictedPlayer { get; private set; }
		/// <summary>
		/// Complete is the enum's zero value, so this reads Complete before any reply arrives.
		/// Check that the request has finished before relying on it.
		/// </summary>
		public CalledDelegateType Result_CalledDelegateType { get; private set; }

		public enum CalledDelegateType
		{
			Complete,
			FailedDuplicate,
			FailedConflict
		}

		// CALLBACKS
		[MonoPInvokeCallback(typeof(NativeCheckInFunctions.OnAddNetworkCompleteDelegate))]
		static void Callback_OnAddNetworkComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, bool Succeded)
		{
			// Handles the success reply. A missing AskID, for example after another reply already
			// took the request, only logs an error.
			AddNetworkAsk addNetworkAsk = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<AddNetworkAsk>(AskID);

			if (addNetworkAsk == null) {
				Debug.LogError("Callback_OnAddNetworkComplete: Ask not found with id: " + AskID);
				return;
			}
			addNetworkAsk.OnAddNetworkComplete(Label, Succeded);
		}

		[MonoPInvokeCallback(typeof(NativeCheckInFunctions.OnAddNetworkFailedDuplicateDelegate))]
		static void Callback_OnAddNetworkFailedDuplicate(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, byte NetworkType, bool Succeded)
		{
			AddNetworkAsk addNetworkAsk = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<AddNetworkAsk>(AskID);

			if (addNetworkAsk == null) {
				Debug.LogError("Callback_OnAddNetworkFailedDuplicate: Ask not found with id: " + AskID);
				return;
			}
			addNetworkAsk.OnAddNetworkFailedDuplicate(Label, NetworkType, Succeded);
		}

		/// <summary>
		/// The conflicting player's native pointer is wrapped before the lookup, so the wrapper is
		/// built even when no request is found.
		/// </summary>
		[MonoPInvokeCallback(typeof(NativeCheckInFunctions.OnAddNetworkFailedConflictDelegate))]
		static void Callback_OnAddNetworkFailedConflict(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, IntPtr ConflictedPlayerPointer, bool Succeded)
		{
			SCPlayerData playerData = new SCPlayerData(ConflictedPlayerPointer);
			AddNetworkAsk addNetworkAsk = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<AddNetworkAsk>(AskID);

			if (addNetworkAsk == null) {
				Debug.LogError("Callback_OnAddNetworkFailedConflict: Ask not found with id: " + AskID);
				return;
			}
			addNetworkAsk.OnAddNetworkFailedConflict(Label, playerData, Succeded);
		}
	}
}
