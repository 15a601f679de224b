/*
 * Asks the native layer to remove a linked network, identified by a type number and an ID string.
 * The static callback finds and removes the ask by ID and records the label and the success flag.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Swim.Social
{
    public class RemoveNetworkAsk : Ask
    {
        public int NetworkType { get; set; }
        public string NetworkID { get; set; }

        protected override void OnExecutionStart()
        {
            // NetworkType is sent unchanged as an int and is not checked here; unlike most asks,
            // no label is sent.
            Internal.NativeCheckInFunctions.RemoveNetwork(AskID, NetworkType, Internal.Utils.NotNullString(NetworkID), Callback_OnRemoveNetworkComplete);
        }

        internal void OnRemoveNetworkComplete(string Label, bool Succeded)
        {
            // Label comes only from the native callback, because none was sent with the request.
            Result_Label = Label;
            Result_Succeded = Succeded;
            MarkAsFinished();
        }

        public bool Result_Succeded { get; private set; }

        [MonoPInvokeCallback(typeof(Internal.NativeCheckInFunctions.OnRemoveNetworkCompleteDelegate))]
        private static void Callback_OnRemoveNetworkComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, bool Succeded)
        {
            // The ask is removed as it is found, so a repeated callback only logs.
            RemoveNetworkAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<RemoveNetworkAsk>(AskID);
            if (Instance == null)
            {
                Debug.LogError("Callback_OnRemoveNetworkComplete: Ask not found with id: " + AskID);
                return;
            }

            Instance.OnRemoveNetworkComplete(Label, Succeded);
        }
    }
}
