/*
 * Full-screen debug overlay for testing ads, memory and scene reloads at runtime. Start disables
 * the scene's UI raycasters and joystick components so taps only reach this overlay, and EXIT
 * turns them back on before destroying the object. Each OnGUI pass draws two half-screen columns.
 * The left column shows the ad manager's state, with buttons to show ads, allocate and free
 * memory, and reload the scene. The right column switches ad environments, edits unit IDs in place
 * and shows the offer-wall status. Show counts and the start time are static, so they carry across
 * instances and scene reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class AdsDebugGUI : MonoBehaviour {
    public bool DisableExitButton;
    public bool ShowStats;

    string adLog = string.Empty;
    string result = "ad not shown yet";

    bool isTestAdsEnv = false;

    private static int interstitialShowCount;
    private static int rewardedShowCount;

    private List<MonoBehaviour> input = new List<MonoBehaviour>();

    // Perform initialization
    void Start() {
        // Keeps every disabled component so EXIT can re-enable exactly the same set.
        input = FindObjectsOfType<UnityEngine.UI.GraphicRaycaster>().Select(x => (MonoBehaviour)x).ToList();
        input.AddRange(FindObjectsOfType<JoystickHandler>());
        input.AddRange(FindObjectsOfType<JoystickPlacer>());
        input.ForEach(x => x.enabled = false);
        // Only the first instance sets this, so uptime counts from the first overlay opened, not
        // from the latest reload.
        if (startTime == DateTime.MinValue) {
            startTime = DateTime.Now;
        }
    }

    // Update is called once per frame
    void Update() { }

    // Draw a GUI Window
    void OnGUI() {
        // Alpha 0.9 black over the whole screen hides most of the game behind the overlay.
        GUI.color = new Color(0, 0, 0, 0.9f);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
        // Layout uses a virtual screen 400 units tall. For example, 1080 pixels high gives scale
        // 2.7, and a 1920-pixel width gives each column 1920/2/2.7 ≈ 355.6 units.
        var scale = Screen.height / 400f;
        GUI.matrix = Matrix4x4.Scale(Vector3.one * scale);
        GUI.color = Color.white;

        GUILayout.BeginArea(new Rect(0, 0, Screen.width / 2 / scale, Screen.height / scale));
        GUILayout.Label("ADS DEBUGGER");
        if (!DisableExitButton && GUILayout.Button("EXIT")) {
            input.ForEach(x => x.enabled = true);
            Destroy(gameObject);
        }

        if (AdvertisementManager.Instance == null) {
            if (GUILayout.Button("CREATE MANAGER")) {
                CreateMinimalAdsManager();
            }
        } else {
            // Refreshes the state text only on every tenth frame, keeping the cached log in
            // between.
            if (Time.frameCount % 10 == 0) {
                adLog = AdvertisementManager.Instance.LogAdvertisementSystemState(false);
            }

            GUILayout.TextArea(adLog ?? string.Empty);

            if (GUILayout.Button("Show Interstitial")) {
                AdvertisementManager.Instance.ShowInterstitial((bool success) => {
                    interstitialShowCount++;
                    result = (!success) ? "Interstitial NOT sucess" : "Interstitial success";
                    // Re-enables this component when the ad finishes, in case it was disabled
                    // while the ad was showing.
                    this.enabled = true;
                });
            }

            if (GUILayout.Button("Show Rewarded Video")) {
                AdvertisementManager.Instance.ShowRewardedVideo((bool success) => {
                    rewardedShowCount++;
                    result = (!success) ? "Not rewarded by video" : "Rewarded video rewarded";
                    this.enabled = true;
                });
            }

            GUILayout.Label("ADS Result: " + result);
        }

        if (GUILayout.Button("ALLOCATE 50MB JUNK")) {
            // 50 * 1024 * 1024 = 52428800 bytes, which reads back as exactly 50 in the total
            // below.
            byte[] bytes = new byte[50 * 1024 * 1024];
            junkAllocations.Add(bytes);
        }
        if (GUILayout.Button("RELEASE JUNK NOW")) {
            // Dropping the references first lets the forced collection reclaim the arrays right
            // away.
            junkAllocations.Clear();
            System.GC.Collect();
        }

        // Integer division truncates, so three allocations show as "150 MB".
        GUILayout.Label("Total junk: " + junkAllocations.Sum(x => x.Length) / oneMegabyte + " MB");

        if (GUILayout.Button("Quick Level Reload")) {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
        GUILayout.EndArea();

        GUILayout.BeginArea(new Rect(Screen.width / 2 / scale, 0, Screen.width / 2 / scale, Screen.height / scale));

        if (GUILayout.Button("Use Prod Env")) {
            AdvertisementManager.AndroidAppId = "YOUR_PROD_ANDROID_APP_ID";
            AdvertisementManager.AndroidRewardedUnitID = "YOUR_PROD_REWARDED_UNIT_ID";
            AdvertisementManager.AndroidInterstitialUnitID = "YOUR_PROD_INTERSTITIAL_UNIT_ID";
            if (AdvertisementManager.Instance != null) {
                AdvertisementManager.Instance.MobileAdsInitialize();
            }

            // This flag only tracks which button was pressed last; editing the text fields below
            // does not change it, and before any press it reads "Prod".
            isTestAdsEnv = false;
        }

        if (GUILayout.Button("Use Test Env")) {
            AdvertisementManager.AndroidAppId = "YOUR_TEST_ANDROID_APP_ID";
            AdvertisementManager.AndroidRewardedUnitID = "YOUR_TEST_REWARDED_UNIT_ID";
            AdvertisementManager.AndroidInterstitialUnitID = "YOUR_TEST_INTERSTITIAL_UNIT_ID";
            if (AdvertisementManager.Instance != null) {
                AdvertisementManager.Instance.MobileAdsInitialize();
            }

            isTestAdsEnv = true;
        }

        GUILayout.Label("Curr Env: " + (!isTestAdsEnv ? "Prod" : "Test"));

        GUILayout.Label("Rewarded Unit ID");
        // Each draw writes the field's text back, so edits take effect immediately without a
        // confirm step.
        AdvertisementManager.AndroidRewardedUnitID = GUILayout.TextField(AdvertisementManager.AndroidRewardedUnitID);

        GUILayout.Label("Interstitial Unit ID");
        AdvertisementManager.AndroidInterstitialUnitID = GUILayout.TextField(AdvertisementManager.AndroidInterstitialUnitID);

        GUILayout.Label("Test Device ID");
        // A null ID becomes an empty string after the first draw.
        AdvertisementManager.TestDeviceId = GUILayout.TextField(AdvertisementManager.TestDeviceId ?? string.Empty);

        GUILayout.Label("TapJoy: " + (AdvertisementManager.Instance == null || !AdvertisementManager.Instance.IsTapJoyConnected() ? "Not connected" : "Connected"));
        GUILayout.Label("TJ REW will be soon under AdMob");
        GUITapjoy("TJ OFW", AdvertisementManager.Instance != null ? AdvertisementManager.Instance.GetTapJoyOfferWall(false) : null);

        if (ShowStats) {
            var txt = GetStats();
            GUILayout.TextArea(txt ?? string.Empty);
        }

        GUILayout.EndArea();
    }

    private const int oneMegabyte = 1048576;

    private List<byte[]> junkAllocations = new List<byte[]>();

    /// <summary>
    /// Memory values are whole megabytes after truncating division; systemMemorySize is already in
    /// MB. Uptime is printed in the default TimeSpan format.
    /// </summary>
    string GetStats() {
        string result = string.Empty;
        result += string.Format("Device {0}\n", SystemInfo.deviceName + " " + SystemInfo.deviceModel);
        result += string.Format("Interstitials {0}\n", interstitialShowCount);
        result += string.Format("Rewarded videos {0}\n", rewardedShowCount);

        result += string.Format("Memory total alloc {0} MB\n", Profiler.GetTotalAllocatedMemory() / oneMegabyte);
        result += string.Format("Memory total reserved {0} MB\n", Profiler.GetTotalReservedMemory() / oneMegabyte);
        result += string.Format("Memory mono heap {0} MB\n", Profiler.GetMonoHeapSize() / oneMegabyte);
        result += string.Format("Memory mono used {0} MB\n", Profiler.GetMonoUsedSize() / oneMegabyte);
        result += string.Format("System Memory {0} MB\n", SystemInfo.systemMemorySize);
        result += string.Format("Uptime {0}", (DateTime.Now - startTime));
        return result;
    }

    /// <summary>
    /// Draws one row with the label and the object's status, or "NULL". Refill and Show appear only
    /// when the object exists. A reward reported by Show goes into result, which the left column
    /// displays only while a manager exists.
    /// </summary>
    void GUITapjoy(string label, AdvertisementManager.TapJoyObject tapJoyObject) {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label);
        GUILayout.Label(tapJoyObject != null ? tapJoyObject.Status : "NULL");
        if (tapJoyObject != null && GUILayout.Button("Refill")) {
            tapJoyObject.RefillContent();
        }
        if (tapJoyObject != null && GUILayout.Button("Show")) {
            tapJoyObject.Show(i => result = "Rewarded " + i, () => { });
        }
        GUILayout.EndHorizontal();
    }

    public static void CreateMinimalAdsManager() {
        // These delegates are set before AddComponent because AddComponent runs the new
        // component's Awake immediately. The connection check counts any reachability other than
        // NotReachable as online, and suspend and resume do nothing.
        AdvertisementManager.ConnectionCheckDelegate = () => { return Application.internetReachability != NetworkReachability.NotReachable; };
        AdvertisementManager.GameFlowSuspend = () => { };
        AdvertisementManager.GameFlowResume = () => { };

        var gobj = new GameObject("ADSManager");
        gobj.AddComponent<AdvertisementManager>();
    }

    private static DateTime startTime = DateTime.MinValue;
}
