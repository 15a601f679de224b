/*
 * Stores custom player-profile data through the native layer, as serialized text. The base class
 * holds the text and sends it; one subclass builds the text by serializing a typed object, the
 * other takes a raw string. The static callback finds and removes the ask by ID and records the
 * outcome.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Swim.Social
{
    public abstract class SetCustomDataBaseAsk : Ask
    {
        /// <summary>
        /// Starts empty, so executing without setting CustomData sends an empty string.
        /// </summary>
        protected string SerializedData = string.Empty;

        protected override void OnExecutionStart()
        {
            // No label is sent here; Result_Label is filled only from what the callback returns.
            Internal.NativePlayerProfileFunctions.SetCustomData(AskID,
                                                                Internal.Utils.NotNullString(SerializedData),
                                                                Callback_OnSetCustomDataComplete);
        }

        internal void OnSetCustomDataCompleteComplete(string Label, bool Succeded)
        {
            Result_Label = Label;
            Result_Succeded = Succeded;
            MarkAsFinished();
        }

        public bool Result_Succeded { get; private set; }

        [MonoPInvokeCallback(typeof(Internal.NativePlayerProfileFunctions.OnSetCustomDataCompleteDelegate))]
        private static void Callback_OnSetCustomDataComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, bool Status)
        {
            // The lookup uses the base type, so either subclass is found and finished here.
            SetCustomDataBaseAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<SetCustomDataBaseAsk>(AskID);
            if (Instance == null)
            {
                Debug.LogError("Callback_OnSetCustomDataComplete: Ask not found with id: " + AskID);
                return;
            }

            Instance.OnSetCustomDataCompleteComplete(Label, Status);
        }
    }

    /// <summary>
    /// The object is serialized when it is assigned, and the getter returns the cached object, not
    /// the text.
    /// </summary>
    public class SetCustomDataAsk<T> : SetCustomDataBaseAsk where T : class
    {
        private T CachedData;

        public T CustomData
        {
            set
            {
                CachedData = value;
                // Changes to the object after this assignment are not sent unless it is assigned
                // again.
                SerializedData = Internal.Utils.SerializeData<T>(value);
            }
            get
            {
                return CachedData;
            }
        }
    }

    public class SetCustomDataAsStringAsk : SetCustomDataBaseAsk
    {
        public string CustomData
        {
            set
            {
                // Kept as given; NotNullString is applied only when the data is sent.
                SerializedData = value;
            }
            get
            {
                return SerializedData;
            }
        }
    }
}
