/*
 * Sends a consume request for an in-app purchase transaction to the native IAP verification layer
 * and finishes with only a success flag; no label is sent or returned.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;

namespace Swim.Social
{
	public class IAPConsumeAsk : Ask
	{
		/// <summary>
		/// Settable only from within the assembly and readable only by this class; the store enum
		/// is sent to the native call as its int value.
		/// </summary>
		internal EAppStore AppStore { private get; set; }
		internal string TransactionId { private get; set; }

		#region Ask Functions
		protected override void OnExecutionStart()
		{
			NativeIAPVerificationFunctions.IAPConsume(AskID, Callback_OnIAPConsumeComplete, (int)AppStore, TransactionId);
		}

		internal void OnIAPConsumeComplete(bool Succeded)
		{
			Result_Succeded = Succeded;

			MarkAsFinished();
		}

		#endregion

		#region Results
		public bool Result_Succeded { get; private set; }
		#endregion

		#region Delegate Functions
		[MonoPInvokeCallbackAttribute(typeof(NativeIAPVerificationFunctions.OnIAPConsumeComplete))]
		private static void Callback_OnIAPConsumeComplete(uint AskID, bool Succeded)
		{
			// Null means no pending IAPConsumeAsk has this ID; the outcome is logged and lost.
			var Ask = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<IAPConsumeAsk>(AskID);
			if (Ask == null)
			{
				Debug.LogError("Callback_OnIAPConsumeComplete: Ask not found with id: " + AskID);
				return;
			}

			Ask.OnIAPConsumeComplete(Succeded);
		}
		#endregion
	}
}
