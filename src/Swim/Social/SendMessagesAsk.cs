/*
 * Batches messages and sends them either to chosen accounts or to all friends. The base class
 * creates an empty message array when constructed, and AddMesage appends to it. Each subclass
 * supplies its own native call in OnExecutionStart. Both subclasses share one static completion
 * callback, which looks the ask up by its base type, so either subclass is found and finished the
 * same way.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Swim.Social.Internal;
using AOT;

namespace Swim.Social
{
	public abstract class SendMessagesBaseAsk : Ask
	{
        public SendMessagesBaseAsk()
        {
            // Built up front so AddMesage can be called at once, before the ask is started.
            Messages = SCMessage.ConstructArray();
        }

		public string Label { get; set; }
        public DataArray<SCMessage> Messages { get; private set; }

        
        public void AddMesage(string Topic, string Body, bool IsDurable)
        {
            // Messages must be added before execution starts, because the array is handed to the
            // native call in OnExecutionStart.
            SCMessage.AddMessageToArray(Messages, Topic, Body, IsDurable);
        }
        
        internal void OnSendMessagesComplete(string Label, bool Succeded)
        {
            Result_Label = Label;
            Result_Succeded = Succeded;
            MarkAsFinished();
        }

        public bool Result_Succeded { get; protected set; }

		[MonoPInvokeCallback(typeof(Internal.NativeMessageFunctions.SCOnSendMessagesCompleteDelegate))]
		protected static void Callback_OnSendMessageComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, bool Succeded)
		{
			// The lookup uses the base type, so it matches whichever subclass was registered under
			// this ID.
			SendMessagesBaseAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<SendMessagesBaseAsk>(AskID);
			if (Instance == null)
			{
				Debug.LogError("Callback_OnSendMessageComplete: Ask not found with id: " + AskID);
				return;
			}

			Instance.OnSendMessagesComplete(Label, Succeded);
		}
	}

	public class SendMessagesToMany : SendMessagesBaseAsk
	{
		public SendMessagesToMany()
		{
			AccountIDs = new List<int>();
		}

		public List<int> AccountIDs { get; private set; }

		protected override void OnExecutionStart()
		{
			// Taken at send time, so IDs added afterwards are not sent; the count passed next
			// matches this array.
			int[] IDArray         = AccountIDs.ToArray();

			Internal.NativeMessageFunctions.SendMessages(AskID,
															IDArray,
															AccountIDs.Count,
															Internal.Utils.NotNullString(Label),
															SendMessagesBaseAsk.Callback_OnSendMessageComplete,
                                                            Messages);
		}
	}

	public class SendMessagesToFriends : SendMessagesBaseAsk
	{
		public SendMessagesToFriends()
		{
		}

		protected override void OnExecutionStart()
		{
			// No recipient list is sent; the native call takes the friends as the target.
			Internal.NativeMessageFunctions.SendMessagesToFriends(AskID,
                                                                    Internal.Utils.NotNullString(Label),
                                                                    SendMessagesBaseAsk.Callback_OnSendMessageComplete,
                                                                    Messages);
		}
	}
}
