using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;
using Swim.Social.Internal;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Swim.Social
{
    /// <summary>
    ///     The SocialSDK class. Used to communicate with SocialSDK plugin under unity.
    /// </summary>
    public class SocialSDK : MonoBehaviour
    {
        public const string DLLNAME = "SocialSDKWrapper";

        private bool NetWasReachable;

        #region Properties

        private bool IsInitialized;

        /// <summary>
        /// True for every transitional state on the way to a connection, including waits between
        /// retries and credential renewal. Connected and the manual-reconnect wait are not
        /// included.
        /// </summary>
        public static bool IsAnyConnectingState(EConnectionState state)
        {
            switch (state)
            {
                case EConnectionState.Connecting:
                case EConnectionState.WaitingForQuickReconnect:
                case EConnectionState.QuickReconnecting:
                case EConnectionState.WaitingForReconnect:
                case EConnectionState.WaitingForRenewingCredentials:
                case EConnectionState.RenewingCredentials:
                case EConnectionState.Reconnecting:
                    return true;
            }
            return false;
        }

        /// <summary>
        ///     The current static instance. Used to call functions from the plugin.
        /// </summary>
        public static SocialSDK Instance { get; private set; }

        internal AskManager Asks { get; private set; }

        #endregion

        #region Unity Functions

        /// <summary>
        ///     Called automatically by Unity.
        /// </summary>
        private void Awake()
        {
            // Only the first SocialSDK survives. A later duplicate destroys its own GameObject,
            // and its OnDestroy then takes the warning branch, leaving the native core untouched.
            if (Instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            Instance = this;
        }

        private void OnApplicationPause(bool PauseStatus)
        {
            // Pause and resume are forwarded so the native side can handle backgrounding, for
            // example on Android when the app leaves the foreground.
            if (PauseStatus)
                NativeCoreFunctions.OnApplicationWillEnterBackground();
            else
                NativeCoreFunctions.OnApplicationResume();
        }

        /// <summary>
        ///     Called automatically by Unity.
        /// </summary>
        private void Update()
        {
            // IsInitialized is set only at the end of Initialize, so nothing native is ticked
            // before the delegates and Java activity are registered.
            if (!IsInitialized)
                return;

            // Check internet connection
            NativeCoreFunctions.Tick(Time.unscaledDeltaTime);
            NativeLogFunctions.CheckLogs();
            var Reachable = InternetConnectionManager.Instance.getInternetReachability();
            // Only the reachable-to-unreachable transition is reported, once per drop.
            // NetWasReachable starts false, so a device offline at the first tick reports nothing.
            if (NetWasReachable && (!Reachable))
                NativeCoreFunctions.OnInternetConnectionLost();
            NetWasReachable = Reachable;
        }

        /// <summary>
        ///     Called automatically by Unity.
        /// </summary>
        private void OnDestroy()
        {
            // Native CleanUp runs only for the current instance, so destroying a rejected
            // duplicate does not tear down the live connection.
            if (Instance != this)
                Debug.LogWarning("Destroying SocialSDK which is no the current instance.");
            else
            {
                NativeCoreFunctions.CleanUp();
                Instance = null;
            }
        }

        public ISwimConnectionService ConnectionService { get; private set; }
        public ISwimLoginService LoginService { get; private set; }

        #endregion

        #region Core

        /// <summary>
        ///     Initializes SocialSDK.
        /// </summary>
        /// <param name="LogLevel">One of the values of <see cref="ESCLogLevel" />.</param>
        public void Initialize(ESCLogLevel LogLevel, bool DontDestroyOnLoad)
        {
            // Initialization is one-shot per component. Calling it again logs an error and changes
            // nothing, including the log level and the DontDestroyOnLoad choice.
            if (IsInitialized)
            {
                Debug.LogError(
                    "Trying to initialize SocialSDK twice. If you need to reinitialize destroy the old instance and create a new one.");
                return;
            }
            if (DontDestroyOnLoad)
                UnityEngine.Object.DontDestroyOnLoad(gameObject);

            // Asks must exist before any ask is created through CreateAsk, RunAsk or
            // RedisCommandInvoke.
            Asks = new AskManager();

            // Register log function
            var CastedLogLevel = (int)LogLevel;
            // The native side receives the level as its integer enum value. CurrentLogLevel
            // mirrors it so the LogLevel getter needs no native call.
            NativeLogFunctions.SetLogDelegate(CastedLogLevel, Callback_OnLog);
            CurrentLogLevel = LogLevel;

            // Register friend became online function
            var Label = "unused";
            NativeFriendsFunctions.RegisterFriendBecameOnline(Label, Callback_OnFriendBecameOnline);

            // Register friend became offline function
            var Label2 = "unused";
            NativeFriendsFunctions.RegisterFriendBecameOffline(Label2, Callback_OnFriendBecameOffline);

            // Register friend state modified function
            var Label3 = "unused";
            NativeFriendsFunctions.RegisterFriendStateModified(Label3, Callback_OnFriendStateModifiedComplete);

            // Register message received function
            var Label4 = "unused";
            NativeMessageFunctions.RegisterGetMessagesListener(Label4, Callback_OnReceivedMessage);

            // Setup JavaActivity
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            NativeCoreFunctions.SetJavaActivity(activity.GetRawObject());

            IsInitialized = true;
        }


        /// <summary>
        /// One service type may implement both ISwimConnectionService and ISwimLoginService, in
        /// which case the same object fills both slots.
        /// </summary>
        public T AttachService<T>() where T : ISwimService, new()
        {
            var iResult = new T();
            // The service is initialized with this SDK before it is published through
            // ConnectionService or LoginService.
            iResult.Initialize(this);

            if (typeof(ISwimConnectionService).IsAssignableFrom(typeof(T)))
            {
                // A second registration logs an error but still replaces the earlier service.
                if (this.ConnectionService != null)
                    Debug.LogError("Adding connection service but there is already a connection service registered.");

                this.ConnectionService = iResult as ISwimConnectionService;
            }

            if (typeof(ISwimLoginService).IsAssignableFrom(typeof(T)))
            {
                if (this.LoginService != null)
                    Debug.LogError("Adding login service but there is already a login service registered.");

                this.LoginService = iResult as ISwimLoginService;
            }

            return iResult;
        }

        /// <summary>
        ///     Sets SDK app access credentials. Required before any module access.
        /// </summary>
        /// <param name="Settings">Initialization data</param>
        public void Setup(SDKSettingsData Settings)
        {
            // The certificate path is adjusted before the settings are marshalled, so native code
            // sees the adjusted path.
            Settings.AdjustCertificatePath();

            AppID = Settings.AppId;

            // Connection-state and social-event callbacks are bound here, not in Initialize, so
            // those events start only after Setup.
            NativeCoreFunctions.Setup(Settings, Callback_OnConnectionChanged, Callback_OnSocialEvent);

            NativeCoreFunctions.SetCriticalErrorsDelegates(Callback_OnErrorVersionTooOld,
                Callback_OnErrorMaintenanceMode, Callback_OnCheckInFromAnotherDevice, Callback_OnErrorPlayerBanned);
        }

        /// <summary>
        ///     Changes SDK app access credentials.
        /// </summary>
        /// <param name="Settings">Initialization data</param>
        /// <returns>True when updated, false when already called and so is an error.</returns>
        public bool ChangeSDKSettings(SDKSettingsData Settings)
        {
            Settings.AdjustCertificatePath();

            AppID = Settings.AppId;

            // AppID is updated even when the native call returns false.
            return NativeCoreFunctions.ChangeSDKSettings(Settings);
        }

        /// <summary>
        ///     Starts SDK operations.
        /// </summary>
        /// <param name="CheckInAfterConnection">Whether to automatically check in after connection or not.</param>
        public void SwimStart(bool CheckInAfterConnection)
        {
            NativeCoreFunctions.Start(CheckInAfterConnection);
        }

        /// <summary>
        ///     Stops all SDK operations.
        /// </summary>
        public void SwimStop()
        {
            NativeCoreFunctions.Stop();
        }

        /// <summary>
        ///     When the current state is <see cref="EConnectionState.WaitingForManualReconnect" /> it will try to reconnect.
        /// </summary>
        public void ManuallyReconnect()
        {
            // This has an effect only in WaitingForManualReconnect, per the native contract.
            NativeCoreFunctions.ManuallyReconnect();
        }

        /// <summary>
        ///     When an error occurs, this will clear the error state and restart a connection process.
        /// </summary>
        public void ResetCriticalErrorState()
        {
            // This clears the state behind HasCriticalError and CurrentCriticalError and restarts
            // connecting.
            NativeCoreFunctions.ResetCriticalErrorState();
        }

        #region Callbacks

        public event Action<EConnectionState> OnConnectionStateChanged;

        [MonoPInvokeCallback(typeof(NativeCoreFunctions.ConnectionStateChangedDelegate))]
        private static void Callback_OnConnectionChanged(int ConnectionState, string Message, int Code)
        {
            // The int from native code is cast straight to EConnectionState, so both sides must
            // share the same numbering. Message and Code are not forwarded to subscribers.
            if (Instance.OnConnectionStateChanged != null)
                Instance.OnConnectionStateChanged((EConnectionState)ConnectionState);
        }

        public event Action<ESocialEvent> OnSocialEvent;

        [MonoPInvokeCallback(typeof(NativeCoreFunctions.SocialEventDelegate))]
        private static void Callback_OnSocialEvent(int SocialEvent)
        {
            if (Instance.OnSocialEvent != null)
                Instance.OnSocialEvent((ESocialEvent)SocialEvent);
        }

        /// <summary>
        ///     Gets triggered when a critical error occurs due to maintenance mode.
        ///     Callback parameters: string Message, long EndTime, long ActualTime.
        /// </summary>
        public event Action<string, long, long> OnMaintananceModeError;

        /// <summary>
        ///     Gets triggered when a critical error occurs due to the game being outdated.
        ///     Callback parameters: string RequiredVersion.
        /// </summary>
        public event Action<string> OnVersionTooOldError;

        /// <summary>
        ///     Gets triggered when a critical error occurs due from another device checking in.
        ///     Callback parameters: int DeviceID.
        /// </summary>
        public event Action<int> OnCheckInFromAnotherDeviceError;

        /// <summary>
        ///     Gets triggered when a player is banned.
        ///     Callback parameters: string reason name, string reason text, string other reason, int account id.
        /// </summary>
        public event Action<string, string, string, int> OnPlayerBannedError;

        [MonoPInvokeCallback(typeof(NativeCoreFunctions.ErrorVersionTooOldDelegate))]
        private static void Callback_OnErrorVersionTooOld(string RequiredVersion)
        {
            Debug.LogError("Version too old. Required version: " + RequiredVersion);
            if (Instance.OnVersionTooOldError != null)
                Instance.OnVersionTooOldError(RequiredVersion);
        }

        [MonoPInvokeCallback(typeof(NativeCoreFunctions.ErrorPlayerBanned))]
        private static void Callback_OnErrorPlayerBanned(string ReasonName, string ReasonText, string ReasonOther,
            int AccountId)
        {
            // Ban details are always logged at error level before subscribers are notified.
            Debug.LogError("BAN! Player with AccountId: " + AccountId + " is banned! Reason: " + ReasonName + " | " +
                           ReasonText + " | " + ReasonOther);
            if (Instance.OnPlayerBannedError != null)
                Instance.OnPlayerBannedError(ReasonName, ReasonText, ReasonOther, AccountId);
        }

        [MonoPInvokeCallback(typeof(NativeCoreFunctions.ErrorMaintenanceModeDelegate))]
        private static void Callback_OnErrorMaintenanceMode(string Message, long EndTime, long ActualTime)
        {
            Debug.LogError("Maintannce mode!:  " + Message);
            if (Instance.OnMaintananceModeError != null)
                Instance.OnMaintananceModeError(Message, EndTime, ActualTime);
        }

        [MonoPInvokeCallback(typeof(NativeCoreFunctions.ErrorCheckInFromAnotherDeviceDelegate))]
        private static void Callback_OnCheckInFromAnotherDevice(int DeviceID)
        {
            if (Instance.OnCheckInFromAnotherDeviceError != null)
                Instance.OnCheckInFromAnotherDeviceError(DeviceID);
        }


        /// <summary>
        ///     Gets triggered when a friend changed his state to online.
        ///     Callback parameters: int AccountID.
        /// </summary>
        public event Action<int> OnFriendBecameOnline;

        /// <summary>
        ///     Gets triggered when a friend changed his state to offline.
        ///     Callback parameters: int AccountID.
        /// </summary>
        public event Action<int> OnFriendBecameOffline;

        /// <summary>
        ///     Gets triggered when a friend modifies his state.
        ///     Callback parameters: int AccountID, string NewState.
        /// </summary>
        public event Action<int, string> OnFriendStateModified;

        [MonoPInvokeCallback(typeof(NativeFriendsFunctions.OnFriendBecameOnlineCompleteDelegate))]
        private static void Callback_OnFriendBecameOnline(string Label, int AccountID, bool Succeded)
        {
            // Failed friend notifications are dropped silently. Subscribers only ever see
            // successful events.
            if (Succeded && Instance.OnFriendBecameOnline != null)
                Instance.OnFriendBecameOnline(AccountID);
        }

        [MonoPInvokeCallback(typeof(NativeFriendsFunctions.OnFriendBecameOfflineCompleteDelegate))]
        private static void Callback_OnFriendBecameOffline(string Label, int AccountID, bool Succeded)
        {
            if (Succeded && Instance.OnFriendBecameOffline != null)
                Instance.OnFriendBecameOffline(AccountID);
        }

        [MonoPInvokeCallback(typeof(NativeFriendsFunctions.OnFriendStateModifiedCompleteDelegate))]
        private static void Callback_OnFriendStateModifiedComplete(string Label, int AccountID, string NewState,
            bool Succeded)
        {
            if (Succeded && Instance.OnFriendStateModified != null)
                Instance.OnFriendStateModified(AccountID, NewState);
        }


        /// <summary>
        ///     Gets triggered when a message is received.
        ///     Callback parameters: SCMessage Message.
        /// </summary>
        public event Action<SCMessage> OnMessageReceived;

        /// <summary>
        /// When false, subscribers to OnMessageReceived keep the message and are responsible for
        /// disposing it.
        /// </summary>
        public bool AutomaticallyDisposeReceivedMessages { get; set; }

        [MonoPInvokeCallback(typeof(NativeMessageFunctions.OnGetMessagesListenerCompleteDelegate))]
        private static void Callback_OnReceivedMessage(string Label, IntPtr MessagePtr, bool Succeded)
        {
            // The message is wrapped before Succeded is checked, so every native pointer gets a
            // managed owner, even for a failed delivery.
            var Message = new SCMessage(MessagePtr);

            var Processed = false;
            if (Succeded && Instance.OnMessageReceived != null)
            {
                Instance.OnMessageReceived(Message);
                Processed = true;
            }

            // Ownership rule: an unhandled or failed message is always disposed here. A handled
            // one is disposed here only when AutomaticallyDisposeReceivedMessages is true.
            // Otherwise the OnMessageReceived handler owns it and must dispose it.
            if (Instance.AutomaticallyDisposeReceivedMessages || !Processed)
                Message.Dispose();
        }

        #endregion

        #endregion

        #region General Data

        public int AppID { get; private set; }

        /// <summary>
        ///     Gets the current connection state of the SDK.
        /// </summary>
        /// <returns>One of the values of <see cref="EConnectionState" />.</returns>
        public EConnectionState ConnectionState
        {
            // The state is read from native code on each access rather than cached, so two reads
            // can differ.
            get { return (EConnectionState)NativeCoreFunctions.GetCurrentConnectionState(); }
        }

        /// <summary>
        ///     Whether the SDK has been setup and so <see cref="Setup" /> call won't give an error.
        /// </summary>
        public bool IsSDKSetup
        {
            get { return NativeCoreFunctions.IsSDKSetup(); }
        }

        /// <summary>
        ///     Retrieves current local device ID.
        /// </summary>
        /// <returns>Device Id.</returns>
        public int DeviceID
        {
            get { return NativeCoreFunctions.GetDeviceId(); }
        }

        /// <summary>
        ///     Gets the local player account ID.
        /// </summary>
        /// <returns>Account id.</returns>
        public int AccountID
        {
            get { return NativeCoreFunctions.GetAccountId(); }
        }

        /// <summary>
        ///     Gets the local player username.
        /// </summary>
        /// <returns>Username.</returns>
        public string UserName
        {
            get
            {
                var Pointer = NativeCoreFunctions.GetUserName();
                // PtrToStringAnsi returns null when the native pointer is zero.
                var ReturnValue = Marshal.PtrToStringAnsi(Pointer);
                return ReturnValue;
            }
        }

        /// <summary>
        ///     Gets the local player country code.
        /// </summary>
        /// <returns>Country code.</returns>
        public string CountryCode
        {
            get
            {
                var Pointer = NativeCoreFunctions.GetCountryCode();
                var ReturnValue = Marshal.PtrToStringAnsi(Pointer);
                return ReturnValue;
            }
        }

        /// <summary>
        ///     Gets the local player language code.
        /// </summary>
        /// <returns>Language code.</returns>
        public string LanguageCode
        {
            get
            {
                var Pointer = NativeCoreFunctions.GetLanguageCode();
                var ReturnValue = Marshal.PtrToStringAnsi(Pointer);
                return ReturnValue;
            }
        }

        /// <summary>
        ///     Gets the time to the next reconnect.
        /// </summary>
        /// <returns>Seconds to the next reconnect.</returns>
        public float TimeToNextReconnect
        {
            get { return NativeCoreFunctions.GetTimeToNextReconnect(); }
        }

        /// <summary>
        ///     Gets the current connecting time.
        /// </summary>
        public float CurrentConnectingTime
        {
            get { return NativeCoreFunctions.GetCurrentConnectingTime(); }
        }

        /// <summary>
        ///     Gets the current global time lock remaining.
        /// </summary>
        /// <returns>Seconds for the lock to end.</returns>
        public float GlobalTimeLockLeft
        {
            get { return NativeCoreFunctions.GetGlobalTimeLockLeft(); }
        }

        /// <summary>
        ///     Gets the number of quick reconnections left before the SDK directly goes to a normal reconnect.
        /// </summary>
        /// <returns>The number of quick reconnection left.</returns>
        public int QuickReconnectionsLeft
        {
            get { return NativeCoreFunctions.GetQuickReconnectionsLeft(); }
        }

        /// <summary>
        ///     Whether there is a critical error in SDK or not.
        /// </summary>
        /// <returns>The flag.</returns>
        public bool HasCriticalError
        {
            get { return NativeCoreFunctions.GetHasCriticalError(); }
        }

        /// <summary>
        ///     Gets the current critical error.
        /// </summary>
        public EErrorType CurrentCriticalError
        {
            get { return (EErrorType)NativeCoreFunctions.GetCurrentCriticalError(); }
        }

        /// <summary>
        ///     Returns a string representing the version of the plugin.
        /// </summary>
        public string SDKVersion
        {
            get
            {
                var Pointer = NativeCoreFunctions.GetSDKVersion();
                var ReturnValue = Marshal.PtrToStringAnsi(Pointer);
                return ReturnValue;
            }
        }

        #endregion

        #region Operations n Jobs

        /// <summary>
        ///     Clears all ask jobs not started.
        /// </summary>
        /// <example>SocialSDK.Instance.ClearPendingAsks();</example>
        public void ClearPendingAsks()
        {
            // Only asks that have not started are cleared. Running asks continue.
            NativeCoreFunctions.ClearPendingAsks();
        }

        /// <summary>
        ///     Clears all listening functions.
        /// </summary>
        /// <example>SocialSDK.Instance.ClearListeners();</example>
        public void ClearListeners()
        {
            NativeCoreFunctions.ClearListeners();
        }

        #endregion

        #region Logging

        public ESCLogLevel LogLevel
        {
            get { return CurrentLogLevel; }
            set
            {
                // The native level is changed first, so the cached value only changes after the
                // native call returns.
                NativeLogFunctions.ChangeLogLevel((int)value);
                CurrentLogLevel = value;
            }
        }

        private ESCLogLevel CurrentLogLevel;

        public event Action<string> OnLog;

        [MonoPInvokeCallback(typeof(NativeLogFunctions.LogDelegate))]
        private static void Callback_OnLog(string Line)
        {
            // Log lines arrive through NativeLogFunctions and are also drained by CheckLogs in
            // Update.
            if (Instance.OnLog != null)
                Instance.OnLog(Line);
        }

        #endregion

        #region Time Calculation

        /// <summary>
        ///     Gets whether the SDK is using Server Time or Machine Time.
        /// </summary>
        /// <returns>True when using server time, false when using machine time.</returns>
        public static bool IsTimeActual()
        {
            return NativeTimeFunctions.IsTimeActual();
        }

        /// <summary>
        ///     Gets the server time.
        /// </summary>
        /// <param name="EnsureTimeIsActual">
        ///     Whether to return 0 if SDK is still using Machine Time or to return machine time and server
        ///     time modifier.
        /// </param>
        public static ulong GetServerTime(bool EnsureTimeIsActual)
        {
            return NativeTimeFunctions.GetServerTime(EnsureTimeIsActual);
        }

        /// <summary>
        ///     Gets local machine time.
        /// </summary>
        /// <returns>Machine time.</returns>
        public ulong GetLocalTime()
        {
            return NativeTimeFunctions.GetLocalTime();
        }

        #endregion

        #region Check In

        /// <summary>
        ///     Checks player in and establishes connection.
        /// </summary>
        /// <param name="WithUserName">Optional username for game clients that have username and auth only.</param>
        public void CheckIn(string WithUserName = "")
        {
            // A null username becomes a non-null string before marshalling, since the parameter
            // defaults to an empty string but callers may pass null.
            NativeCheckInFunctions.CheckIn(Utils.NotNullString(WithUserName));
        }

        /// <summary>
        ///     Checks player in and establishes connection with network credentials.
        /// </summary>
        /// <param name="NetworkTypeForCheckin">The type of network (See ESocialNetwork for valid types).</param>
        /// <param name="NetworkIdForCheckin">
        ///     Network specific id (Depending on the type, this could be the telephone number, email,
        ///     etc.).
        /// </param>
        /// <param name="WithUserName">
        ///     Optional username for network type that doesn't provide you with usernames (FacebookAnon,
        ///     GooglePlusAnon).
        /// </param>
        public void CheckInWithNetwork(byte NetworkTypeForCheckin = 0, string NetworkIdForCheckin = "", string WithUserName = "")
        {
            NativeCheckInFunctions.CheckInWithNetwork(NetworkTypeForCheckin, NetworkIdForCheckin, Utils.NotNullString(WithUserName));
        }

        /// <summary>
        ///     Setup automatic check in for the next reconnect attempt.
        ///     IMPORTANT: This must be called before the SDK drops its connection.
        /// </summary>
        /// <param name="NetworkTypeForCheckin">The type of network (See ESocialNetwork for valid types).</param>
        /// <param name="NetworkIdForCheckin">
        ///     Network specific id (Depending on the type, this could be the telephone number, email,
        ///     etc.).
        /// </param>
        public void SetupAutoCheckIn(byte NetworkTypeForCheckin, string NetworkIdForCheckin)
        {
            NativeCheckInFunctions.SetupAutoCheckIn(NetworkTypeForCheckin, NetworkIdForCheckin);
        }

        /// <summary>
        ///     Disables automatic check in for the next reconnect attempt.
        ///     IMPORTANT: This must be called before the SDK drops its connection.
        /// </summary>
        public void DisableAutoCheckIn()
        {
            NativeCheckInFunctions.DisableAutoCheckIn();
        }

        /// <summary>
        ///     Checks player out.
        /// </summary>
        public void CheckOut()
        {
            NativeCheckInFunctions.CheckOut();
        }

        /// <summary>
        ///     Whether the SDK is checked into the server or not.
        /// </summary>
        public bool IsCheckedIn
        {
            // This relies on enum ordering: every state declared at or after Connected counts as
            // checked in.
            get { return ConnectionState >= EConnectionState.Connected; }
        }

        #endregion

        #region Networks

        /// <summary>
        ///     Gets the networks of the current logged in user.
        /// </summary>
        /// <returns>The networks array.</returns>
        public DataArray<SCNetworkData> GetNetworks()
        {
            var ReturnValue = NativeCheckInFunctions.GetNetworks();
            return new DataArray<SCNetworkData>(ReturnValue);
        }

        #endregion

        #region Profile

        /// <summary>
        ///     Gets the custom current user data string.
        /// </summary>
        /// <returns>Custom data.</returns>
        public string GetCustomDataString()
        {
            var X = NativePlayerProfileFunctions.GetCustomData();
            var NewString = Marshal.PtrToStringAnsi(X);
            return NewString;
        }

        /// <summary>
        ///     Gets the custom current user data deserialized as an object.
        /// </summary>
        /// <returns>Custom data.</returns>
        public T GetCustomDataObject<T>() where T : class
        {
            var X = NativePlayerProfileFunctions.GetCustomData();
            var NewString = Marshal.PtrToStringAnsi(X);

            return Utils.DeserializeData<T>(NewString);
        }

        #endregion

        #region IAP


        public IAPVerificationAsk IAPVerification(PurchaseEventArgs PurchaseEventArgs, string TransactionID)
        {
            var Ask = CreateAsk<IAPVerificationAsk>();

            // The Unity IAP receipt is JSON whose Payload field is itself a JSON string holding
            // the Google Play "json" purchase data and its "signature". A missing key throws
            // KeyNotFoundException, and an unexpected type throws InvalidCastException.
            var receiptDict = (Dictionary<string, object>)MiniJson.JsonDecode(PurchaseEventArgs.purchasedProduct.receipt);
            var payload = (string)receiptDict["Payload"];
            var payloadDict = (Dictionary<string, object>)MiniJson.JsonDecode(payload);

            // The store is always Google, so this path only handles Google Play receipts.
            Ask.AppStore = EAppStore.Google;
            // The purchase JSON is sent Base64-encoded from its UTF-8 bytes. For example, the two
            // characters "{}" become "e30=".
            var jsonData = System.Text.Encoding.UTF8.GetBytes((string)payloadDict["json"]);
            Ask.Receipt = Convert.ToBase64String(jsonData);
            Ask.Signature = (string)payloadDict["signature"];
            // Quantity is always 1 per purchase event.
            Ask.Quantity = 1;
            Ask.TransactionId = TransactionID;
            Ask.ProductID = PurchaseEventArgs.purchasedProduct.definition.id;
            // The localized price is decimal in Unity IAP and is narrowed to double here. For
            // example, 0.99m becomes 0.99.
            Ask.Price = (double)PurchaseEventArgs.purchasedProduct.metadata.localizedPrice;
            Ask.Currency = PurchaseEventArgs.purchasedProduct.metadata.isoCurrencyCode;
            // All fields are set before execution starts, because the ask is sent as configured at
            // this point.
            Ask.StartExecution();

            return Ask;
        }

        public IAPConsumeAsk IAPConsume(EAppStore AppStore, string TransactionID)
        {
            var Ask = CreateAsk<IAPConsumeAsk>();

            Ask.AppStore = AppStore;
            Ask.TransactionId = TransactionID;
            Ask.StartExecution();

            return Ask;
        }

        #endregion

        #region Redis

        public static RedisCommandInvokeAsk RedisCommandInvoke(int RedisID, string Command, string Key,
            params string[] Arguments)
        {
            // This ask is built with arguments through its constructor, so it is registered with
            // AddAsk instead of CreateAsk.
            var Ask = new RedisCommandInvokeAsk(RedisID, Command, Key, Arguments);
            Instance.Asks.AddAsk(Ask);
            Ask.StartExecution();
            return Ask;
        }

        #endregion

        public T CreateAsk<T>() where T : Ask, new()
        {
            return Asks.CreateAsk<T>();
        }

        /// <summary>
        /// The configuration callback runs before the OnFinished subscription and StartExecution.
        /// An ask that finishes synchronously inside StartExecution still reaches
        /// OnFinishedCallback.
        /// </summary>
        public static void RunAsk<T>(Action<T> ConfigurationCallback, Action<T> OnFinishedCallback) where T : Ask, new()
        {
            var NewAsk = Instance.CreateAsk<T>();
            ConfigurationCallback(NewAsk);
            // The finished ask is cast back to T. A non-T instance would reach the callback as
            // null.
            NewAsk.OnFinished += FinishedAsk => OnFinishedCallback(FinishedAsk as T);
            NewAsk.StartExecution();
        }
    }
}
