/*
 * Facebook login flow for SWIM built on SocialSDK. A request is stored as deferred state and runs
 * only once the SDK reports CheckedIn: right away if it already has, or later from the
 * connection-state handler. Restart starts SWIM again after a critical error while disconnected.
 * Results go out through three public callbacks, each reset to a no-op after it fires, so an
 * assigned handler runs at most once.
 */
using UnityEngine;

namespace Swim.Social
{
	public class DefaultLoginService : ISwimLoginService
	{
		/// <summary>
		/// One-shot callbacks: each is replaced with an empty action right after it is invoked.
		/// </summary>
		public System.Action ConflictOccured = () => { };
		public System.Action LoginErrorOccured = () => { };
		public System.Action LoginSuccessfull = () => { };

		/// <summary>
		/// Zero means no conflict recorded; set when adding the network hits another account.
		/// </summary>
		private uint lastConflictAccountId;

		/// <summary>
		/// Set only by the remote-profile login, so check-in events from other sources fire no
		/// callbacks.
		/// </summary>
		private bool isCheckinInProgress;
		/// <summary>
		/// Starts as a no-op so a CheckedIn event before any request does nothing.
		/// </summary>
		private System.Action deferredLogin = EmptyAction;
		private int deferredNetworkType;
		private string deferredNetworkId;
		private LoginType deferredLoginType;
		private bool deferredLock;

		private SocialSDK SDKInstance;

		#region ISwimLoginService implementation

		public void Initialize(SocialSDK SDK)
		{
			SDKInstance = SDK;
			SDKInstance.OnSocialEvent += SdkInstanceOnOnSocialEvent;
			SDKInstance.OnConnectionStateChanged += SdkInstanceOnOnConnectionStateChanged;
		}

		private void SdkInstanceOnOnConnectionStateChanged(EConnectionState eConnectionState)
		{
			if (eConnectionState == EConnectionState.CheckedIn)
			{
				// Stores the account ID on every check-in, then runs any pending login.
				GameData.Instance.SetLastSWIMAccountID(SDKInstance.AccountID);
				ExecuteDeferredLogin();
			}
		}

		private void SdkInstanceOnOnSocialEvent(ESocialEvent eSocialEvent)
		{
			switch (eSocialEvent)
			{
				case ESocialEvent.CheckInComplete:
					if (isCheckinInProgress)
					{
						LoginSuccessfull();
						LoginSuccessfull = () => { };
					}
					isCheckinInProgress = false;
					break;
				case ESocialEvent.CheckInFailed:
					if (isCheckinInProgress)
					{
						LoginErrorOccured();
						LoginErrorOccured = () => { };
						isCheckinInProgress = false;
					}
					break;
			}
		}

		private static void EmptyAction()
		{ }

		public void LoginWithFacebook(LoginType LoginType, string FacebookId)
		{
			// May restart the SDK with an empty follow-up action. The fields set below then
			// override Restart's deferred state, so the Facebook login runs after the check-in.
			Restart();
			deferredNetworkType = 1;
			deferredNetworkId = FacebookId;

			deferredLoginType = LoginType;
			deferredLogin = DeferredFacebookLogin;

			// If not yet checked in, the stored login waits for the CheckedIn state event.
			if (SDKInstance.ConnectionState == EConnectionState.CheckedIn)
				ExecuteDeferredLogin();
		}

		public void Restart(System.Action afterAction = null)
		{
			if (afterAction == null)
				afterAction = EmptyAction;
			// Does nothing, and ignores afterAction, unless there is a critical error and the SDK
			// is disconnected.
			if (SDKInstance.HasCriticalError && SDKInstance.ConnectionState == EConnectionState.Disconnected)
			{
				SocialSDK.Instance.ResetCriticalErrorState();

				if (FBManager.IsLoggedIn)
				{
					deferredNetworkType = 1;
					deferredNetworkId = GameData.Instance.GetPlayerFaceBookID();
				}
				else
				{
					deferredNetworkType = 4;
					deferredNetworkId = null;
				}
				deferredLoginType = LoginType.Initial;
				deferredLogin = afterAction;

				SocialSDK.Instance.SwimStart(true);
			}
		}

		#endregion

		void ExecuteDeferredLogin()
		{
			deferredLogin();
			// Cleared after running, so each stored login runs at most once.
			deferredLogin = EmptyAction;
		}

		private void DeferredFacebookLogin()
		{
			if (deferredLoginType == LoginType.Initial)
			{
				FacebookInitialLogin(deferredNetworkId);
			}
			else if (deferredLoginType == LoginType.ContinueWithLocalProfile)
			{
				FacebookContinueWithLocalLogin(deferredNetworkId);
			}
			else if (deferredLoginType == LoginType.ContinueWithRemoteProfile)
			{
				FacebookContinueWithRemoteLogin(deferredNetworkId);
			}
		}

		private void FacebookInitialLogin(string facebookId)
		{
			// The using blocks dispose the network list and each element copy, including on the
			// early return.
			using (var networks = SocialSDK.Instance.GetNetworks())
			{
				for (int i = 0; i < networks.Length; i++)
				{
					using (var network = networks.GetArrayElementCopy(i))
					{
						if (network.NetworkType == 1) // Facebook login exists
						{
							ConflictOccured();
							ConflictOccured = () => { };
							return;
						}
					}
				}
			}

			SocialSDK.RunAsk<AddNetworkAsk>((ask) =>
			{
				ask.NetworkType = 1;
				ask.NetworkID = facebookId;
			}, (finished) =>
			{
				if (!finished.Result_Succeded)
				{
					if (finished.Result_CalledDelegateType == AddNetworkAsk.CalledDelegateType.FailedConflict)
					{
						// Remembers the conflicting account so a later forced add can send it a
						// message.
						lastConflictAccountId = finished.Result_ConflictedPlayer.AccountId;

						ConflictOccured();
						ConflictOccured = () => { };
					}
					else
					{
						LoginErrorOccured();
						LoginErrorOccured = () => { };
					}
				}
				else
				{
					LoginSuccessfull();
					LoginSuccessfull = () => { };
				}
			});
		}

		private void FacebookContinueWithLocalLogin(string facebookId)
		{
			SocialSDK.RunAsk<AddNetworkAsk>((ask) =>
			{
				ask.NetworkType = 1;
				ask.NetworkID = facebookId;
				// Forces the Facebook network onto the current account even if another account
				// holds it.
				ask.ForceAdd = true;
				ask.ForceReplace = true;
			}, (finished) =>
			{
				if (!finished.Result_Succeded)
				{
					LoginErrorOccured();
					LoginErrorOccured = () => { };
				}
				else
				{
					// Sends the message only when an earlier initial login recorded a conflict.
					if (lastConflictAccountId > 0)
					{
						SendMessageAboutAddNetworkSteal();
					}

					LoginSuccessfull();
					LoginSuccessfull = () => { };
				}
			});
		}

		private void SendMessageAboutAddNetworkSteal()
		{
			SocialSDK.RunAsk<SendMessagesToMany>((ask) =>
			{
				ask.AccountIDs.Add((int)lastConflictAccountId);
				ask.AddMesage("Internal", "LoginFromAnotherDevice", false);
			}, (finished) =>
			{
				// The conflict ID is cleared when the send finishes, whatever the result.
				lastConflictAccountId = 0;
			});
		}

		private void FacebookContinueWithRemoteLogin(string facebookId)
		{
			// The flag makes the social event handler report this check-in's result through the
			// callbacks.
			isCheckinInProgress = true;
			SDKInstance.CheckInWithNetwork(1, facebookId, string.Empty);
		}
	}
}
