/*
 * Sets the player's state string through the native check-in layer. The static callback finds and
 * removes the ask by ID and records the label and the success flag.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Swim.Social
{
    public class SetStateAsk : Ask
    {
        /// <summary>
        /// Both inputs default to empty strings, so an ask executed without setting them sends
        /// empty values.
        /// </summary>
        public SetStateAsk()
        {
            Label = string.Empty;
            NewState = string.Empty;
        }

        public string Label { get; set; }
        public string NewState { get; set; }

        protected override void OnExecutionStart()
        {
            // NewState is passed without NotNullString; only the constructor default keeps it
            // non-null when it is never set.
            Internal.NativeCheckInFunctions.SetState(AskID, Internal.Utils.NotNullString(Label), Callback_OnSetStateComplete, NewState);
        }

        internal void OnSetStateComplete(string Label, bool Succeded)
        {
            Result_Label = Label;
            Result_Succeded = Succeded;
            MarkAsFinished();
        }

        public bool Result_Succeded { get; private set; }

        [MonoPInvokeCallback(typeof(Internal.NativeCheckInFunctions.OnSetStateCompleteDelegate))]
        private static void Callback_OnSetStateComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, bool Succeded)
        {
            // The ask is removed as it is found, so a repeated callback for the same ID only logs.
            SetStateAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<SetStateAsk>(AskID);
            if (Instance == null)
            {
                Debug.LogError("Callback_OnSetStateComplete: Ask not found with id: " + AskID);
                return;
            }

            Instance.OnSetStateComplete(Label, Succeded);
        }
    }
}
