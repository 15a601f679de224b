/*
 * Fetches package data for account IDs through the native player-profile layer. OnExecutionStart
 * chooses the native call by how many IDs were added. The shared callback wraps the returned
 * pointer, finds and removes the ask by ID, and hands the result to OnGetPackagesComplete, which
 * stores it and marks the ask finished.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;
using System.Runtime.InteropServices;

namespace Swim.Social
{
	public class GetPackagesAsk : Ask
	{
		public GetPackagesAsk()
		{
			AccountIDs = new List<int>();
		}

		#region Parameters
		public string Label { get; set; }
		public List<int> AccountIDs { get; private set; }
		#endregion

		#region Ask Functions
		protected override void OnExecutionStart()
		{
			// With no IDs nothing is sent: the ask finishes at once with null packages and
			// failure, and the label goes out as given, possibly null, since NotNullString is not
			// applied on this path.
			if (AccountIDs.Count <= 0)
			{
				OnGetPackagesComplete(Label, null, false);
			}
			else if (AccountIDs.Count == 1)
			{
				// Exactly one ID uses the single-account call: AccountIDs [7] sends 7 directly,
				// while [7, 9] goes to the array call with length 2.
				NativePlayerProfileFunctions.GetPackage(AskID, Utils.NotNullString(Label), Callback_OnGetPackagesComplete, AccountIDs[0]);
			}
			else
			{
				var AccountsArray = AccountIDs.ToArray();
				NativePlayerProfileFunctions.GetPackages(AskID, Utils.NotNullString(Label), Callback_OnGetPackagesComplete, AccountsArray, AccountsArray.Length);
			}
		}

		internal void OnGetPackagesComplete(string Label, DataArray<SCPackageData> Packages, bool Succeded)
		{
			Result_Label = Label;
			Result_Succeded = Succeded;
			Result_Packages = Packages;

			MarkAsFinished();
		}
		#endregion

		#region Result Containers
		public bool Result_Succeded { get; private set; }
		public DataArray<SCPackageData> Result_Packages { get; private set; }
		#endregion

		#region Delegate Functions
		[MonoPInvokeCallbackAttribute(typeof(NativePlayerProfileFunctions.OnGetPackagesCompleteDelegate))]
		private static void Callback_OnGetPackagesComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)]string Label, IntPtr PackageDataArrayPtr, bool Succeded)
		{
			var PlayerPackages = new DataArray<SCPackageData>(PackageDataArrayPtr);

			var pAsk = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<GetPackagesAsk>(AskID);
			if (pAsk == null)
			{
				Debug.LogError("Callback_OnGetPackagesComplete: Ask not found with id: " + AskID);
				return;
			}

			pAsk.OnGetPackagesComplete(Label, PlayerPackages, Succeded);
		}
		#endregion
	}
}
