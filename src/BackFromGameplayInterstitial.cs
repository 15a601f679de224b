/*
 * Shows an interstitial ad on the main menu after gameplay. Each frame, Update combines the
 * remote-config gates: the spot is enabled, the per-session cap is not reached, enough sessions or
 * tries have passed, and the run spacing matches. Once the config is loaded and a country code is
 * available, it shows the ad if all of these hold: RequestShow is set, the scene matches, the
 * tutorial is done, the level loaded under MaximumTimeToShow seconds ago, an ad is ready and the
 * user is not paying. Scene loads reset the timer, count main-menu tries and disable the component
 * outside the main menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CodeStage.AdvancedFPSCounter.CountersData;
using CodeStage.AdvancedFPSCounter;


public class BackFromGameplayInterstitial : MonoBehaviour
{
	/// <summary>
	/// Static request flag, set from outside this class. It is cleared once every display gate
	/// passes, even when the first-session check then skips the ad.
	/// </summary>
	public static bool RequestShow = false;
	public float MaximumTimeToShow = 1.0f;
	public string SceneToShowIn = "MainMenu";
	private int freqCapOverall = 10;

	private bool afterGameplayActive = true;
	private int afterGameplayFreqCap = 10;
	private int afterGameplayFirstSessionActivateAfter;
	private int afterGameplayActiveAfterSessions = 1;
	private int afterGameplayDisplayEachRuns = 1;

	private float scriptTimeSinceLevelLoad = 0.0f;

	/// <summary>
	/// Static, so it counts main-menu loads for the whole app run across instances. It feeds both
	/// the first-session gate and the every-Nth-run spacing.
	/// </summary>
	static int tryCount;
	private bool wasResourcesLoaded = false;

	void Start()
	{
		SceneManager.sceneLoaded += SceneManager_sceneLoaded;
		scriptTimeSinceLevelLoad = 0.0f;
	}

	void OnDestroy()
	{
		SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
	}

	private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode loadMode)
	{
		scriptTimeSinceLevelLoad = 0.0f;		//	if the level changed, reset the scriptTimeSinceLevelLoad

		if (scene.name == "MainMenu")
		{
			tryCount++;
			// Disabling the component outside the main menu stops Update there. The sceneLoaded
			// subscription still runs, so the component is re-enabled on the next main-menu load.
			enabled = true;
		}
		else
			enabled = false;
	}


	void Update()
	{
		scriptTimeSinceLevelLoad += Time.deltaTime;

		//is the interstitial enabled for this spot overall?
		bool combinedEnabled = afterGameplayActive;
		//	is the freq cap for this spot overhit?
		combinedEnabled = combinedEnabled && AdvertisementManager.NumberOfInterstitialsShownThisSession < afterGameplayFreqCap;
		//	have we gone through enough sessions?
		combinedEnabled = combinedEnabled && (GameData.Instance.getSessionCount() >= afterGameplayActiveAfterSessions || tryCount >= afterGameplayFirstSessionActivateAfter);
		//	do we have evenly spaced displays?
		combinedEnabled = combinedEnabled && tryCount % Mathf.Max (1, afterGameplayDisplayEachRuns) == 0;

		// The gates are computed every frame but only take effect once remote config has been read
		// and a country code exists. With AfterGameplayFirstSessionActivateAfter at its default of
		// 0, the tryCount clause is always true.
		if (wasResourcesLoaded && SWIMManager.IsRuntimeCountryCodeAvailable())
		{
			if (combinedEnabled)
			{
				if (RequestShow)
				{
					if (SceneManager.GetActiveScene().name == SceneToShowIn &&
						GameData.Instance.isTutorialCompleted() &&
						scriptTimeSinceLevelLoad < MaximumTimeToShow)
					{
						if (AdvertisementManager.Instance != null &&
							AdvertisementManager.Instance.HasInterstitial() &&
							!GameData.Instance.IsPayingUser())
						{
							RequestShow = false;
							if (AdvertisementManager.Instance.InterstitialsDisabledForFirstSession())
								return;

							SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
							eb.AddParam("where", "aftergameplay");
							SWRVE.SendEvent("ads.interstitialShow", eb);
							// The same event builder is captured for the close callback, so the
							// closed event carries the same "where" parameter.
							AdvertisementManager.Instance.ShowInterstitial( (x) => SWRVE.SendEvent("ads.interstitialClosed", eb) );
							var eventValues = new System.Collections.Generic.Dictionary<string, string>();
							eventValues.Add("where", "aftergameplay");
							SelroVex.AppsFlyerIntegration.TrackEvent("ad_interstitial", eventValues);
							SelroVex.AppsFlyerIntegration.TrackEvent("ad_show", eventValues);
						}
					}
				}
			}
		}

		// Runs at most once per instance, because wasResourcesLoaded latches true. It comes after
		// the show check, so the frame on which config loads still uses the field defaults and
		// cannot show an ad.
		if (!wasResourcesLoaded && SWIMManager.IsRuntimeCountryCodeAvailable() && Utils.isSwrveInitializedAndDownloadedResources())
		{
			wasResourcesLoaded = true;
			freqCapOverall = SWRVE.GetTierAndPlatformSpecificResourceAttribute<int>("AdsInterstitial", "FreqCapOverall", 5);
			afterGameplayActive = SWRVE.GetTierAndPlatformSpecificResourceAttribute<bool>("AdsInterstitial", "AfterGameplayActive", true);
			afterGameplayFreqCap = SWRVE.GetTierAndPlatformSpecificResourceAttribute<int>("AdsInterstitial", "AfterGameplayFreqCap", 5);
			afterGameplayActiveAfterSessions = SWRVE.GetTierAndPlatformSpecificResourceAttribute<int>("AdsInterstitial", "AfterGameplayActivateAfterSessions", 1);
			// A value of 0 or less is treated as 1 by the Mathf.Max in the spacing gate. For
			// example, 3 shows the ad on tries 3, 6 and 9.
			afterGameplayDisplayEachRuns = SWRVE.GetTierAndPlatformSpecificResourceAttribute<int>("AdsInterstitial", "AfterGameplayDisplayEachRuns", 1);
			afterGameplayFirstSessionActivateAfter = SWRVE.GetTierAndPlatformSpecificResourceAttribute<int>("AdsInterstitial", "AfterGameplayFirstSessionActivateAfter", 0);
		}
	}

}
