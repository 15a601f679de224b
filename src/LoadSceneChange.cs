/*
 * Runs the loading screen: every frame it checks for a network connection, watches the SWIM
 * connection service for errors and waits until SWRVE and SWIM are both ready and the device
 * passes a memory check, then starts the starting scene asynchronously and disables itself. Start
 * keeps the screen awake, launches a short coroutine that forces a connection check, and records
 * the interstitial ad state. Either error path can show a blocking popup through popupHandler and
 * set the static holdOnLoading flag, which freezes all further progress. Static fields are shared
 * by every instance of this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class LoadSceneChange : MonoBehaviour
{
    /// <summary>
    /// Stays false for the first 0.2 real seconds, so isOnline reports offline until then even when
    /// the connection manager says it is connected.
    /// </summary>
    private bool connectionCheckDelayComplete = false;

    /// <summary>
    /// Counts only the frames in which SWRVE is not ready, and is reset only in Start, so short
    /// outages add up toward the 50-second limit.
    /// </summary>
    private float swrveResponseTime = 0f;
    private const float swrveResponseTimeOut = 50f;
    private bool requirementsCheckComplete = false;

    [SerializeField]
    private PopupHandler popupHandler;

    /// <summary>
    /// Static, so SocialManager.Init runs at most once even if this component is created again.
    /// </summary>
    private static bool socialManagerInitCalled = false;

    /// <summary>
    /// While true, Update skips both the SWIM error check and the readiness branch; only the retry
    /// button of the SWIM error popup clears it.
    /// </summary>
    private static bool holdOnLoading = false;

    /// <summary>
    /// Holds the interstitial ad state to restore when the scene loads, because an error popup
    /// turns interstitials off.
    /// </summary>
    private static bool interstitialStateToSetAfterLoad = false;
    /// <summary>
    /// Makes sure the state is saved only on the first error, so a second error does not save the
    /// already-false value.
    /// </summary>
    private static bool interstitialStateSet = false;

    protected virtual void Start()
    {
        // Keeps the device awake while loading may wait on slow servers.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        StartCoroutine(connectionCheckDelay());
        interstitialStateToSetAfterLoad = AdvertisementManager.InterstitialSystemActive;
        swrveResponseTime = 0f;
    }

    /// <summary>
    /// Counts seconds while SWIM exists but has no connection service; CheckSWIMErrors compares it
    /// against a fixed 5 seconds.
    /// </summary>
    private float swimResponseTime = 0f;
    private const float swimResponseTimeOut = 40f;
    protected virtual void Update()
    {
    	// 如果网络可用，检查客户满足哪些系统要求 （运行内存是否 >= 1.6GB）
        bool hasInternetConnection = isOnline();

        if(!holdOnLoading)
        {
    	    // Runs before the hold flag is read again below, so an error popup raised here blocks
    	    // loading in this same frame.
    	    CheckSWIMErrors();
        }
        
        if (hasInternetConnection && !holdOnLoading)
        {
        	// 检查 SWRVE（游戏平台） 连接
        	bool swrveConnection = checkSWRVEConnection();
            // 检查 SWIM 连接
            bool swimConnection = SWIMManager.Instance != null && SWIMManager.IsInitialized && SWIMManager.Instance.IsProfileSyncFeaturesEnabled.HasValue;
            // When profile sync is enabled, SWIM also needs an up-to-date server time; when it is
            // disabled, a known value is enough.
            if (swimConnection && SWIMManager.Instance.IsProfileSyncFeaturesEnabled == true)
            {
                swimConnection = SWIMManager.Instance.IsCurrentServerTimeActual();
            }

            // Reads the minimum memory from the SWRVE resource, defaulting to 1600, which the
            // Chinese comment above takes as about 1.6 GB.
            int requirementsMemory = SWRVE.GetResourceAttribute<int>("Requirements", "Memory", 1600);
            DeviceMemoryVerification.Instance.CheckMemoryRequirementsForUserDevice(requirementsMemory);
            if(!DeviceMemoryVerification.Instance.IsRequirementsMet)    // 如果客户的运行内存不足
            {
                if (!requirementsCheckComplete)
                {
                    requirementsCheckComplete = true;
                }
                // Returns every frame while the memory check fails, so the scene is never loaded
                // on such a device.
                return;
            }
            
            // 检查 SocialManager（游戏服务） 是否已在 Init 中？
            if (!socialManagerInitCalled)
            {
                socialManagerInitCalled = true;     // 已 Init 了
                SocialManager.Instance.Init();
            }
            
            // The steps below match the fallback in CheckSWIMErrors: set system time, send the
            // session start event, restore interstitials, load the scene and update trophy counts.
            if (swrveConnection && swimConnection)  // 如果 SWRVE 和 SWIM 都已连上
            {
                Utils.initializeSystemTime(false);

            	// 发送 Swrve 游戏启动事件
            	SWRVE.SendEvent("general.sessionStart", null);

                AdvertisementManager.InterstitialSystemActive = interstitialStateToSetAfterLoad;

                SceneManager.LoadSceneAsync(GameData.Instance.getStartingSceneName());     // 异步读取场景资源
                
                // 更新成功玩家人数
                TrophiesManager.UpdateTrophiesSuccessfulPlayersAmounts();

                // Stops Update so the scene load is not started again on the next frame.
                this.enabled = false;
            }
        }
    }

    /// <summary>
    /// Handles two cases: SWIM with no connection service, and a connection service that reports an
    /// error or maintenance.
    /// </summary>
    private void CheckSWIMErrors()
    {
        if (SWIMManager.Instance != null && SWIMManager.Instance.ConnectionService == null)
        {
            swimResponseTime += Time.deltaTime;

            // After more than 5 seconds without a connection service, and with no popup open,
            // loading goes ahead without waiting for SWIM.
            if (swimResponseTime > 5 && !popupHandler.gameObject.activeInHierarchy)
            {
                Debug.Log("devlog--LoadSceneChange--CheckSWIMErrors--服务器维护中1");

                Utils.initializeSystemTime(false);

                // 发送 Swrve 游戏启动事件
                SWRVE.SendEvent("general.sessionStart", null);

                AdvertisementManager.InterstitialSystemActive = interstitialStateToSetAfterLoad;

                SceneManager.LoadSceneAsync(GameData.Instance.getStartingSceneName());     // 异步读取场景资源

                // 更新成功玩家人数
                TrophiesManager.UpdateTrophiesSuccessfulPlayersAmounts();

                this.enabled = false;
            }
        }

        if (SWIMManager.Instance != null && SWIMManager.Instance.ConnectionService != null)
        {
            if (!String.IsNullOrEmpty(SWIMManager.Instance.ConnectionService.ServerErrorMessage) || SWIMManager.Instance.ConnectionService.ErrorIsMaitananceMessage)
            {
                // If the tutorial is not finished or a popup is already open, nothing happens and
                // the message is left in place, so it is checked again next frame.
                if (GameData.Instance.isTutorialCompleted() && !popupHandler.gameObject.activeInHierarchy)
                {
                    holdOnLoading = true;
                    if (!interstitialStateSet)
                    {
                        interstitialStateSet = true;
                        interstitialStateToSetAfterLoad = AdvertisementManager.InterstitialSystemActive;
                        AdvertisementManager.InterstitialSystemActive = false;
                    }
                    var ErrorReportingRef = popupHandler.GetComponent<ErrorReporting>();

                    if (SWIMManager.Instance.ConnectionService.ErrorIsMaitananceMessage)
                    {
                        Debug.Log("devlog--LoadSceneChange--CheckSWIMErrors--服务器维护中2");
                        string message = Localizer.text("SWRVE_MAINTENANCE");
                        if (!String.IsNullOrEmpty(SWIMManager.Instance.ConnectionService.ServerErrorMessage))
                        {
                            // A message from the server replaces the localized maintenance text.
                            message = SWIMManager.Instance.ConnectionService.ServerErrorMessage;
                        }

                        popupHandler.DisableAndroidBackButton();
                        // The maintenance popup offers only exit and report, so hold is never
                        // cleared on this path.
                        popupHandler.ShowPopup(Localizer.text("INFO"), message + "\n(error: 2.510.0)", "SWIM_MAITANANCE", Localizer.text("EXIT"), string.Empty, Localizer.text("REPORT_ISSUE"), null, false, true, false, () =>
                        {
                            Utils.ForceQuit();
                        }, null, () =>
                        {
                            ErrorReportingRef.ReportIssue("2.510.0", string.Empty);
                        });
                        // Keeps the popup open after a button click and hides its back button so
                        // the player cannot dismiss it.
                        popupHandler.AutoCloseOnButtonClick = false;
                        popupHandler.BackButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        // Maps the SDK state to a code, for example VersionTooOld gives "403.110"
                        // and the text "\n(error: 2.403.110)".
                        string ErrorCodeNumber = string.Empty;
                        string ErrorCode = "\n(error: 2.{0})";
                        if (SWIMManager.Instance.ConnectionService.GetSDKInstance().HasCriticalError)
                        {
                            if (SWIMManager.Instance.ConnectionService.GetSDKInstance().CurrentCriticalError == Swim.Social.EErrorType.VersionTooOld)
                            {
                                ErrorCodeNumber = "403.110";
                            }
                            else if (SWIMManager.Instance.ConnectionService.GetSDKInstance().CurrentCriticalError == Swim.Social.EErrorType.PlayerBanned)
                            {
                                ErrorCodeNumber = "403.90";
                            }
                            else if (SWIMManager.Instance.ConnectionService.GetSDKInstance().CurrentCriticalError == Swim.Social.EErrorType.Maintenance)
                            {
                                ErrorCodeNumber = "503.0";
                            }
                            else if (SWIMManager.Instance.ConnectionService.GetSDKInstance().ConnectionState < Swim.Social.EConnectionState.Connected)
                            {
                                ErrorCodeNumber = "100.0";
                            }
                        }
                        else
                        {
                            if (SWIMManager.Instance.ConnectionService.GetSDKInstance().ConnectionState < Swim.Social.EConnectionState.Connected)
                            {
                                ErrorCodeNumber = "100.0";
                            }
                        }

                        if (ErrorCodeNumber == string.Empty)
                        {
                            // With no code found, the format string becomes empty, so
                            // string.Format appends nothing to the server message.
                            ErrorCode = string.Empty;
                        }

                        popupHandler.DisableAndroidBackButton();
                        popupHandler.ShowPopup(Localizer.text("INFO"),
                            SWIMManager.Instance.ConnectionService.ServerErrorMessage + string.Format(ErrorCode, ErrorCodeNumber),
                            "SWIM_MAITANANCE", Localizer.text("SYS_NO_CONNECTION_RETRY"), Localizer.text("EXIT"), Localizer.text("REPORT_ISSUE"), null, false, true, false, () =>
                            {
                                // Retry clears the hold so the next frames check errors and
                                // readiness again while SWIM reconnects.
                                holdOnLoading = false;
                                SWIMManager.Instance.StartReconnect();
                            },
                            () =>
                            {
                                Utils.ForceQuit();
                            },
                            () =>
                            {
                                // With no code found this reports just "2.".
                                ErrorReportingRef.ReportIssue("2." + ErrorCodeNumber, string.Empty);
                            });
                        popupHandler.AutoCloseOnButtonClick = false;
                        popupHandler.BackButton.gameObject.SetActive(false);
                    }
                    // Clears the message so the same error is not shown again once the hold is
                    // lifted.
                    SWIMManager.Instance.ConnectionService.ServerErrorMessage = null;
                }
            }
        }
    }

    /// <summary>
    /// Returns true only while SWRVE is initialized with its resources downloaded and the 50-second
    /// limit has not been passed; past the limit it returns false for the rest of this component's
    /// life.
    /// </summary>
    private bool checkSWRVEConnection()
    {
        // 无 SWRVE 连接
        if (!Utils.isSwrveInitializedAndDownloadedResources())
        {
            swrveResponseTime += Time.deltaTime;
        }

        // SWRVE 无响应
        if (swrveResponseTime > swrveResponseTimeOut)    // 服务器维护中
        {
            // Set on every frame past the timeout, even when the popup is already showing.
            holdOnLoading = true;
            if (!popupHandler.gameObject.activeInHierarchy)
            {
                var ErrorReportingRef = popupHandler.GetComponent<ErrorReporting>();

                popupHandler.DisableAndroidBackButton();
                // A code of -1 means no specific SWRVE error, so the generic 1.503.0 is shown; a
                // code such as 404 would show "(error: 1.404.0)".
                if (SwrveComponent.Instance.SDK.LastSwrveErrorCode != -1)
                {
                    Debug.Log("devlog--LoadSceneChange--checkSWRVEConnection--服务器维护中3");
                    popupHandler.ShowPopup(Localizer.text("INFO"), Localizer.text("SWRVE_MAINTENANCE").ToUpper() + "\n(error: 1." + SwrveComponent.Instance.SDK.LastSwrveErrorCode + ".0)", "SWRVE_MAITANANCE", Localizer.text("EXIT"), string.Empty, Localizer.text("REPORT_ISSUE"), null, false, true, false, Utils.ForceQuit, null, () =>
                    {
                        ErrorReportingRef.ReportIssue("1." + SwrveComponent.Instance.SDK.LastSwrveErrorCode + ".0", SwrveComponent.Instance.SDK.LastSwrveErrorMessage);
                    });
                }
                else
                {
                    Debug.Log("devlog--LoadSceneChange--checkSWRVEConnection--服务器维护中4");
                    popupHandler.ShowPopup(Localizer.text("INFO"), Localizer.text("SWRVE_MAINTENANCE").ToUpper() + "\n(error: 1.503.0)", "SWRVE_MAITANANCE", Localizer.text("EXIT"), string.Empty, Localizer.text("REPORT_ISSUE"), null, false, true, false, Utils.ForceQuit, null, () =>
                    {
                        ErrorReportingRef.ReportIssue("1.503.0", string.Empty);
                    });
                }
                popupHandler.AutoCloseOnButtonClick = false;
                popupHandler.BackButton.gameObject.SetActive(false);
            }
        }
        return Utils.isSwrveInitializedAndDownloadedResources() && swrveResponseTime <= swrveResponseTimeOut;
    }

	/// <summary>
	/// 强制检测是否网络连接正常
	/// </summary>
	private IEnumerator connectionCheckDelay()
	{
		// Asks for an immediate connection check, then waits 0.2 seconds of real time, not
		// affected by Time.timeScale, before isOnline may report true.
		InternetConnectionManager.Instance.forceCheckConnection(0f);
		yield return new WaitForSecondsRealtime(0.2f);
		connectionCheckDelayComplete = true;
	}

	private bool isOnline()
	{
		// Both parts must hold, so isOnline stays false during the start-up delay.
		return InternetConnectionManager.Instance.isConnected() && connectionCheckDelayComplete;
	}

    public void ShowLowMemoryPopup()  
    {
        // Only writes a log line; no popup is shown by this method.
        Debug.Log("devlog--LoadSceneChange--ShowLowMemoryPopup--本游戏不支持设备");
    }
}
