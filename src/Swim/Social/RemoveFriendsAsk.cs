/*
 * Asks the native layer to remove several accounts from the friend list. Callers fill AccountIDs
 * before execution, and the list is converted to an array when the request is sent. The static
 * callback finds and removes the ask by ID and records only the label and the success flag.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using AOT;

namespace Swim.Social
{
    public class RemoveFriendsAsk : Ask
    {
        public string Label { get; set; }
        /// <summary>
        /// The setter is private but the list is mutable; callers add IDs to this instance, which
        /// the constructor creates.
        /// </summary>
        public List<int> AccountIDs { get; private set; }


        public RemoveFriendsAsk()
        {
            AccountIDs = new List<int>();
        }

        protected override void OnExecutionStart()
        {
            // The list is turned into an array at send time, so IDs added after execution starts
            // are not included; an empty list sends a zero-length array.
            int[] IDArray = AccountIDs.ToArray();

            // The count passed is read right after the conversion, so it matches the array length.
            Internal.NativeFriendsFunctions.RemoveFriends(AskID,
                                                           Internal.Utils.NotNullString(Label),
                                                           Callback_OnRemoveFriendsComplete,
                                                           IDArray,
                                                           AccountIDs.Count);
        }

        internal void OnRemoveFriendsComplete(string Label, bool Succeded)
        {
            Result_Label = Label;
            Result_Succeded = Succeded;
            MarkAsFinished();
        }

        public bool Result_Succeded { get; private set; }

        [MonoPInvokeCallback(typeof(Internal.NativeFriendsFunctions.OnRemoveFriendsCompleteDelegate))]
        private static void Callback_OnRemoveFriendsComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, bool Succeded)
        {
            // The ask is removed as it is found, so a repeated callback only logs.
            RemoveFriendsAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<RemoveFriendsAsk>(AskID);
            if (Instance == null)
            {
                Debug.LogError("Callback_OnRemoveFriendsComplete: Ask not found with id: " + AskID);
                return;
            }

            Instance.OnRemoveFriendsComplete(Label, Succeded);
        }
    }
}
