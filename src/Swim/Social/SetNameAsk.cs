/*
 * Asks the native layer to change the player's name. The static callback finds and removes the ask
 * by ID and records the label and the success flag.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Swim.Social
{
    public class SetNameAsk : Ask
    {
        public string NewName { get; set; }

        protected override void OnExecutionStart()
        {
            // No label is sent, so Result_Label comes only from the callback.
            Internal.NativePlayerProfileFunctions.SetUserName(AskID, Internal.Utils.NotNullString(NewName), Callback_OnSetNameComplete);
        }

        internal void OnSetNameComplete(string Label, bool Succeded)
        {
            Result_Label = Label;
            Result_Succeded = Succeded;
            MarkAsFinished();
        }

        public bool Result_Succeded { get; private set; }

        [MonoPInvokeCallback(typeof(Internal.NativePlayerProfileFunctions.OnSetNameCompleteDelegate))]
        private static void Callback_OnSetNameComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, bool Succeded)
        {
            // The ask is removed as it is found, so a repeated callback for the same ID only logs.
            SetNameAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<SetNameAsk>(AskID);
            if (Instance == null)
            {
                Debug.LogError("Callback_OnSetStateComplete: Ask not found with id: " + AskID);
                return;
            }

            Instance.OnSetNameComplete(Label, Succeded);
        }
    }
}
