/*
 * Requests config values by name from the native configs layer. Callers add names to the Names
 * list before starting; OnExecutionStart copies them to an array and sends it with its length. The
 * callback wraps the returned pointer in a DataArray of config maps, finds and removes the ask by
 * ID, and OnGetConfigsComplete stores the results and marks the ask finished.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;
using System.Runtime.InteropServices;

namespace Swim.Social
{
	public class GetConfigsAsk : Ask
	{
		public GetConfigsAsk()
		{
			Names = new List<string>();
		}

		public string Label { get; set; }
		public List<string> Names { get; private set; }

		#region Ask Functions
		protected override void OnExecutionStart()
		{
			// Because this is a snapshot, names added after starting are not sent; an empty list
			// goes out as an array of length 0.
			var NamesArray = Names.ToArray();

			NativeConfigsAndEventsFunctions.GetConfigs(AskID, Utils.NotNullString(Label), Callback_OnGetConfigsComplete, NamesArray, NamesArray.Length);
		}

		internal void OnGetConfigsComplete(string Label, DataArray<SCConfigsTypeMap> ConfigArray, bool Succeded)
		{
			Result_Label = Label;
			Result_Succeded = Succeded;
			Result_Configs = ConfigArray;

			MarkAsFinished();
		}
		#endregion

		#region Results
		public DataArray<SCConfigsTypeMap> Result_Configs { get; private set; }
		public bool Result_Succeded { get; private set; }
		#endregion

		#region Delegate Functions
		[MonoPInvokeCallbackAttribute(typeof(NativeConfigsAndEventsFunctions.OnGetConfigsCompleteDelegate))]
		private static void Callback_OnGetConfigsComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)]string Label, IntPtr ConfigsArrayPtr, bool Succeded)
		{
			var ConfigArray = new DataArray<SCConfigsTypeMap>(ConfigsArrayPtr);

			// Null means no pending GetConfigsAsk has this ID; the configs are logged and dropped.
			var Ask = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<GetConfigsAsk>(AskID);
			if (Ask == null)
			{
				Debug.LogError("Callback_OnGetConfigsComplete: Ask not found with id: " + AskID);
				return;
			}

			Ask.OnGetConfigsComplete(Label, ConfigArray, Succeded);
		}
		#endregion
	}
}
