/*
 * Sends an in-app purchase receipt to the native layer for verification and stores the verdict on
 * the ask. OnExecutionStart chooses one of two native calls, depending on whether a currency was
 * given. The native side later calls the static callback with the ask's ID. That callback finds
 * the ask in the SDK's ask registry, removes it and copies the results onto it. Most input
 * properties have private getters, so callers can set them but not read them back; Receipt and
 * TransactionId stay readable.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Swim.Social
{
    public class IAPVerificationAsk : Ask
    {
        internal string ProductID { private get; set; }
        internal double Price { private get; set; }
        internal string Currency { private get; set; }
        internal int Quantity { private get; set; }
        internal string Receipt { get; set; }
        internal string TransactionId { get; set; }
        internal string Signature { private get; set; }

        /// <summary>
        /// Cast to int when it is handed to the native call.
        /// </summary>
        public EAppStore AppStore { get; internal set; }


        /// <summary>
        /// A Price without a Currency is never sent: an empty or null Currency takes the no-price
        /// branch, which drops Price entirely.
        /// </summary>
        protected override void OnExecutionStart()
        {
            if (string.IsNullOrEmpty(Currency))
            {
                Internal.NativeIAPVerificationFunctions.IAPVerificationNoPrice(AskID,
                                                                                Callback_OnIAPVerificationComplete,
                                                                                (int)AppStore,
                                                                                Internal.Utils.NotNullString(ProductID),
                                                                                Quantity,
                                                                                Internal.Utils.NotNullString(Receipt),
                                                                                Internal.Utils.NotNullString(TransactionId),
                                                                                Internal.Utils.NotNullString(Signature));
            }
            else
            {
                // Currency is passed without the NotNullString wrapper the other strings get,
                // because this branch runs only when Currency is non-empty.
                Internal.NativeIAPVerificationFunctions.IAPVerification(AskID,
                                                                        Callback_OnIAPVerificationComplete,
                                                                        (int)AppStore,
                                                                        Internal.Utils.NotNullString(ProductID),
                                                                        Price,
                                                                        Currency,
                                                                        Quantity,
                                                                        Internal.Utils.NotNullString(Receipt),
                                                                        Internal.Utils.NotNullString(TransactionId),
                                                                        Internal.Utils.NotNullString(Signature));
            }
        }

        //Set by the Callback function
        internal void OnIAPVerificationComplete(string TransactionID, int Result, bool IsDuplicate, bool IsConsumed, bool Succeded)
        {
            Result_TransactionID = TransactionID;
            // The native int is cast straight to the enum, and C# keeps values outside its defined
            // members as they are, so callers may see an undefined code.
            Result_Code = (EIAPVerificationResult)Result;
            Result_Succeded = Succeded;
            Result_IsDuplicate = IsDuplicate;
            Result_IsConsumed = IsConsumed;

            // Runs after every Result_ property is assigned, so anything reacting to completion
            // sees the full result.
            MarkAsFinished();
        }

        public string Result_TransactionID { get; private set; }
        public EIAPVerificationResult Result_Code { get; private set; }
        public bool Result_Succeded { get; private set; }
        public bool Result_IsDuplicate { get; private set; }
        public bool Result_IsConsumed { get; private set; }

        /// <summary>
        /// Native code can call only a static method marked with this attribute under AOT, so the
        /// ask is found again by its AskID rather than through captured state.
        /// </summary>
        [MonoPInvokeCallback(typeof(Internal.NativeIAPVerificationFunctions.OnIAPVerificationComplete))]
        private static void Callback_OnIAPVerificationComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string TransactionID, int Result, bool IsDuplicate, bool IsConsumed, bool Succeded)
        {
            // The ask is removed as it is found, so a repeated callback for the same ID falls into
            // the not-found branch and only logs.
            IAPVerificationAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<IAPVerificationAsk>(AskID);
            if (Instance == null)
            {
                Debug.LogError("Callback_OnIAPVerificationComplete: Ask not found with id: " + AskID);
                return;
            }

            Instance.OnIAPVerificationComplete(TransactionID, Result, IsDuplicate, IsConsumed, Succeded);
        }
    }
}
