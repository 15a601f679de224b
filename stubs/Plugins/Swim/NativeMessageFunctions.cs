// Stand-in for the SWIM social SDK native plugin's message, configs and events, IAP verification and redis functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Swim.Social.Internal
{
    public static class NativeMessageFunctions
    {
        public delegate void OnGetMessagesListenerCompleteDelegate(string Label, IntPtr Message, bool Succeded);
        public delegate void SCOnGetMessagesCompleteDelegate(uint AskID, string Label, IntPtr MessagesArray, bool Succeded);
        public delegate void SCOnDeleteMessagesCompleteDelegate(uint AskID, string Label, bool Succeded);
        public delegate void SCOnSendMessagesCompleteDelegate(uint AskID, string Label, bool Succeded);

        /// <summary>Non-durable messages to the checked-in player are pushed to this listener on a Tick.</summary>
        public static void RegisterGetMessagesListener(string Label, OnGetMessagesListenerCompleteDelegate Callback)
        {
            NativePlugin.OnMessage = Callback;
        }

        /// <summary>The durable messages in the player's inbox; a later DeleteMessages removes the ones fetched.</summary>
        public static void GetMessages(uint AskID, string Label, SCOnGetMessagesCompleteDelegate Callback)
        {
            NativePlugin.Ask(Ok =>
            {
                if (!Ok) { Callback(AskID, Label, IntPtr.Zero, false); return; }
                var Me = NativePlugin.Player;
                Me.FetchedMessages = Me.Inbox.Count;
                var List = Me.Inbox.Select(M => (object)new NativeMessage
                {
                    SenderId = M.SenderId, Topic = M.Topic, Body = M.Body, IsDurable = M.IsDurable, Time = M.Time
                });
                Callback(AskID, Label, NativeHeap.Array(List.ToList()), true);
            });
        }

        public static void DeleteMessages(uint AskID, string Label, SCOnDeleteMessagesCompleteDelegate Callback)
        {
            NativePlugin.Ask(Ok =>
            {
                if (Ok)
                {
                    var Me = NativePlugin.Player;
                    Me.Inbox.RemoveRange(0, Math.Min(Me.FetchedMessages, Me.Inbox.Count));
                    Me.FetchedMessages = 0;
                }
                Callback(AskID, Label, Ok);
            });
        }

        public static void SendMessages(uint AskID, int[] AccountIDs, int Count, string Label, SCOnSendMessagesCompleteDelegate Callback, IntPtr Messages)
        {
            var To = AccountIDs.Take(Count).Select(Id => (uint)Id).ToList();
            Send(AskID, Label, Callback, Messages, () => To);
        }

        public static void SendMessagesToFriends(uint AskID, string Label, SCOnSendMessagesCompleteDelegate Callback, IntPtr Messages)
        {
            Send(AskID, Label, Callback, Messages, () => NativePlugin.Player.Friends.ToList());
        }

        /// <summary>Durable messages go to the recipients' inboxes, the others to their live sessions.</summary>
        static void Send(uint AskID, string Label, SCOnSendMessagesCompleteDelegate Callback, IntPtr Messages, Func<List<uint>> Recipients)
        {
            var Array = NativeHeap.Get<NativeArray>(Messages);
            var List = Array == null ? new List<NativeMessage>() : Array.Items.OfType<NativeMessage>()
                .Select(M => new NativeMessage { Topic = M.Topic, Body = M.Body, IsDurable = M.IsDurable }).ToList();
            NativePlugin.Ask(Ok =>
            {
                if (Ok)
                {
                    foreach (var To in Recipients())
                        foreach (var M in List)
                            GameServer.Deliver(NativePlugin.AccountId, To, M);
                }
                Callback(AskID, Label, Ok);
            });
        }
    }

    public static class NativeConfigsAndEventsFunctions
    {
        public delegate void OnGetConfigsCompleteDelegate(uint AskID, string Label, IntPtr ConfigsArray, bool Succeded);
        public delegate void OnGetEventsCompleteDelegate(uint AskID, string Label, IntPtr EventsArray, bool Succeded);

        /// <summary>The server's configs with the given names; unknown names are left out.</summary>
        public static void GetConfigs(uint AskID, string Label, OnGetConfigsCompleteDelegate Callback, string[] Names, int Count)
        {
            var Wanted = Names.Take(Count).ToArray();
            NativePlugin.Ask(Ok =>
            {
                if (!Ok) { Callback(AskID, Label, IntPtr.Zero, false); return; }
                Callback(AskID, Label, NativeHeap.Array(GameServer.Configs(Wanted).Cast<object>().ToList()), true);
            });
        }

        public static void GetEvents(uint AskID, string Label, long EndTime, OnGetEventsCompleteDelegate Callback)
        {
            NativePlugin.Ask(Ok =>
            {
                if (!Ok) { Callback(AskID, Label, IntPtr.Zero, false); return; }
                Callback(AskID, Label, NativeHeap.Array(GameServer.Events(EndTime).Cast<object>()), true);
            });
        }
    }

    public static class NativeIAPVerificationFunctions
    {
        public delegate void OnIAPVerificationComplete(uint AskID, string TransactionID, int Result, bool IsDuplicate, bool IsConsumed, bool Succeded);
        public delegate void OnIAPConsumeComplete(uint AskID, bool Succeded);

        /// <summary>Result code of a refused receipt, shared with the SDK's EIAPVerificationResult.Invalid.</summary>
        public const int ResultInvalid = 1;

        /// <summary>The server checks no receipt: every one is answered invalid.</summary>
        public static void IAPVerification(uint AskID, OnIAPVerificationComplete Callback, int AppStore, string ProductID, double Price,
            string Currency, int Quantity, string Receipt, string TransactionId, string Signature)
        {
            IAPVerificationNoPrice(AskID, Callback, AppStore, ProductID, Quantity, Receipt, TransactionId, Signature);
        }

        public static void IAPVerificationNoPrice(uint AskID, OnIAPVerificationComplete Callback, int AppStore, string ProductID, int Quantity,
            string Receipt, string TransactionId, string Signature)
        {
            NativePlugin.Ask(Ok => Callback(AskID, TransactionId, ResultInvalid, false, false, Ok));
        }

        /// <summary>Nothing was ever verified, so there is nothing to consume.</summary>
        public static void IAPConsume(uint AskID, OnIAPConsumeComplete Callback, int AppStore, string TransactionId)
        {
            NativePlugin.Ask(Ok => Callback(AskID, false));
        }
    }

    public static class NativeRedisFunctions
    {
        public delegate void RedisCommandInvokeDelegate(uint AskID, string Label, IntPtr ResultStrings, int ErrorCode, bool Succeded);

        public static void RedisCommandInvoke(uint AskID, string Label, RedisCommandInvokeDelegate Callback, int RedisID, string Command,
            string Key, string[] Arguments, int Count)
        {
            var Args = Arguments.Take(Count).ToArray();
            NativePlugin.Ask(Ok =>
            {
                if (!Ok) { Callback(AskID, Label, IntPtr.Zero, -1, false); return; }
                int Error;
                var Result = GameServer.Redis(RedisID, Command, Key, Args, out Error);
                Callback(AskID, Label, NativeHeap.Alloc(new NativeStrings { Strings = Result }), Error, Error == 0);
            });
        }
    }
}
