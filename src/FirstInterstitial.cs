/*
 * Shows one interstitial ad per app run in the menu scene, shortly after it loads. Each frame,
 * Update evaluates the remote-config gates: the spot is enabled, the overall session cap is not
 * reached, and enough sessions have passed. Once config is loaded and a country code is available,
 * it shows the ad if the scene matches, the tutorial is done, the level loaded under
 * MaximumTimeToShow seconds ago, an ad is ready, the user is not paying and the first-session
 * block is off.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CodeStage.AdvancedFPSCounter.CountersData;
using CodeStage.AdvancedFPSCounter;


public class FirstInterstitial : MonoBehaviour
{
	public float MaximumTimeToShow = 1.0f;
	public string SceneToShowIn = "MainMenu";
	private int freqCapOverall = 10;
	private int menuActiveAfterSessions;

	private bool menuActive = true;

	/// <summary>
	/// Static, so once the ad is shown no instance shows it again during the run. It is set only
	/// when the ad is actually shown, so a first-session block lets a later frame try again.
	/// </summary>
	private static bool interstitialShown = false;
	private bool wasResourcesLoaded = false;

	void Start()
	{
		SceneManager.sceneLoaded += SceneManager_sceneLoaded;
	}

	void OnDestroy()
	{
		SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
	}

	private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode loadMode)
	{
	}


	void Update()
	{
		//is the interstitial enabled for this spot overall?
		bool combinedEnabled = menuActive;
		//	is the freq cap for this spot overhit?
		combinedEnabled = combinedEnabled && AdvertisementManager.NumberOfInterstitialsShownThisSession < freqCapOverall;
		//	have we gone through enough sessions?
		combinedEnabled = combinedEnabled && GameData.Instance.getSessionCount() >= menuActiveAfterSessions;

		if (wasResourcesLoaded && SWIMManager.IsRuntimeCountryCodeAvailable())
		{
			if (combinedEnabled)
			{
				if (!interstitialShown)
				{
					// The time window uses Unity's Time.timeSinceLevelLoad, so it is measured from
					// the most recent scene load.
					if (SceneManager.GetActiveScene().name == SceneToShowIn &&
						GameData.Instance.isTutorialCompleted() &&
						Time.timeSinceLevelLoad < MaximumTimeToShow)
					{
						if (AdvertisementManager.Instance != null &&
							AdvertisementManager.Instance.HasInterstitial() &&
							!GameData.Instance.IsPayingUser())
						{
							if (!AdvertisementManager.Instance.InterstitialsDisabledForFirstSession())
							{
								interstitialShown = true;
								ShowInterstitial();
							}
						}
					}
				}
			}
		}

		// Latches once per instance and runs after the show check, so the frame on which config
		// loads still uses the defaults.
		if (!wasResourcesLoaded && SWIMManager.IsRuntimeCountryCodeAvailable() && Utils.isSwrveInitializedAndDownloadedResources())
		{
			wasResourcesLoaded = true;
			freqCapOverall = SWRVE.GetTierAndPlatformSpecificResourceAttribute<int>("AdsInterstitial", "FreqCapOverall", 5);
			menuActive = SWRVE.GetTierAndPlatformSpecificResourceAttribute<bool>("AdsInterstitial", "MenuActive", true);
			menuActiveAfterSessions = SWRVE.GetTierAndPlatformSpecificResourceAttribute<int>("AdsInterstitial", "MenuActiveAfterSessions", 1);
		}
	}

	private static void ShowInterstitial()
	{
		SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
		eb.AddParam("where", "menu");
		SWRVE.SendEvent("ads.interstitialShow", eb);
		// The same event builder is captured for the close callback, so the closed event carries
		// the same "where" parameter.
		AdvertisementManager.Instance.ShowInterstitial((x) => SWRVE.SendEvent("ads.interstitialClosed", eb));
		var eventValues = new System.Collections.Generic.Dictionary<string, string>();
		eventValues.Add("where", "menu");
		SelroVex.AppsFlyerIntegration.TrackEvent("ad_interstitial", eventValues);
		SelroVex.AppsFlyerIntegration.TrackEvent("ad_show", eventValues);
	}
}
