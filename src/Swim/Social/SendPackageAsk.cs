/*
 * Sends a serialized package through the native player-profile layer. The base class holds the
 * serialized text and issues the send; its subclasses set that text either from a typed object or
 * from a raw string. The static callback finds and removes the ask by ID and records the label and
 * the success flag.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Swim.Social
{
	public abstract class SendPackageBaseAsk : Ask
	{
		public string Label { get; set; }
        /// <summary>
        /// Starts empty, so a package sent without contents is sent as an empty string.
        /// </summary>
        protected string SerializedData = string.Empty;

		protected override void OnExecutionStart()
		{
			Internal.NativePlayerProfileFunctions.SendPackage(AskID,
																Internal.Utils.NotNullString(Label),
																Callback_OnSendPackageComplete,
                                                                Internal.Utils.NotNullString(SerializedData));
		}

		internal void OnSendPackageCompleteComplete(string Label, bool Succeded)
		{
			Result_Label   = Label;
			Result_Succeded     = Succeded;
			MarkAsFinished();
		}

		public bool Result_Succeded { get; private set; }

        [MonoPInvokeCallback(typeof(Internal.NativePlayerProfileFunctions.OnSendPackageCompleteDelegate))]
        private static void Callback_OnSendPackageComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, bool Status)
		{
			// The lookup uses the base type, so both subclasses complete through this one path.
			SendPackageBaseAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<SendPackageBaseAsk>(AskID);
			if (Instance == null)
			{
				Debug.LogError("Callback_OnSendPackageComplete: Ask not found with id: " + AskID);
				return;
			}

			Instance.OnSendPackageCompleteComplete(Label, Status);
		}
	}

    /// <summary>
    /// Serializes the contents when they are assigned rather than when the package is sent.
    /// </summary>
    public class SendPackageDataAsk<T> : SendPackageBaseAsk where T : class
    {
        private T CachedData;

        public T PackageContents
        {
            set
            {
                CachedData = value;
                // Changes made to the object after assignment are not sent unless it is assigned
                // again.
                SerializedData = Internal.Utils.SerializeData<T>(value);
            }
            get
            {
                return CachedData;
            }
        }
    }

    public class SendPackageStringAsk : SendPackageBaseAsk
    {
        public string PackageContents
        {
            set
            {
                // Stored as given; a null here is passed through NotNullString at send time.
                SerializedData = value;
            }
            get
            {
                return SerializedData;
            }
        }
    }
}
