/*
 * Sends a message to the native core echo call and exposes what comes back. The label and message
 * are passed as non-null strings; the native callback returns a label, a message and a status
 * flag, which OnEchoComplete stores before finishing the ask.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;
using System.Runtime.InteropServices;

namespace Swim.Social
{
	public class EchoAsk : Ask
	{
		public string Label { get; set; }
		public string Message { get; set; }

		#region Ask Functions
		protected override void OnExecutionStart()
		{
			NativeCoreFunctions.Echo(AskID, Utils.NotNullString(Label), Callback_OnEchoComplete, Utils.NotNullString(Message));
		}

		internal void OnEchoComplete(string Label, string Message, bool Succeded)
		{
			Result_Label = Label;
			Result_Message = Message;
			// The callback's success flag is kept as Result_Status here, not Result_Succeded as in
			// the other asks.
			Result_Status = Succeded;

			MarkAsFinished();
		}

		#endregion

		#region Results

		public string Result_Message { get; private set; }
		public bool Result_Status { get; private set; }

		#endregion

		#region Delegate Functions

		[MonoPInvokeCallbackAttribute(typeof(NativeCoreFunctions.EchoDelegate))]
		private static void Callback_OnEchoComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)]string Label, [MarshalAs(UnmanagedType.LPStr)]string Message, bool Status)
		{
			// Null means no pending EchoAsk has this ID; the echoed message is then logged and
			// discarded.
			var Ask = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<EchoAsk>(AskID);
			if (Ask == null)
			{
				Debug.LogError("Callback_OnEchoComplete: Ask not found with id: " + AskID);
				return;
			}

			Ask.OnEchoComplete(Label, Message, Status);
		}

		#endregion
	}
}
