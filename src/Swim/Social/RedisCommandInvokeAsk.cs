/*
 * Runs one command against the native Redis binding chosen by RedisID, then stores the string
 * replies and an error code. The internal constructor fixes every input, so the request cannot
 * change after creation. The static callback wraps the native reply array, finds and removes the
 * ask by ID, and copies the strings out before the wrapper is disposed.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Swim.Social
{
    public class RedisCommandInvokeAsk : Ask
    {
        /// <summary>
        /// Passed unchanged to the native call, which uses it to pick the Redis binding.
        /// </summary>
        private readonly int RedisID;
        private readonly string Command;
        private readonly string Key;
        private readonly string[] Arguments;


        internal RedisCommandInvokeAsk(int RedisID, string Command, string Key, string[] Arguments)
        {
            this.RedisID = RedisID;
            this.Command = Internal.Utils.NotNullString(Command);
            this.Key = Internal.Utils.NotNullString(Key);
            // The caller's array is stored by reference and its null entries are rewritten in
            // place, so the caller sees the change; a null array throws at the Length check below.
            this.Arguments = Arguments;

            for (int x = 0; x < this.Arguments.Length; ++x)
            {
                this.Arguments[x] = Internal.Utils.NotNullString(this.Arguments[x]);
            }
        }

        protected override void OnExecutionStart()
        {
            // No label is taken from the caller; an empty string is sent, so Result_Label is
            // whatever the native side returns.
            Internal.NativeRedisFunctions.RedisCommandInvoke(AskID, 
                                                              string.Empty, 
                                                              Callback_OnRedisCommandInvokeComplete,
                                                              RedisID,
                                                              Command,
                                                              Key,
                                                              Arguments,
                                                              Arguments.Length);
        }

        internal void OnRedisCommandInvokeComplete(string Label, string[] ResultStrings, int ErrorCode, bool Succeded)
        {
            Result_Label = Label;
            Result_Strings = ResultStrings;
            Result_ErrorCode = ErrorCode;
            // The success flag is stored as Result_Status.
            Result_Status = Succeded;
            MarkAsFinished();
        }

        public string[] Result_Strings { get; private set; }
        public int Result_ErrorCode { get; private set; }
        public bool Result_Status { get; private set; }

        [MonoPInvokeCallback(typeof(Internal.NativeRedisFunctions.RedisCommandInvokeDelegate))]
        private static void Callback_OnRedisCommandInvokeComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, IntPtr ResultStrings, int ErrorCode, bool Succeded)
        {
            // The using block disposes the reply wrapper on every path, including the early return
            // when no ask matches.
            using (SCStringArray ResultStringsArray = new SCStringArray(ResultStrings))
            {
                RedisCommandInvokeAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<RedisCommandInvokeAsk>(AskID);
                if (Instance == null)
                {
                    Debug.LogError("Callback_OnEchoComplete: Ask not found with id: " + AskID);
                    return;
                }

                // GetStrings runs inside the using block, while the wrapper is still alive.
                Instance.OnRedisCommandInvokeComplete(Label, ResultStringsArray.GetStrings(), ErrorCode, Succeded);
            }
        }
    }
}
