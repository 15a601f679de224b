/*
 * Serves mobile ads and an offerwall for the game. One persistent MonoBehaviour initializes AdMob,
 * loads interstitials and rewarded videos, and freezes the game while an ad covers it by zeroing
 * the time scale and pausing audio; ad SDK callbacks then record their outcome in shared static
 * flags. Interstitials are shown through AdMob, while rewarded videos are requested through an
 * Android Java bridge that calls back into this object by name, guarded by a six-second real-time
 * lock. The nested TapJoyObject wraps one Tapjoy placement used for the offerwall, suspends and
 * resumes the game around it, and pays rewards from the change in the Coins balance reported by
 * Tapjoy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;
using TapjoyUnity;
using SelroVex;

/// <summary>
/// Acts as a singleton: the first instance is kept across scene loads and any later one destroys
/// itself in Awake, while most state is static and so outlives any single instance.
/// </summary>
public class AdvertisementManager : MonoBehaviour
{
	private const string videoFinished = "CLOSE_FINISHED";
	private const string videoAborted = "CLOSE_ABORTED";
	private const string videoError = "ERROR";

	/// <summary>
	/// Set by the first Awake; stays null until then, and TapJoyObject and the connectivity hooks
	/// dereference it through Instance.
	/// </summary>
	private static AdvertisementManager instance;
	private string debugAdText = string.Empty;
	/// <summary>
	/// Current AdMob interstitial, or null; GetAndLoadInterstitial destroys the old one, and the
	/// connectivity handler drops the reference so HasInterstitial reports false until a new ad is
	/// assigned.
	/// </summary>
	private static InterstitialAd interstitialAd = null;
	/// <summary>
	/// If this is null, the LoadAd call in GetAndLoadRewardedVideo throws inside its try and is
	/// only logged.
	/// </summary>
	private static RewardBasedVideoAd rewardBasedVideo;
	private Texture2D debugAdTexture;
	private bool showDebugAd;
	public static bool DebugAdMode = false;
	/// <summary>
	/// Callback stored by ShowInterstitial in debug mode so the debug overlay can report its
	/// result.
	/// </summary>
	private Action<bool> debugAdResult;
	private Action<bool> showRewardVideoResult;
	private Action<bool> showInterstitialResult;

	public static int NumberOfInterstitialsShownThisSession = 0;
	public static int NumberOfRewardedVideosShownThisSession = 0;

	private static bool forceLoadRewardedVideo = false;

	private float debugAdFade;
	/// <summary>
	/// Tri-state outcome of a rewarded video: null means none yet, true rewarded, false closed
	/// without reward. The first handler to run wins, so a Rewarded event followed by Closed leaves
	/// true, while Closed before Rewarded leaves false and no count is added.
	/// </summary>
	private static bool? rewardVideoResultToPass = null;
	/// <summary>
	/// Set when a rewarded video closes or is forced to fail, signalling that the outcome in
	/// rewardVideoResultToPass is final.
	/// </summary>
	private static bool adWasClosed = false;
	public static bool InterstitialSystemActive = true;
	[Header("Ad request settings")]
	public bool requestInterstitial = true;
	public bool requestRewardedVideo = true;
	/// <summary>
	/// Set by OnEnable when offline; the connectivity handler clears it and runs the deferred
	/// enable and start once the device is online again.
	/// </summary>
	private static bool NeedInternalEnableWhenOnline = false;
	private static bool WasEnabled = false;
	/// <summary>
	/// Time scale captured by SuspendGame and restored by ResumeGame.
	/// </summary>
	private static float previousTimeScale = 0f;
	private static bool previousAudioState = false;
	/// <summary>
	/// Guards SuspendGame against nesting so a second call cannot overwrite the saved time scale
	/// with 0.
	/// </summary>
	private static bool isSuspended = false;
	/// <summary>
	/// Set by the close handlers instead of resuming the game directly inside the ad callback.
	/// </summary>
	private static bool resumeActionQueued = false;
	/// <summary>
	/// Set when a rewarded video fails to load.
	/// </summary>
	private static bool loadRewardedAfterTwoSeconds = false;

	private static bool interstitialJustClosed = false;
	private static bool isPlayingRewardedVideo = false;
	/// <summary>
	/// Connectivity test used by HasInterstitial and LogAdvertisementSystemState with no null
	/// check; Awake installs a default only if none was assigned, so a replacement must be set
	/// before Awake runs.
	/// </summary>
	public static Func<bool> ConnectionCheckDelegate = null;
	public static Action SendVideoCancelledAnalyticsEvent = null;
	/// <summary>
	/// Optional hooks run after SuspendGame and ResumeGame have changed the time scale and audio.
	/// </summary>
	public static Action GameFlowSuspend = null;
	public static Action GameFlowResume = null;

	public static int RewardedFreqCapOverall = 20;

	public static bool RemoveInterstitials = false;

	/// <summary>
	/// Android IDs default to the production constants; MobileAdsInitialize chooses between
	/// AndroidAppId and TestAndAppId by DebugAdMode, not by useTestAdsEnviro.
	/// </summary>
	public static string AndroidRewardedUnitID = ProdAndRewardedUnitID;
	public static string AndroidInterstitialUnitID = ProdAndInterstitialUnitID;
	public static string IOSRewardedUnitID = "YOUR_ADMOB_IOS_REWARDED_UNIT_ID"; 
	public static string IOSInterstitialUnitID = "YOUR_ADMOB_IOS_INTERSTITIAL_UNIT_ID";

	public static string IOSAppId = ProdIOSAppId;
	public static string AndroidAppId = ProdAndAppId;

	public static bool useTestAdsEnviro = false;

	public const string TestIOSAppId = "YOUR_ADMOB_TEST_IOS_APP_ID";
	public const string TestIOSRewardedUnitID = "YOUR_ADMOB_TEST_IOS_REWARDED_UNIT_ID";
	public const string TestIOSInterstitialUnitID = "YOUR_ADMOB_TEST_IOS_INTERSTITIAL_UNIT_ID";
	public const string TestAndAppId = "YOUR_ADMOB_TEST_ANDROID_APP_ID";
	public const string TestAndRewardedUnitID = "YOUR_ADMOB_TEST_ANDROID_REWARDED_UNIT_ID";
	public const string TestAndInterstitialUnitID = "YOUR_ADMOB_TEST_ANDROID_INTERSTITIAL_UNIT_ID";

	public const string ProdIOSAppId = "YOUR_ADMOB_IOS_APP_ID";
	public static string ProdIOSRewardedUnitID = "YOUR_ADMOB_IOS_REWARDED_UNIT_ID";	//! PRODUCTION
	public static string ProdIOSInterstitialUnitID = "YOUR_ADMOB_IOS_INTERSTITIAL_UNIT_ID";	//! PRODUCTION
	public const string ProdAndAppId = "YOUR_ADMOB_ANDROID_APP_ID";
	public const string ProdAndRewardedUnitID = "YOUR_ADMOB_ANDROID_REWARDED_UNIT_ID";	//! PRODUCTION
	public const string ProdAndInterstitialUnitID = "YOUR_ADMOB_ANDROID_INTERSTITIAL_UNIT_ID";	//! PRODUCTION

	public static string TestDeviceId = "YOUR_TEST_DEVICE_ID";

	public static readonly string TapJoyRewardedVideo = "spacepioneer_rewardedvideo_android";
	public static readonly string TapJoyOfferwall = "spacepioneer_offerwall_android";

	
	/// <summary>
	/// One cached offerwall placement for the whole process, created lazily by GetTapJoyOfferWall.
	/// </summary>
	private static TapJoyObject offerwallTJObject = null;

	/// <summary>
	/// Set on a duplicate before DestroyImmediate, which runs OnDisable synchronously, so that
	/// destroying the duplicate does not clear the static WasEnabled of the surviving instance.
	/// </summary>
	private bool dontCallDisable;

	/// <summary>
	/// Rewritten on every scene load by OnSceneLoaded: true in the scene named MainMenu, false
	/// elsewhere; when true, suspension pauses only the audio.
	/// </summary>
	public static bool DontManipulateTimeScale = false;

	private static readonly string[] VungleAndroidRewardedPlacements = new string[] { "YOUR_VUNGLE_ANDROID_REWARDED_PLACEMENT" };
	private static readonly string[] VungleAndroidInterstitialPlacements = new string[] { "YOUR_VUNGLE_ANDROID_INTERSTITIAL_PLACEMENT" };
	private static readonly string[] VungleIOSRewardedPlacements = new string[] { "YOUR_VUNGLE_IOS_REWARDED_PLACEMENT" };
	private static readonly string[] VungleIOSInterstitialPlacements = new string[] { "YOUR_VUNGLE_IOS_INTERSTITIAL_PLACEMENT" };

	private static void LogInternal(string logMessage)
	{
	}

	/// <summary>
	/// Returns null before the first Awake has run.
	/// </summary>
	public static AdvertisementManager Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// Keeps the first instance and initializes ads once per process; a duplicate is destroyed and
	/// returns early so it never replaces the connection delegate or subscribes to scene loads a
	/// second time.
	/// </summary>
	private void Awake()
	{
		LogInternal("ADManager Awake");

		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (gameObject);

			MobileAdsInitialize();
		} else if (instance != this) {
			LogInternal ("ADManager: Destroying ADS Manager" + gameObject.GetInstanceID() + " because " + instance.gameObject.GetInstanceID() + " already exist");
			dontCallDisable = true;
			DestroyImmediate (gameObject);
			return;
		}

		if (ConnectionCheckDelegate == null) {
			ConnectionCheckDelegate = () => {
				return InternetConnectionManager.Instance.isConnected ();
			};
		}
			
		// Records the connectivity state at startup; this calls the delegate, so the connection
		// manager must already exist.
		lastOnlineState = ConnectionCheckDelegate();

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

	/// <summary>
	/// Only Android app IDs are used here, whichever platform is running; DebugAdMode picks the
	/// test ID.
	/// </summary>
	public void MobileAdsInitialize()
	{
        string appId = string.Empty;

        if (DebugAdMode)
        {
            LogInternal("ADManager: Initializing Test Enviro MobileAds on Android");
            appId = TestAndAppId;
        }
        else
        {
            LogInternal("ADManager: Initializing MobileAds on Android");
            appId = AndroidAppId;
        }

        MobileAds.Initialize (appId);

		CrashlyticsHelper.Log("AdMob Initialized");
		CrashlyticsHelper.SetKeyValue("AdMob_Initialized", true);
	}

	/// <summary>
	/// Acts only on a transition to online while no rewarded-video callback is pending, running the
	/// deferred enable, flagging a rewarded reload, dropping the interstitial and reconnecting
	/// Tapjoy. The this != null test relies on Unity's overloaded equality, which reports a
	/// destroyed component as null. Any exception is caught and logged so the notifier is not
	/// disturbed.
	/// </summary>
	public void NetworkNotifierOnOnConnectivityChanged(bool online)
	{
		try{
			if (this != null && this.gameObject != null && online && showRewardVideoResult == null) {
				// The reachability check adds a second condition on top of the notifier's online
				// flag before ads are retried.
				if (NeedInternalEnableWhenOnline && Application.internetReachability != NetworkReachability.NotReachable) {
					LogInternal ("ADManager: Internet comes back, triggering ads ...");
					NeedInternalEnableWhenOnline = false;
					InternalEnable ();
					InternalStart ();
				}

				// Requests a fresh rewarded video only when the current one is not already loaded.
				if (rewardBasedVideo != null && !rewardBasedVideo.IsLoaded()) {
					forceLoadRewardedVideo = true;
					LogInternal ("ADManager: Forcing reward based video to load, triggered by network change to online state.");
				}

				interstitialAd = null;

				LogInternal ("ADManager: Connecting back with TapJoy");

                if (!Tapjoy.IsConnected)
                {
                    Tapjoy.Connect();
                }

            }
        }
        catch(Exception e)
		{
			LogInternal(e.ToString());
		}
		
	}
		
	
	/// <summary>
	/// Idempotent while suspended. Example: timeScale 1 is saved and set to 0; a second call
	/// returns early, so ResumeGame later restores 1 rather than 0.
	/// </summary>
	void SuspendGame()
	{
		if (isSuspended) return;

		if (!DontManipulateTimeScale) {
			previousTimeScale = Time.timeScale;
			Time.timeScale = 0;
		}
		// Audio is paused even when the time scale is left alone, and its previous state is saved
		// so that ResumeGame keeps a pause that existed before.
		previousAudioState = AudioListener.pause;
		AudioListener.pause = true;
		isSuspended = true;

		if (GameFlowSuspend != null)
		{
			GameFlowSuspend();
		}
    }

	/// <summary>
	/// Restores whatever the last SuspendGame captured; the time scale is written back only if
	/// DontManipulateTimeScale is false at resume time.
	/// </summary>
	void ResumeGame()
	{
		if (!DontManipulateTimeScale) {
			Time.timeScale = previousTimeScale;
		}
		AudioListener.pause = previousAudioState;
		isSuspended = false;

		if (GameFlowResume != null)
		{
			GameFlowResume();
		}
	}
		
	/// <summary>
	/// Invoked by name through MonoBehaviour.Invoke from TapJoyObject; the answer arrives later
	/// through Tapjoy.OnGetCurrencyBalanceResponse.
	/// </summary>
	void TJGetCurrencyBalance()
	{
		LogInternal("ADManager TJGetCurrencyBalance() called");
		Tapjoy.GetCurrencyBalance();
	}

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "MainMenu")
        {
            DontManipulateTimeScale = true;

        }
		else
		{
			DontManipulateTimeScale = false;
		}
    }

    /// <summary>
    /// Skips loading unless WasEnabled is set; otherwise the connectivity handler may run
    /// InternalStart later.
    /// </summary>
    void Start()
	{
		if (!WasEnabled) {
			return;
		}

        InternalStart ();
    }

	/// <summary>
	/// Outside debug mode, clears the pending reload flag and requests a rewarded video; it is also
	/// reached from the connectivity handler.
	/// </summary>
	void InternalStart()
	{
        LogInternal("ADManager Start");

        if (!DebugAdMode) {
			forceLoadRewardedVideo = false;
			GetAndLoadRewardedVideo();
		}
	}

	/// <summary>
	/// Defers enabling while offline; NetworkNotifierOnOnConnectivityChanged completes it when the
	/// device reconnects.
	/// </summary>
	void OnEnable()
	{
		if (Application.internetReachability != NetworkReachability.NotReachable) {
			InternalEnable ();
		} else {
			NeedInternalEnableWhenOnline = true;
		}
	}

	void InternalEnable()
    {
    }

    /// <summary>
    /// Does nothing for a duplicate being destroyed or when nothing was enabled.
    /// </summary>
    void OnDisable()
    {
		if (!WasEnabled || dontCallDisable)
			return;

		LogInternal("ADManager OnDisable " + gameObject.GetInstanceID());

        WasEnabled = false;
    }

    private void HandleRewardBasedVideoLeftApplication(object sender, EventArgs e)
    {
        LogInternal("ADManager HandleRewardBasedVideoLeftApplication");
    }

    private void HandleRewardBasedVideoStarted(object sender, EventArgs e)
	{
		LogInternal("ADManager HandleRewardBasedVideoStarted");
	}

	/// <summary>
	/// Reports a rewarded view to AppsFlyer as soon as the video opens, before it is known whether
	/// a reward is earned.
	/// </summary>
	private void HandleRewardBasedVideoOpened(object sender, EventArgs e)
	{
		LogInternal("ADManager HandleRewardBasedVideoOpened");

		AppsFlyerIntegration.TrackEvent ("ad_view_reward", null);
	}

    private void HandleRewardBasedVideoLoaded(object sender, EventArgs e)
    {
        LogInternal("ADManager HandleRewardBasedVideoLoaded");

		CrashlyticsHelper.SetKeyValue("Rewarded_Video_Loaded", true);
		CrashlyticsHelper.Log("Rewarded video loaded and ready");
    }

    /// <summary>
    /// Defaults the outcome to false if no reward arrived first, marks the ad closed and queues
    /// both the resume and a reload of the next video.
    /// </summary>
    private void HandleRewardBasedVideoClosed(object sender, EventArgs e)
    {
		resumeActionQueued = true;

        LogInternal("ADManager HandleRewardBasedVideoClosed");

		if (rewardVideoResultToPass == null) {
			rewardVideoResultToPass = false;
		}

		adWasClosed = true;

		forceLoadRewardedVideo = true;

		CrashlyticsHelper.SetKeyValue("Watching_Rewarded_Video_Now", false);
    }

    /// <summary>
    /// Counts a rewarded view only when this event is the first outcome, so a repeated event or one
    /// after Closed adds nothing.
    /// </summary>
    private void HandleRewardBasedVideoRewarded(object sender, Reward e)
    {
		LogInternal("ADManager HandleRewardBasedVideoRewarded");

		if (rewardVideoResultToPass == null) {
			rewardVideoResultToPass = true;
			NumberOfRewardedVideosShownThisSession++;
		}

		CrashlyticsHelper.SetKeyValue("Watching_Rewarded_Video_Now", "false");
	}

	/// <summary>
	/// Static, so it only sets a shared retry flag and touches no instance state.
	/// </summary>
	private static void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs e)
	{
		LogInternal("ADManager HandleRewardBasedVideoFailedToLoad");

		loadRewardedAfterTwoSeconds = true;
	}

	/// <summary>
	/// Calls a method by name after a delay in real seconds, so the wait still ends while
	/// Time.timeScale is 0; the named method must exist on the holder.
	/// </summary>
	private static void InvokeAtUnscaledTime(MonoBehaviour coroutineHolder, string methodName, float delay)
	{
		coroutineHolder.StartCoroutine(UnscaledTimeRoutine(coroutineHolder, methodName, delay));
	}

	private static IEnumerator UnscaledTimeRoutine(MonoBehaviour methodOwner, string methodToInvoke, float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		methodOwner.Invoke(methodToInvoke, 0);
	}

	/// <summary>
	/// Tears down the previous interstitial, unsubscribing both handlers first so the destroyed ad
	/// cannot call back, then creates and loads a new one. The new ad is returned, not stored, so
	/// the caller must assign interstitialAd; on an exception the result is null and the field also
	/// stays null.
	/// </summary>
	InterstitialAd GetAndLoadInterstitial()
	{
		LogInternal ("ADManager: Interstitial video load called when game suspended " + isSuspended + " " + gameObject.GetInstanceID() + ": " + StackTraceUtility.ExtractStackTrace());

        // Uses the Android interstitial unit ID whatever the platform.
        string unitId = AndroidInterstitialUnitID;

        try {
			if (interstitialAd != null) {
				LogInternal ("ADManager Destroying InterstitialAd to get ready for next one");
				// ShowInterstitial adds OnAdClosed on each show, so it is removed here together
				// with OnAdLoaded.
				interstitialAd.OnAdClosed -= InterstitialAdOnOnAdClosed;
				interstitialAd.OnAdLoaded -= InterstitialOnOnAdLoaded;
				interstitialAd.Destroy ();
				interstitialAd = null;
			}

			InterstitialAd newInterstitialAd = new InterstitialAd (unitId);
			newInterstitialAd.OnAdLoaded += InterstitialOnOnAdLoaded;
            AdRequest request = CreateAdRequest();
			newInterstitialAd.LoadAd(request);
			return newInterstitialAd;
        }
		catch(Exception e)
		{
			LogInternal ("ADManager Error Interstitial.LoadAd()");
		}
		
		return null;
    }

	private void InterstitialOnOnAdLoaded(object sender, EventArgs e)
	{
		CrashlyticsHelper.SetKeyValue("Interstitial_Loaded", true);
		CrashlyticsHelper.Log("Interstitial loaded and ready");
		LogInternal ("ADManager InterstitialOnOnAdLoaded");
	}

	/// <summary>
	/// Loads into the shared rewardBasedVideo using the Android rewarded unit ID; failures are
	/// caught and logged, and load errors reported by the SDK come back through the failed-to-load
	/// handlers.
	/// </summary>
	void GetAndLoadRewardedVideo() {
		LogInternal ("ADManager: Rewarded video load called when game suspended " + isSuspended + " " + gameObject.GetInstanceID() + ": " + StackTraceUtility.ExtractStackTrace());

        string unitId = AndroidRewardedUnitID;
		LogInternal("ADManager LoadRewardedVideo " + gameObject.GetInstanceID());
        try {
			rewardBasedVideo.LoadAd(CreateAdRequest(), unitId);
		}
		catch(Exception e)
		{
			LogInternal ("ADManager Error RewardBasedVideo.LoadAd()");
		}
    }

	/// <summary>
	/// Builds an empty request, adding mediation extras only when some are supplied.
	/// </summary>
	AdRequest CreateAdRequest(GoogleMobileAds.Api.Mediation.MediationExtras extras = null)
	{
        AdRequest.Builder builder = new AdRequest.Builder();

        if (extras != null)
            builder.AddMediationExtras(extras);

        return builder.Build();
    }

    /// <summary>
    /// Logs a fallback text when the event args or their message are null.
    /// </summary>
    void RewardBasedVideoOnOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs adFailedToLoadEventArgs)
    {
        if(adFailedToLoadEventArgs == null)
        {
            LogInternal("AdManager: VIDEO ERROR");
            return;
        }

        string message = "AdManager: VIDEO: " + (adFailedToLoadEventArgs.Message ?? "Error unknown reason");
        LogInternal(message);
    }

    private static bool isMemoryWarningOn = false;
    private const int oneMegabyte = 1048576;
    /// <summary>
    /// 220 × 1,048,576 = 230,686,720 bytes, which fits easily in an int.
    /// </summary>
    private const int maxMemoryThresholdToLoadAds = 220 * oneMegabyte;
    /// <summary>
    /// Allows loading below the threshold and resets the warning. Example: at 250 MB allocated the
    /// first call logs a warning and returns false, later calls return false silently, and the
    /// first call back under 220 MB re-arms the warning.
    /// </summary>
    bool IsMemoryAvailableGuard()
    {
        if (Profiler.GetTotalAllocatedMemory() < maxMemoryThresholdToLoadAds)
        {
            isMemoryWarningOn = false;
            return true;
        }

        if (!isMemoryWarningOn)
        {
            LogInternal("ADManager WARNING! LOW MEMORY, AD LOADING ABORTED");
            isMemoryWarningOn = true;
        }

        return false;
    }

    void GenerateDebugAd()
    {

    }

    /// <summary>
    /// Outside debug mode the ad must exist, be loaded and the device be online; the null test
    /// comes before IsLoaded so a missing ad short-circuits safely. In debug mode only connectivity
    /// matters.
    /// </summary>
    public bool HasInterstitial()
    {

        return InterstitialSystemActive && !RemoveInterstitials && ((DebugAdMode && ConnectionCheckDelegate()) || (interstitialAd != null && interstitialAd.IsLoaded() && ConnectionCheckDelegate()));
    }

    /// <summary>
    /// Reports availability regardless of load state, which is also what
    /// LogAdvertisementSystemState prints under Has.
    /// </summary>
    public bool HasRewardedVideo()
    {
        return true;
    }

    private static bool rewardedVideoHandlersWereSet = false;
    private static bool lastOnlineState;

    public bool IsTapJoyConnected()
    {
        return Tapjoy.IsConnected;
    }

    /// <summary>
    /// Creates the placement on the first call only, so autoRefill takes effect only on that call
    /// and later values are ignored.
    /// </summary>
    public TapJoyObject GetTapJoyOfferWall(bool autoRefill)
    {
        if (offerwallTJObject == null)
        {
            offerwallTJObject = new TapJoyObject(TapJoyOfferwall, autoRefill);
        }

        return offerwallTJObject;
    }

	/// <summary>
	/// In debug mode, suspends the game and raises the debug overlay with the callback stored.
	/// Otherwise, a loaded ad is shown with the game suspended, and a missing one invokes the
	/// callback with false at once. For a real ad the callback is only stored here, and the close
	/// handler sets flags rather than invoking it.
	/// </summary>
	public void ShowInterstitial(Action<bool> result = null)
	{
        if (DebugAdMode)
        {
            SuspendGame();

            debugAdText = "THIS IS INTERSTITIAL";
            debugAdResult = result;
            NumberOfInterstitialsShownThisSession++;
            ShowDebugAd();
            return;
        }

        if (interstitialAd != null && interstitialAd.IsLoaded())
		{
			LogInternal ("ADManager starting to show interstitial " + gameObject.GetInstanceID());

			CrashlyticsHelper.Log("Interstitial video starts to show");
			CrashlyticsHelper.SetKeyValue("Interstitial_Count", NumberOfInterstitialsShownThisSession);

            interstitialJustClosed = false;
			showInterstitialResult = result;

			// Subscribed again on every show and removed in GetAndLoadInterstitial before the ad
			// is destroyed.
			interstitialAd.OnAdClosed += InterstitialAdOnOnAdClosed;

			SuspendGame();

			CrashlyticsHelper.SetKeyValue("Watching_Interstitial_Now", true);
			CrashlyticsHelper.Log("User started to watch interstitial video");

			try
			{
				interstitialAd.Show();
				// Counted only after Show returns without throwing.
				NumberOfInterstitialsShownThisSession++;
			}
			catch(Exception e)
			{
				LogInternal("ADManager Error InterstitialAd.Show()");
			}
		}
		else
		{
			if(result != null)
				result.Invoke(false);

			LogInternal ("AD: Interstitial not loaded.");
		}
	}

	
	/// <summary>
	/// Disables the first EventSystem found so UI underneath cannot take input while the debug ad
	/// is up.
	/// </summary>
	private void ShowDebugAd()
	{
		showDebugAd = true;

		EventSystem eventSystem = GameObject.FindObjectOfType<EventSystem> ();
		if (eventSystem != null) {
			eventSystem.enabled = false;
		}
	}

	/// <summary>
	/// Queues the resume and records the view for AppsFlyer instead of resuming the game directly
	/// from the SDK callback.
	/// </summary>
	private void InterstitialAdOnOnAdClosed(object sender, EventArgs eventArgs)
	{
		resumeActionQueued = true;

		interstitialJustClosed = true;

		AppsFlyerIntegration.TrackEvent ("ad_view_interstitial", null);

		CrashlyticsHelper.SetKeyValue("Watching_Interstitial_Now", false);
	}

	/// <summary>
	/// Both status lines are built and returned joined with CRLF whether or not they are logged; a
	/// fresh offline state gives "Interstitial: Has:False NOTNull:False Loaded:False
	/// Internet:Offline". The connection delegate must be set.
	/// </summary>
	public string LogAdvertisementSystemState(bool toOutputLog = false)
	{
		if (toOutputLog) {
			LogInternal ("============== AD SYSTEM STATUS ==========");
		}

        string interstitialStatus = string.Format("Interstitial: Has:{0} NOTNull:{1} Loaded:{2} Internet:{3}", HasInterstitial(), (interstitialAd != null), (interstitialAd != null) && (interstitialAd.IsLoaded()), ConnectionCheckDelegate() ? "Connected" : "Offline");

        if (toOutputLog) {
            LogInternal (interstitialStatus);
        }

        string rewardStatus = string.Format("Rewarded: Has:{0} NOTNull:{1} Loaded:{2} Internet:{3}", HasRewardedVideo(), (rewardBasedVideo != null), (rewardBasedVideo != null) && (rewardBasedVideo.IsLoaded()), ConnectionCheckDelegate() ? "Connected" : "Offline");

        if (toOutputLog) {
            LogInternal (rewardStatus);
        }

        return interstitialStatus + "\r\n" + rewardStatus;
    }

	private bool wasResourcesLoaded = false;
	/// <summary>
	/// Ignored while a previous request holds isWatchingVideo, and no callback fires then.
	/// Otherwise it stores the callback, starts a six-second real-time timer that frees the lock,
	/// and passes this GameObject's name and the method name watchVideoFinish to the Java bridge so
	/// the native side can answer. Example: a request at 0 s, a second at 3 s is dropped, a third
	/// at 7 s goes through.
	/// </summary>
	public void ShowRewardedVideo(Action<bool> result = null)
	{
        Debug.Log("devlog--AdvertisementManager--ShowRewardedVideo看视频--result(true);=="+ isWatchingVideo.ToString());
        if (!isWatchingVideo)
        {
            isWatchingVideo = true;
            watchResult = result;
            StartCoroutine(RefreshWatchVideoState());
            new AndroidJavaClass("org.roid.sharp.ILBridge").CallStatic("setVideoCompleteCallback", this.gameObject.name, "watchVideoFinish", "rewardId");
            MyAdvertisementManager.OnShowVideoAds();
        }
    }

	/// <summary>
	/// True only when the remote attribute, which defaults to false, enables it and the session
	/// count is 0.
	/// </summary>
	public bool InterstitialsDisabledForFirstSession()
	{
		return SWRVE.GetTierAndPlatformSpecificResourceAttribute<bool> ("AdsInterstitial", "DisableForFirstSession", false) && GameData.Instance.getSessionCount () == 0;
	}

	/// <summary>
	/// When focus returns and a reward is already recorded, a delayed check is scheduled.
	/// </summary>
	void OnApplicationFocus(bool focus)
	{
		LogInternal ("ADManager: OnApplicationFocus: " + focus);
		if (rewardVideoResultToPass == true && focus) {
			StartCoroutine (CheckAdSendCallback (1f));
		}
	}

	/// <summary>
	/// WaitForSeconds counts scaled time, so while SuspendGame holds timeScale at 0 this wait ends
	/// only after the time scale is restored. If no outcome exists yet and a video is playing, it
	/// forces a failed, closed result.
	/// </summary>
	IEnumerator CheckAdSendCallback(float delay)
	{
		yield return new WaitForSeconds (delay);
		if (rewardVideoResultToPass == null && isPlayingRewardedVideo) {
			LogInternal ("ADManager: Force Video fail");

			rewardVideoResultToPass = false;
			adWasClosed = true;
		}
	}

	/// <summary>
	/// Shows a short Android toast on the UI thread; the argument is converted with ToString, so it
	/// must not be null.
	/// </summary>
	private void toastText(object str)
	{
		AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaClass Toast = new AndroidJavaClass("android.widget.Toast");
		AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

		currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
			{
				AndroidJavaObject javaString = new AndroidJavaObject("java.lang.String", str.ToString());
				Toast.CallStatic<AndroidJavaObject>("makeText", context, javaString, Toast.GetStatic<int>("LENGTH_SHORT")).Call("show");
			}));
	}

	/// <summary>
	/// Lock that blocks repeated ShowRewardedVideo requests; watchVideoFinish and
	/// RefreshWatchVideoState both release it.
	/// </summary>
	private bool isWatchingVideo = false;
	public Action<bool> watchResult = null;

	/// <summary>
	/// Called by name from the Java bridge; acts only when a callback is stored, then releases the
	/// lock and reports success.
	/// </summary>
	private void watchVideoFinish()
	{
		if (watchResult!=null)
		{
            Debug.Log("devlog--AdvertisementManager--watchVideoFinish视频观看成功回调");
			isWatchingVideo = false;
            watchResult(true);
		}

	}

	/// <summary>
	/// Real-time wait, so the lock is released after six seconds even while the game is paused.
	/// </summary>
	IEnumerator RefreshWatchVideoState()
	{
		yield return new WaitForSecondsRealtime(6);
        Debug.Log("devlog--AdvertisementManager--RefreshWatchVideoState刷新看视频状态");
        isWatchingVideo = false;

	}
    /// <summary>
    /// Wraps one Tapjoy placement. The Tapjoy events are static and shared by every instance, so
    /// each handler first filters on the placement name, and the user ID and currency balances are
    /// also shared statically.
    /// </summary>
    public class TapJoyObject
    {
        private const string VirtualCurrencyName = "Coins";

        private string placementID;
        private bool autoRefillContent;
        private TJPlacement placement;
        private static bool isInitialized = false;
        /// <summary>
        /// Last known balance per currency; a currency missing from the map counts as 0, so the
        /// first response reports its whole balance as new. Example: a first answer of Coins 50
        /// gives a difference of 50.
        /// </summary>
        private static Dictionary<string, int> currencyBalance = new Dictionary<string, int>();
        /// <summary>
        /// One-shot: cleared before it is invoked so a later balance response cannot pay again.
        /// </summary>
        private Action<int> currentRewardingAction = null;
        private Action currentClosingAction = null;
        private string status = string.Empty;

        /// <summary>
        /// When the offerwall is disabled remotely, it returns before creating the placement; Show,
        /// RefillContent and IsContentAvailableToShow each check the same flag before touching the
        /// placement.
        /// </summary>
        public TapJoyObject(string placementID, bool autoRefillContent)
        {
            if (!IsEnabledBySWRVE)
            {
                isInitialized = true;
                return;
            }

            // Sets the Tapjoy user ID once per process, preferring the Swrve user ID and falling
            // back to the social account ID prefixed with SWIM; if neither is available it stays
            // uninitialized and the next constructor retries.
            if (!isInitialized)
            {
                LogInternal("ADManager TJ User ID Not set, setting ...");

                if (SwrveComponent.Instance != null && SwrveComponent.Instance.SDK != null && SwrveComponent.Instance.SDK.UserId != null)
                {
                    LogInternal("ADManager TJ Set user ID as SWRVE " + SwrveComponent.Instance.SDK.UserId);
                    Tapjoy.SetUserID(SwrveComponent.Instance.SDK.UserId);
                    isInitialized = true;
                }
                else if (Swim.Social.SocialSDK.Instance != null)
                {
                    LogInternal("ADManager TJ Set user ID as SWIM " + Swim.Social.SocialSDK.Instance.AccountID);
                    Tapjoy.SetUserID("SWIM" + Swim.Social.SocialSDK.Instance.AccountID);
                    isInitialized = true;
                }

                // The balance listener is attached once, and a first balance query is sent a
                // second later so it seeds the stored balances.
                if (isInitialized)
                {
                    Tapjoy.OnGetCurrencyBalanceResponse += new Tapjoy.OnGetCurrencyBalanceResponseHandler(TapjoyOnOnGetCurrencyBalanceResponse);
                    AdvertisementManager.Instance.Invoke("TJGetCurrencyBalance", 1);
                }
            }

            LogInternal("ADManager TJ Creating tapjoy object " + (placementID ?? "null"));
            this.placementID = placementID;
            this.autoRefillContent = autoRefillContent;
            this.placement = TJPlacement.CreatePlacement(placementID);

            LogInternal("ADManager TJ Created tapjoy object " + (placementID ?? "null") + ", registering callbacks...");

            // These static events gain handlers for every instance created, which is why each
            // handler compares placement names.
            TJPlacement.OnContentShow += new TJPlacement.OnContentShowHandler(TjPlacementOnOnContentShow);
            TJPlacement.OnContentDismiss += new TJPlacement.OnContentDismissHandler(TjPlacementOnOnContentDismiss);
            TJPlacement.OnContentReady += new TJPlacement.OnContentReadyHandler(TjPlacementOnOnContentReady);

            LogInternal("ADManager TJ Registered callbacks for " + (placementID ?? "null"));

            this.status = "Placement Created";

            if (autoRefillContent)
            {
                RefillContent();
            }
        }

        public string PlacementID
        {
            get { return placementID; }
        }

        public string Status
        {
            get { return status; }
        }

        private bool IsEnabledBySWRVE
        {
            get
            {
                return SWRVE.GetPlatformSpecificResourceAttribute<bool>("AdsOfferwall", "MenuActive", true);
            }
        }

        /// <summary>
        /// Stores the new balance and, for Coins only, passes a positive difference to the pending
        /// reward action. Example: stored 50, reported 80, so 30 is paid and the action is cleared;
        /// a difference of 0 or less keeps the action waiting for a later response.
        /// </summary>
        void TapjoyOnOnGetCurrencyBalanceResponse(string currencyName, int balance)
        {
            LogInternal("ADManager TJ TapjoyOnOnGetCurrencyBalanceResponse " + currencyName + " " + balance);
            if (!currencyBalance.ContainsKey(currencyName))
            {
                currencyBalance.Add(currencyName, 0);
            }
            int balanceDifference = balance - currencyBalance[currencyName];
            currencyBalance[currencyName] = balance;

            LogInternal("ADManager TJ Reward will be " + balanceDifference + " " + currencyName);
            LogInternal("ADManager TJ Balance will be " + balance + " " + currencyName);

            if (currencyName == VirtualCurrencyName)
            {
                if (currentRewardingAction != null && balanceDifference > 0)
                {
                    var rewardingAction = currentRewardingAction;
                    currentRewardingAction = null;
                    rewardingAction.Invoke(balanceDifference);

                    LogInternal("ADManager TJ Rewarded with " + balanceDifference + " " + currencyName);
                }
            }
            else
            {
                LogInternal("ADManager TJ Not rewarded because given " + currencyName + " != " + "Coins");
            }
        }

        void TjPlacementOnOnContentReady(TJPlacement placement)
        {
            LogInternal("ADManager TJ Content ready check " + placement.GetName() + " == " + this.placement.GetName());
            if (placement.GetName() != this.placement.GetName())
            {
                return;
            }
            this.status = "Content ready";
        }

        /// <summary>
        /// Resumes the game, refills if requested and runs the closing action once, then queries
        /// the balance at 1, 3.5 and 5 seconds so that a credit arriving late is still caught; only
        /// the first positive difference pays.
        /// </summary>
        void TjPlacementOnOnContentDismiss(TJPlacement placement)
        {
            LogInternal("ADManager TJ Content dismiss check " + placement.GetName() + " == " + this.placement.GetName());

            if (placement.GetName() != this.placement.GetName())
            {
                return;
            }
            this.status = "Content shown";

            AdvertisementManager.Instance.ResumeGame();

            if (autoRefillContent)
            {
                RefillContent();
            }

            if (currentClosingAction != null)
            {
                currentClosingAction.Invoke();
                currentClosingAction = null;
            }

            LogInternal("ADManager TJ Content dismissed " + placement.GetName());

            AdvertisementManager.Instance.Invoke("TJGetCurrencyBalance", 1);
            AdvertisementManager.Instance.Invoke("TJGetCurrencyBalance", 3.5f);
            AdvertisementManager.Instance.Invoke("TJGetCurrencyBalance", 5);

			CrashlyticsHelper.SetKeyValue("Watching_Offerwall_Now", false);
			CrashlyticsHelper.Log("User closed offerwall offer");
        }

		/// <summary>
		/// Suspends the game only for this instance's own placement.
		/// </summary>
		void TjPlacementOnOnContentShow(TJPlacement placement)
        {
            LogInternal("ADManager TJ Content show check " + placement.GetName() + " == " + this.placement.GetName());

            if (placement.GetName() != this.placement.GetName())
            {
                return;
            }

            this.status = "Showing";
            AdvertisementManager.Instance.SuspendGame();

            LogInternal("ADManager TJ Content showing " + placement.GetName());

			CrashlyticsHelper.SetKeyValue("Watching_Offerwall_Now", true);
			CrashlyticsHelper.Log("User started doing offerwall offer");
        }

		/// <summary>
		/// Returns false without storing either callback when the offerwall is disabled or no
		/// content is ready; otherwise it stores them and starts showing.
		/// </summary>
		public bool Show(Action<int> rewardingAction, Action closingAction)
        {
            if (!IsEnabledBySWRVE)
            {
                return false;
            }

            if (!IsContentAvailableToShow())
            {
                return false;
            }

            this.currentRewardingAction = rewardingAction;
            this.currentClosingAction = closingAction;
            this.status = "Begin to show";
            placement.ShowContent();

            return true;
        }

        public void RefillContent()
        {
            if (!IsEnabledBySWRVE)
            {
                return;
            }

            status = "Refill requested";
            placement.RequestContent();
        }

        /// <summary>
        /// Checks the remote flag first, so when the offerwall is disabled the placement, which may
        /// never have been created, is not touched.
        /// </summary>
        public bool IsContentAvailableToShow()
        {
            return IsEnabledBySWRVE && AdvertisementManager.Instance.IsTapJoyConnected() && placement.IsContentReady() ;
        }
    }
}
