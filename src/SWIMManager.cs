/*
 * Keeps a single SWIMManager alive across scenes. Once the Facebook SDK reports it is initialized,
 * it waits for SWRVE resources, reads the SWIM server address, port and feature flags from them,
 * then spawns the SocialSDK prefab, attaches the connection and login services and connects.
 * IsProfileSyncFeaturesEnabled gates profile download, upload, renaming and server-time reads. It
 * becomes true only when the connection reaches Connected, and false when SWRVE disables sync.
 * Update fetches server messages after check-in, gated by a request flag and an anti-flood
 * countdown. Fetched messages are deleted, then their bodies become coins, gems, popups or
 * deeplink commands, while tournament-end messages go straight into saved player data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using Facebook.Unity;
using Swim.Social;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Scripting;
using UnityEngine.SceneManagement;

public class SWIMManager : MonoBehaviour
{
    public delegate void ConflictDelegate(bool isConflicted, bool withMyself);

    /// <summary>
    /// JSON shape read first from every processed message body; a non-empty cmd sends the whole
    /// message to Deeplink.Instance.execute instead of the standard op handling.
    /// </summary>
    [Serializable]
    public class CmdMessage {
        public string cmd;
    }

    [Serializable]
    public class StdParam {
        public int v;
        public string text;
    }

    /// <summary>
    /// Standard message: op selects add-gold, add-diamonds or popup, and prms carries the amount in
    /// v or the popup text in text.
    /// </summary>
    [Serializable]
    public class StdMessage {
        public string op;
        public StdParam prms;
    }
    
    /// <summary>
    /// Value must be the same with the one set in swim server and in environment config for current release
    /// </summary>
    public const int SpacePioneerAppID = 8;

    /// <summary>
    /// Set only by DeferredInitialization from the SWRVE ServerPort attribute when that value is
    /// positive; otherwise it stays 0. It is passed to Connect and shown in the debug info.
    /// </summary>
    private int Port;

    public const string SWIMEnvironmentType = "PRODUCTION";

    /// <summary>
    /// Filled from the SWRVE ServerAddress attribute only together with Port, so both are set or
    /// neither is.
    /// </summary>
    private string SWIMSeverAddress = string.Empty;

    /// <summary>
    /// Pending log lines that DumpTempLogs moves, oldest first, into the registered debug info's
    /// log list.
    /// </summary>
    private List<String> tempLog = new List<string>();

    /// <summary>
    /// Title that marks a tournament-end message; GetMessages parses those bodies into GameData
    /// instead of passing them to ProcessMessage.
    /// </summary>
    private const string ControlTournamentEndTitle = "control:tournament-end";

    private Action onCheckinCompleteAction;
    private Action onCheckinFailedAction;

    /// <summary>
    /// Singleton slot filled by the first Awake; any later copy destroys its own GameObject before
    /// touching this.
    /// </summary>
    static SWIMManager instance;

    /// <summary>
    /// Becomes true once InitializeSDK has spawned the SDK and issued Connect; later InitializeSDK
    /// calls then return early.
    /// </summary>
    public static bool IsInitialized { get; private set; }

    public string UDID { get; private set; }

    public static SWIMManager Instance {
        get {
            return instance;
        }
    }

    public bool ShouldUserLogoutFromFacebook;

    /// <summary>
    /// Pending-fetch flag read by Update. Check-in and RequestGetMessages set it, and only a
    /// successful GetMessagesAsk clears it, so a failed fetch is retried once the countdown
    /// expires.
    /// </summary>
    static bool needGetMessages = true;
    /// <summary>
    /// SyncProfile uploads only when more than this interval has passed since
    /// lastProfileSentDateTime; MinValue lets the first call through.
    /// </summary>
    static readonly TimeSpan minTimeBetweenProfileSend = TimeSpan.FromMinutes(1);
    static DateTime lastProfileSentDateTime = DateTime.MinValue;
    static double currentTimeActualityTimout = 0;
    static DateTime SWIMManagerSpawnTime = DateTime.MaxValue;
    /// <summary>
    /// Countdown in unscaled seconds. GetMessages sets it to 60, and Update lowers it while it is
    /// above -1. A fetch may start only once it is below 0, so even the first fetch waits one frame
    /// after starting from 0.
    /// </summary>
    static float getMessagesAntiFloodCounter = 0;

    static DateTime swimManagerLoadingSceneLeftTime = DateTime.MaxValue;
    static readonly TimeSpan swimManagerMaxWaitForFB = TimeSpan.FromSeconds(3);

    /// <summary>
    /// On resume, OnApplicationPause requests a fetch only when more than this interval has passed
    /// since RequestGetMessages last stamped lastGetMessages.
    /// </summary>
    readonly static TimeSpan minTimeBetweenGetMessages = TimeSpan.FromMinutes(1);
    static DateTime lastGetMessages = DateTime.MinValue;

    /// <summary>
    /// Cleared whenever the connection reaches Connected.
    /// </summary>
    public bool IsSwimInMaintenanceMode = false; 

    public DefaultConnectionService ConnectionService { get; private set; }
    public DefaultLoginService LoginService { get; private set; }

    /// <summary>
    /// Null until decided: false when SWRVE disables sync, true once the connection reaches
    /// Connected. Callers test != true, so null and false both block the sync features.
    /// </summary>
    public bool? IsProfileSyncFeaturesEnabled { get; private set; }

    /// <summary>
    /// Both flags default to false and are loaded from SWRVE attributes with an _ANDROID suffix
    /// during DeferredInitialization.
    /// </summary>
    public bool CallSWIMIAPVerification { get; set; } = false;
    public bool UseSwimIAPVerificationResults { get; set; } = false;

    /// <summary>
    /// A duplicate instance is destroyed before it subscribes to anything, so only the surviving
    /// instance listens for Facebook SDK initialization and keeps its GameObject across scene
    /// loads.
    /// </summary>
    void Awake()
    {   
        UnityEngine.Debug.Log("dev--SWIMManager--Awake:" + IsInitialized);
        SWIMLog("SWIMManager instance " + GetInstanceID() + " is spawning");
        if (instance != null && instance != this)
        {
            SWIMLog("SWIMManager instance " + GetInstanceID() + " is considered as redundant on scene " + SceneManager.GetActiveScene().name + " so it's going to be deleted");
            Destroy(gameObject);
            return;
        }
        instance = this;

        DontDestroyOnLoad(gameObject);

        SWIMManagerSpawnTime = DateTime.Now;

        // All remaining setup waits for this event; nothing connects until the Facebook SDK
        // reports ready.
        FBManager.OnFBSDKInitialized += FBSDKInitializedHandler;

        SWIMLog("SWIMManager instance " + GetInstanceID() + " is going to be persistent one and singleton (DontDestroyOnLoad)");
    }

    /// <summary>
    /// Starts the SWRVE wait as a coroutine so the event handler returns at once.
    /// </summary>
    private void FBSDKInitializedHandler()
    {
        StartCoroutine(DeferredInitialization());
    }

    /// <summary>
    /// After a random delay of 0.5 to 1.5 real-time seconds, this picks a restart path. After a
    /// critical error, it resets that state and calls SwimStart. When merely disconnected, it calls
    /// SwimStart. In any other state, it uses the SDK's manual reconnect.
    /// </summary>
    IEnumerator StartReconnectCoroutine() {
        yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(.5f, 1.5f));
        if (Swim.Social.SocialSDK.Instance.HasCriticalError) {
            Swim.Social.SocialSDK.Instance.ResetCriticalErrorState();
            Swim.Social.SocialSDK.Instance.SwimStart(true);
        } else if (Swim.Social.SocialSDK.Instance.ConnectionState == EConnectionState.Disconnected) {
            Swim.Social.SocialSDK.Instance.SwimStart(true);
        } else {
            Swim.Social.SocialSDK.Instance.ManuallyReconnect();
        }
        
    }

    public void StartReconnect() {
        StartCoroutine(StartReconnectCoroutine());
    }

    /// <summary>
    /// Polls every 0.05 real-time seconds until SWRVE has its resources. InitializeSDK runs only
    /// when ProfileSyncEnabled is on, ServerAddress is non-empty and ServerPort is positive. For
    /// example, an address with port 0 only logs a configuration message and leaves
    /// IsProfileSyncFeaturesEnabled null.
    /// </summary>
    IEnumerator DeferredInitialization()
    {
        WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0.05f);

        currentTimeActualityTimout = (DateTime.Now - SWIMManagerSpawnTime).TotalSeconds;

        while (!Utils.isSwrveInitializedAndDownloadedResources())
        {
            yield return wait;
        }

        bool profileSyncEnabled = SWRVE.GetResourceAttribute("SWIM", "ProfileSyncEnabled", false);
        CallSWIMIAPVerification = SWRVE.GetResourceAttribute("SWIM", "CallSWIMIAPVerification_ANDROID", false);
        UseSwimIAPVerificationResults = SWRVE.GetResourceAttribute("SWIM", "UseSwimIAPVerificationResults_ANDROID", false);
        if (profileSyncEnabled) {
            string serverAddr = SWRVE.GetResourceAttribute("SWIM", "ServerAddress", string.Empty);
            int serverPort = SWRVE.GetResourceAttribute("SWIM", "ServerPort", 0);
            if (!string.IsNullOrEmpty(serverAddr) && serverPort > 0) {
                SWIMSeverAddress = serverAddr;
                Port = serverPort;
                SWIMLog("SWIMManager target of connect will be " + serverAddr + ":" + serverPort + ", the SDK now will be initialized");
                InitializeSDK ();
            } else {
                SWIMLog("SWIM Not configured properly in SWRVE");
            }
        } else {
            SWIMLog("Profile Sync Features Disabled by SWRVE");
            IsProfileSyncFeaturesEnabled = false;
        }
    }

    /// <summary>
    /// The prefab is spawned first so SocialSDK.Instance exists. Handlers are subscribed before
    /// Initialize and Connect so they see events raised from then on. The Facebook check-in
    /// defaults are set before Connect uses them.
    /// </summary>
    void InitializeSDK()
    {
        UnityEngine.Debug.Log("dev--SWIMManager--InitializeSDK:" + IsInitialized);
        if(IsInitialized)
        {
            return;
        }
        GameObject socialGameobject = Instantiate(Resources.Load<GameObject>("Prefabs/Managers/SocialSDK"));
        SWIMLog("SocialSDK gameobject was instantiated with id " + socialGameobject.GetInstanceID());
        SWIMLog("Currently we have " + FindObjectsOfType<SWIMManager>().Length + " SwimManager(s) and " + FindObjectsOfType<SocialSDK>().Length + " SocialSDK(s)");
        // Parenting under this persistent object carries the SDK across scene loads together with
        // the manager.
        socialGameobject.transform.SetParent(transform);
        /// we first have to start spawning the SDK
        SocialSDK.Instance.OnSocialEvent += InstanceOnOnSocialEvent;
        SocialSDK.Instance.OnConnectionStateChanged += SocialSDKOnConnectionStateChanged;
        SocialSDK.Instance.Initialize(ESCLogLevel.None, false);
        ConnectionService = Swim.Social.SocialSDK.Instance.AttachService<Swim.Social.DefaultConnectionService>();
        LoginService = Swim.Social.SocialSDK.Instance.AttachService<Swim.Social.DefaultLoginService>();

        // With a Facebook login, check-in defaults to the Facebook network and the player's stored
        // Facebook id; otherwise the service keeps its own defaults.
        if (FBManager.IsLoggedIn)
        {
            ConnectionService.DefaultNetworkTypeToCheckin = ENetworkType.Facebook;
            ConnectionService.DefaultNetworkIdToCheckin = GameData.Instance.GetPlayerFaceBookID();
        }

        ConnectionService.Connect(SpacePioneerAppID, SWIMSeverAddress, Port);

        // Sync features still stay blocked after this until the connection state reports
        // Connected.
        IsInitialized = true;

        CrashlyticsHelper.SetKeyValue("SWIM_Initialized", true);
        CrashlyticsHelper.Log("SWIM Initialized");
        Instance.GetCurrentServerTime();
    }

    IEnumerator SampleRedisCall() {
        var redis = SocialSDK.RedisCommandInvoke(1, "SET", "test", "some value");
        yield return redis;
        if (redis.Result_Strings != null) {
            foreach (var str in redis.Result_Strings) {
            }
        }
    }

    /// <summary>
    /// Only the Connected state changes anything here; every other state leaves both flags
    /// unchanged.
    /// </summary>
    void SocialSDKOnConnectionStateChanged(EConnectionState connectionState) {
        if (connectionState == EConnectionState.Connected) {
            IsProfileSyncFeaturesEnabled = true;
            IsSwimInMaintenanceMode = false;
            SWIMLog("Profile Sync Features Enabled by SWRVE");
        }
    }

    /// <summary>
    /// On check-in, this pushes the game's player name to the server when the server-side name is
    /// empty, and raises the fetch flag so Update pulls pending messages. Every event, not only
    /// check-in, is recorded in the debug info when one is registered.
    /// </summary>
    void InstanceOnOnSocialEvent(ESocialEvent eSocialEvent)
    {
        if(eSocialEvent == ESocialEvent.CheckInComplete)
        {
            string socialNickName = SocialSDK.Instance.UserName;
            string gameDataUserName = GameData.Instance.getPlayerName();
            if(String.IsNullOrEmpty(socialNickName) && !gameDataUserName.Equals(socialNickName))
            {
                SWIMLog("Changing user name after checkin to " + gameDataUserName);
                SocialSDK.RunAsk<SetNameAsk>((SetNameAsk ask) => {
                    ask.NewName = gameDataUserName;
                }, (SetNameAsk ask) => {});
            }
            needGetMessages = true;
        }

        if (debugInfo != null)
        {
            debugInfo.LastSWIMSocialEvent = eSocialEvent.ToString();
            UpdateDebugInfo();
        }
    }

    /// <summary>
    /// Returns without sending when sync is not enabled or when the server name already equals
    /// newPlayerName (string.Equals also treats two nulls as equal). Otherwise it sends a
    /// SetNameAsk with no completion handler.
    /// </summary>
    public void ChangeName(string newPlayerName)
    {
        if (IsProfileSyncFeaturesEnabled != true)
            return;

        if (string.Equals(SocialSDK.Instance.UserName, newPlayerName)) {
            SWIMLogger.Log("User name did not change. " + newPlayerName);
            return;
        }

            SWIMLogger.Log("Performing ChangeName from " + StackTraceUtility.ExtractStackTrace());
        ///we have to obtain ask object first
        SetNameAsk setNameAsk = SocialSDK.Instance.CreateAsk<SetNameAsk>();
        ///now we can set our information
        setNameAsk.NewName = newPlayerName;
        ///and we can start the ask execution
        setNameAsk.StartExecution();
    }

    /// <summary>
    /// Returns null when not logged into Facebook, which makes IsFacebookPresent compare network
    /// ids against null.
    /// </summary>
    public string GetFacebookID()
    {
        if (!FBManager.IsLoggedIn) {
            return null;
        }

        string RetValue = GameData.Instance.GetPlayerFaceBookID();

        return RetValue;
    }

    /// <summary>
    /// Scans the account's linked networks for a Facebook entry whose id equals fbUserId. The array
    /// and each element copy are disposed by their using blocks, and the loop checks every network
    /// rather than stopping at the first match.
    /// </summary>
    static bool IsFacebookPresent(string fbUserId)
    {
        bool isFacebookpresent = false;

        using(DataArray<SCNetworkData> networksCoppy = SocialSDK.Instance.GetNetworks()) {
            for (int i = 0; i < networksCoppy.Length; i++)
            {
                using(SCNetworkData network = networksCoppy.GetArrayElementCopy(i)) {
                    if (network.NetworkType == ENetworkType.Facebook && network.NetworkId == fbUserId)
                    {
                        isFacebookpresent = true;
                        Instance.SWIMLog("SWIM RegisterWithFBComplex() network exist on account");
                    }
                }
            }
        }      

        Instance.SWIMLog("SWIM: Facebook network is present? " + isFacebookpresent);

        return isFacebookpresent;
    }

    /// <summary>
    /// Reads the last valid account id saved in GameData, not the live SocialSDK.AccountID.
    /// </summary>
    public int GetAccountId()
    {
        return GameData.Instance.GetLastValidSWIMAccountID();
    }

    /// <summary>
    /// failAction runs synchronously when sync is disabled; otherwise it runs from OnFinished when
    /// the ask fails or no returned package has the current account id. On a match,
    /// profileDownloadSucces receives the package string, and Utils.repeatAutoRestore is queued to
    /// run after the next scene load.
    /// </summary>
    public void DownloadRemoteProfile(Action<string> profileDownloadSucces, Action failAction)
    {
        if (IsProfileSyncFeaturesEnabled != true)
        {
            failAction();
            return;
        }
        SWIMLogger.Log("Download profile called by " + StackTraceUtility.ExtractStackTrace());
        GetPackagesAsk myProfileAsk = Swim.Social.SocialSDK.Instance.CreateAsk<GetPackagesAsk>();
        myProfileAsk.AccountIDs.Add(SocialSDK.Instance.AccountID);
        myProfileAsk.OnFinished += (Ask finished) =>
        {
            GetPackagesAsk ask = finished as GetPackagesAsk;
            if(ask.Result_Succeded) {
                bool foundMeInPackage = false;

                using(DataArray<SCPackageData> packagesCoppyy = ask.Result_Packages) {
                    for (int i = 0; i < packagesCoppyy.Length; i++)
                    {
                        using(SCPackageData package = packagesCoppyy.GetArrayElementCopy(i)) {
                            if (package.AccountId == SocialSDK.Instance.AccountID)
                            {
                                SWIMLogger.Log("Download profile success");
                                profileDownloadSucces(package.Package);
                                foundMeInPackage = true;


                                // Let's wait until start page is loaded compeletly
                                // to run auto-restore for elder cards
                                TransitionManager.Instance.ActionsToPerformAfterNextSceneLoad += () => {
                                    Utils.repeatAutoRestore();
                                };
                            }   
                        }
                    }       
                }
                if (!foundMeInPackage) {
                    SWIMLogger.Log("Download profile failed #1");
                    failAction();
                }
            } else {
                SWIMLogger.Log("Download profile failed #2");
                failAction();
            }
            
        };
        myProfileAsk.StartExecution();
    }

    /// <summary>
    /// fail runs immediately when sync is disabled; otherwise success or fail runs from the ask's
    /// OnFinished according to Result_Succeded.
    /// </summary>
    public void UploadProfileToRemote(string profileData, Action success, Action fail)
    {
        if (IsProfileSyncFeaturesEnabled != true)
        {
            fail();
            return;
        }

        SWIMLogger.Log("Upload profile to remote");
        //we have to obtain ask object first
        SendPackageStringAsk sendPackageAsk = Swim.Social.SocialSDK.Instance.CreateAsk<SendPackageStringAsk>();
        /// now we can set our information
        sendPackageAsk.PackageContents = profileData;
        /// we can subscribe to ask finished with lambda
        sendPackageAsk.OnFinished += (Ask finished) =>
        {
            SendPackageStringAsk ask = finished as SendPackageStringAsk;
            if(ask.Result_Succeded) {
                SWIMLogger.Log("Upload profile success");
                success();
            } else {
                SWIMLogger.Log("Upload profile fail");
                fail();
            }
        };
        /// and we can start the ask execution
        sendPackageAsk.StartExecution();
    }

    /// <summary>
    /// Returns local DateTime.Now until sync is enabled. Otherwise it adds the SDK's server seconds
    /// to the Unix epoch; for example, 86400 gives one day after the epoch. The result's Kind is
    /// Unspecified rather than Local.
    /// </summary>
    public DateTime GetCurrentServerTime()
    {
        if (IsProfileSyncFeaturesEnabled != true)
        {
            return DateTime.Now;
        }

        ulong currentServerTime = SocialSDK.GetServerTime(false);
        DateTime dateTime = new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(currentServerTime);
        return dateTime;
    }

    /// <summary>
    /// The fallback converts local time with the Facebook SDK utility. With sync on, this passes
    /// true to GetServerTime, whereas GetCurrentServerTime passes false.
    /// </summary>
    public long GetCurrentServerTimestamp()
    {
        if (IsProfileSyncFeaturesEnabled != true)
        {
            return Facebook.Unity.Utilities.TotalSeconds(DateTime.Now);
        }
        return (long) SocialSDK.GetServerTime(true);
    }

    /// <summary>
    /// Reports false whenever no SocialSDK instance exists, without asking the SDK.
    /// </summary>
    public bool IsCurrentServerTimeActual()
    {
        if (SocialSDK.Instance == null)
            return false;

        bool retValue = SocialSDK.IsTimeActual();

        return retValue;
    }

    /// <summary>
    /// Uploads the base64 player data only when sync is on, the current Facebook id is linked to
    /// the account, and more than a minute has passed since the last attempt. The timestamp is set
    /// when the upload starts, so calls at t=0s and t=30s send once, a call at t=61s sends again,
    /// and a failed upload still blocks retries for a minute.
    /// </summary>
    public void SyncProfile()
    {
        if (IsProfileSyncFeaturesEnabled != true)
            return;

        SWIMLogger.Log("Sync profile called by " + StackTraceUtility.ExtractStackTrace());
        if (IsFacebookPresent(GetFacebookID()))
        {
            // Set rate limit : only 1 time per minute is accepted
            if((DateTime.Now - lastProfileSentDateTime) > minTimeBetweenProfileSend) 
            {
                SWIMLog("SWIM: Synchronising profile ...");
                string @base64 = GameData.Instance.getPlayerDataAsBase64();
                UploadProfileToRemote(@base64, () =>
                {
                    SWIMLog("SWIM: Profile uploaded succesfully");
                }, () =>
                {
                    SWIMLog("SWIM: Profile upload failure");
                });
                lastProfileSentDateTime = DateTime.Now;
            }
            else
            {
                SWIMLog("SWIM: Profile send request too often. No profile is uploaded now.");
            }
        }
    }

    /// <summary>
    /// Crashlytics records the foreground or background state on every call, whether or not a fetch
    /// is requested.
    /// </summary>
    private void OnApplicationPause(bool paused) {
        if (!paused && (DateTime.Now - lastGetMessages) > minTimeBetweenGetMessages && SocialSDK.Instance != null && SocialSDK.Instance.IsCheckedIn) {
            RequestGetMessages();
        }

        CrashlyticsHelper.SetKeyValue("App_In_Background", paused);
        CrashlyticsHelper.Log(paused ? "User send app to background" : "User brings app to front");
    }

    /// <summary>
    /// Static entry point that only stamps the time and raises the flag; the fetch itself still
    /// waits for Update's check-in, server-time and countdown conditions.
    /// </summary>
    public static void RequestGetMessages() {
        lastGetMessages = DateTime.Now;
        needGetMessages = true;
    }

    /// <summary>
    /// A fetch needs a pending request, a checked-in SDK, actual server time and an expired
    /// countdown. Decrementing stops once the counter is at or below -1, so it never drifts far
    /// below zero.
    /// </summary>
    void Update() {
        if (needGetMessages && SocialSDK.Instance != null && SocialSDK.Instance.IsCheckedIn && SocialSDK.IsTimeActual() && getMessagesAntiFloodCounter < 0) {
            GetMessages();
        }

        if (getMessagesAntiFloodCounter > -1) {
            getMessagesAntiFloodCounter -= Time.unscaledDeltaTime;
        }
    }

    /// <summary>
    /// Does nothing, and leaves the countdown untouched, unless both SocialSDK and Deeplink
    /// instances exist. The 60-second countdown is set before sending, so both success and failure
    /// wait a minute before the next try.
    /// </summary>
    void GetMessages() {
        if (SocialSDK.Instance != null && Deeplink.Instance != null) {
            getMessagesAntiFloodCounter = 60;
            GetMessagesAsk gmask = SocialSDK.Instance.CreateAsk<GetMessagesAsk>();
            gmask.OnFinished += (Ask finished) => {
                if (gmask.Result_Succeded) {
                    needGetMessages = false;
                    GetMessagesAsk ask = finished as GetMessagesAsk;
                    // One slot per fetched message, in order; tournament-end slots are set to
                    // empty so the later loop skips them.
                    string[] messages = new string[ask.Result_Messages.Length];
                    SWIMLog("Received " + messages.Length + " messages from SWIM");

                    using(DataArray<SCMessage> messagesCoppy = ask.Result_Messages) {
                        for (int i = 0; i < messagesCoppy.Length; i++) {
                            using(SCMessage message = ask.Result_Messages.GetArrayElementCopy(i)) {
                                // Detect Tournaments end messages
                                if (message.Title == ControlTournamentEndTitle) {
                                    ParseTournamentEndMessage(message.Body);
                                    messages[i] = string.Empty;
                                } else {
                                    messages[i] = message.Body;
                                }
                            } // Ensure that copy is disposed after usage, so it will not leak, because those copies are not managed by C#
                        }
                    }
                    // Bodies are processed only after the server confirms deletion. If deletion
                    // fails, none are processed and the flag stays cleared, while tournament-end
                    // messages were already stored before deletion.
                    if (messages.Length > 0) {
                        DeleteMessagesAsk dmask = SocialSDK.Instance.CreateAsk<DeleteMessagesAsk>();
                        dmask.OnFinished += (Ask askFinished) => {
                            if (((DeleteMessagesAsk)askFinished).Result_Succeded) {
                                SWIMLog("Message deletion succeeded");
                                for (int i = 0; i < messages.Length; i++) {
                                    if (!String.IsNullOrEmpty(messages[i])) ProcessMessage(messages[i]);
                                }
                            } else {
                                SWIMLog("Failed to delete messages");
                            }
                        };
                        dmask.StartExecution();
                    }
                } else {
                    Debug.LogWarning("GetMessages Failed, next try after " + 60f + " s");
                }
            };
            gmask.StartExecution();
        }
    }

    /// <summary>
    /// Stores and saves the tournament result immediately, before the message deletion is
    /// confirmed.
    /// </summary>
    void ParseTournamentEndMessage(string mBody) {
        TournamentEndMessage msg = JsonUtility.FromJson<TournamentEndMessage>(mBody);
        GameData.Instance.AddTournamentEndMessage(msg);
        GameData.Instance.savePlayerData(); // in case we'll handle the message to show somewhere during the offline
    }

    /// <summary>
    /// A non-empty cmd is run as a deeplink command. Otherwise op decides: add-gold and
    /// add-diamonds build addcoins or addgems from prms.v (add-gold with v 250 runs "addcoins
    /// 250"), popup shows prms.text only when a MenuStateManager is in the scene, and any other op
    /// is ignored.
    /// </summary>
    void ProcessMessage(string message) {
        SWIMLog("Processing message: " + message);
        CmdMessage cmdMessage = JsonUtility.FromJson<CmdMessage>(message);
        string cmd = cmdMessage.cmd;

        SWIMLog("Command message parsed, cmd = " + (cmd ?? "[NULL]"));

        if (String.IsNullOrEmpty(cmd)) {
            SWIMLog("Entering standard message handling");
            StdMessage stdMessage = JsonUtility.FromJson<StdMessage>(message);
            if (stdMessage.op == "add-gold") {
                int gold = stdMessage.prms.v;
                Deeplink.Instance.execute("addcoins " + gold);

            } else if (stdMessage.op == "add-diamonds") {
                int diamonds = stdMessage.prms.v;
                Deeplink.Instance.execute("addgems " + diamonds);

            } else if (stdMessage.op == "popup") {
                MenuStateManager stateManager = GameObject.FindObjectOfType<MenuStateManager>();
                if (stateManager != null) {
                    string popupText = stdMessage.prms.text;
                    stateManager.PopupScreen.ShowPopup("INFO", popupText, "SWIMPOPUP", Localizer.text("OK"), string.Empty, null, null);
                }

            }

        } else {
            SWIMLog("Entering deeplink (special) message handling");
            Deeplink.Instance.execute(cmd);
        }
    }

    /// <summary>
    /// Null messages are dropped; every other message also refreshes the debug info, which does
    /// nothing when none is registered.
    /// </summary>
    void SWIMLog(string message) {
        if (message == null) {
            return;
        }

        SWIMLogger.Log(message);
        
        UpdateDebugInfo();
    }

    /// <summary>
    /// Moves each pending line into debugInfo.SWIMLog and, after each addition, trims the oldest
    /// entries down to MaxLogMessageCount, with a negative limit treated as zero. With a limit of 3
    /// and 5 pending lines, only the last 3 remain. It expects debugInfo to be non-null, as
    /// UpdateDebugInfo checks.
    /// </summary>
    void DumpTempLogs()
    {
        int tempLogMessagesCount = tempLog.Count;
        for (int i = 0; i < tempLogMessagesCount; i++)
        {
            debugInfo.SWIMLog.Add(tempLog.First());
            tempLog.RemoveAt(0);

            while (debugInfo.SWIMLog.Count > Math.Max(0, debugInfo.MaxLogMessageCount))
            {
                debugInfo.SWIMLog.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Optional debug view; null when unregistered, and the shown writes to it happen under a null
    /// check.
    /// </summary>
    SWIMDebugInfo debugInfo;

    public void RegisterDebugInfo(SWIMDebugInfo info)
    {
        debugInfo = info;
    }

    public void UnregisterDebugInfo()
    {
        debugInfo = null;
    }

    /// <summary>
    /// Copies live SDK state into the registered debug info and then flushes pending log lines; it
    /// reads SocialSDK.Instance directly, so the SDK is expected to exist while a debug info is
    /// registered.
    /// </summary>
    public void UpdateDebugInfo()
    {
        if (debugInfo != null) {
            debugInfo.AccountID = SocialSDK.Instance.AccountID;
            debugInfo.DeviceID = SocialSDK.Instance.DeviceID.ToString();
            debugInfo.ServerTime = GetCurrentServerTime();
            debugInfo.EnvironmentType = SWIMEnvironmentType;
            debugInfo.SWIMConnectionState = SocialSDK.Instance.ConnectionState.ToString();
            debugInfo.ServerAddress = SWIMSeverAddress;
            debugInfo.ServerPort = Port;
            debugInfo.UDID = SystemInfo.deviceUniqueIdentifier;
            DumpTempLogs();
        }
    }

    /// <summary>
    /// True only while the SDK exists and is connected or checked in.
    /// </summary>
    public static bool IsRuntimeCountryCodeAvailable() {
        bool isAvailable = SocialSDK.Instance != null 
            && (SocialSDK.Instance.ConnectionState == EConnectionState.Connected || SocialSDK.Instance.ConnectionState == EConnectionState.CheckedIn);

        return isAvailable;
    }

    public static string GetRuntimeCountryCode() {
        if (SocialSDK.Instance == null) return string.Empty;

        string retvalue = SocialSDK.Instance.CountryCode;

        return retvalue;
    }

    /// <summary>
    /// JSON shape of a tournament-end body; its field names must match the JSON keys for
    /// JsonUtility to fill them, and missing keys keep default values.
    /// </summary>
    [Serializable]
    public class TournamentEndMessage
    {
        public int tid;
        public string n;
        public int lid;
        public int sv;
        public int bp;
        public long ret;
        public TournamentCustomConfig tcfg;
    }

    [Serializable]
    public class TournamentCustomConfig
    {
        public int eventLevel;
        public string eventType;
    }
}
