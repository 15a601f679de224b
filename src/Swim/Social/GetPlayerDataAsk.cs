/*
 * Fetches player data for a list of account IDs, sent together with a networks array, through the
 * native player-profile layer. OnExecutionStart sends the IDs as an array with their count plus
 * the networks; the callback wraps the returned pointer as player data, finds and removes the ask
 * by ID, and OnGetPlayerDataComplete stores the results and marks the ask finished.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;
using System.Runtime.InteropServices;

namespace Swim.Social
{
	public class GetPlayerDataAsk : Ask
	{
		public GetPlayerDataAsk()
		{
			AccountIDs = new List<int>();
		}

		#region Parameters
		public string Label { get; set; }
		public List<int> AccountIDs { get; private set; }
		public DataArray<SCNetworkData> Networks { get; set; }
		#endregion

		#region Ask Functions
		protected override void OnExecutionStart()
		{
			// Unlike GetPackagesAsk, an empty list is still sent, with count 0; the count passed
			// is AccountIDs.Count, which equals this array's length.
			var AccountsArray = AccountIDs.ToArray();

			if (Networks == null)
			{
				// A null Networks is replaced by an array wrapping IntPtr.Zero so the native call
				// always gets a DataArray object.
				Networks = new DataArray<SCNetworkData>(System.IntPtr.Zero);
			}

			NativePlayerProfileFunctions.GetPlayerData(AskID, Utils.NotNullString(Label), Callback_OnGetPlayerDataComplete, AccountsArray, AccountIDs.Count, Networks);
		}

		internal void OnGetPlayerDataComplete(string Label, DataArray<SCPlayerData> PlayerDataArray, bool Succeded)
		{
			Result_Label = Label;
			Result_Succeded = Succeded;
			Result_Players = PlayerDataArray;

			MarkAsFinished();
		}
		#endregion

		#region Result Containers
		public DataArray<SCPlayerData> Result_Players { get; private set; }
		public bool Result_Succeded { get; private set; }
		#endregion

		#region Delegate Functions
		[MonoPInvokeCallbackAttribute(typeof(NativePlayerProfileFunctions.OnGetPlayerDataCompleteDelegate))]
		private static void Callback_OnGetPlayerDataComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)]string Label, System.IntPtr PlayerDataArrayPtr, bool Succeded)
		{
			var PlayerArray = new DataArray<SCPlayerData>(PlayerDataArrayPtr);

			// Null means no pending GetPlayerDataAsk has this ID; the player data is logged and
			// dropped.
			var pAsk = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<GetPlayerDataAsk>(AskID);
			if (pAsk == null)
			{
				Debug.LogError("Callback_OnGetPlayerDataComplete: Ask not found with id: " + AskID);
				return;
			}

			pAsk.OnGetPlayerDataComplete(Label, PlayerArray, Succeded);
		}
		#endregion
	}
}
