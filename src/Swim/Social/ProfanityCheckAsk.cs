/*
 * Sends a string to the native layer for a profanity check in a given language, then records the
 * verdict and the censored text. The static callback finds and removes the ask by ID and passes
 * the results to OnProfanityCheckComplete, which finishes the ask.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Swim.Social
{
    public class ProfanityCheckAsk : Ask
    {
        public string Label { get; set; }
        public string StringToCheck { get; set; }
        public string LanguageCode { get; set; }

        protected override void OnExecutionStart()
        {
            // Label and StringToCheck go through NotNullString, but LanguageCode is passed as the
            // caller set it.
            Internal.NativeCoreFunctions.ProfanityCheck(AskID, Internal.Utils.NotNullString(Label), Callback_OnProfanityCheckComplete, Internal.Utils.NotNullString(StringToCheck), LanguageCode);
        }

        internal void OnProfanityCheckComplete(string Label, int ProfanityCheckResult, string CensoredString, bool Succeded)
        {
            Result_Label = Label;
            // The native int is cast straight to the enum, and values outside its members are kept
            // as they are.
            Result_ProfanityCheckResult = (EProfanityCheckResult)ProfanityCheckResult;
            Result_CensoredString = CensoredString;
            Result_Succeded = Succeded;
            MarkAsFinished();
        }

        public EProfanityCheckResult Result_ProfanityCheckResult { get; private set; }
        public string Result_CensoredString { get; private set; }
        public bool Result_Succeded { get; private set; }

        [MonoPInvokeCallback(typeof(Internal.NativeCoreFunctions.ProfanityCheckDelegate))]
        private static void Callback_OnProfanityCheckComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, int ProfanityCheckResult, [MarshalAs(UnmanagedType.LPStr)] string CensoredString, bool Status)
        {
            // The ask is removed as it is found, so a repeated callback for the same ID only logs.
            ProfanityCheckAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<ProfanityCheckAsk>(AskID);
            if (Instance == null)
            {
                Debug.LogError("Callback_OnProfanityCheckComplete: Ask not found with id: " + AskID);
                return;
            }

            Instance.OnProfanityCheckComplete(Label, ProfanityCheckResult, CensoredString, Status);
        }
    }
}
