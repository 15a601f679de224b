/*
 * Drives one free-chest slot in the shop. On enable it reads a remote attribute and the tutorial
 * state to decide whether the slot needs a rewarded video. After the tutorial, a slot with no
 * video hides itself; otherwise it shows ready text and the ready material. A tap checks a
 * PlayerPrefs counter, then either plays a rewarded video or opens the chest directly. Opening
 * marks the slot's GameData entry as opened, lets FreeChestsHandler replace it, reports analytics
 * and trophy progress, and hands ChestConfig to the opening panel. The remaining private helpers
 * walk the transform hierarchy to log or activate objects.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FreeChest : MonoBehaviour
{
    /// <summary>
    /// Supplies the ready material, and its Refresh swaps this slot's data for a new chest after an
    /// open.
    /// </summary>
    public FreeChestsHandler FreeChestsHandler;

    public SkinnedMeshRenderer MeshRenderer;

    public Text TopText;
    public Text BottomText;

    /// <summary>
    /// Inspector default only; OnEnable overwrites it from the remote attribute WatchAdN, where N
    /// is SlotIndex + 1.
    /// </summary>
    public bool WatchAd = false;
    public Image WatchAdIcon;

    /// <summary>
    /// Index into GameData's free-chest list; FreeChestsHandler fills two slots, so this is 0 or 1.
    /// </summary>
    public int SlotIndex;
    [HideInInspector]
    public FreeChestData FreeChestData;

    [HideInInspector]
    public bool IsOpening;

    public TokenCurrencyChest ChestConfig;
    public ChestOpeningPanelHandler ChestOpeningPanel;

    /// <summary>
    /// Localized strings are cached once in Awake so appearance updates reuse them.
    /// </summary>
    private string _availableS;
    private string _readyS;
    private string _tapToOpenS;
    private string _watchAdS;

    private void Awake()
    {
        _availableS = Localizer.text("AVAILABLE_IN");
        _readyS = Localizer.text("READY_!");
        _tapToOpenS = Localizer.text("TAP_TO_OPEN");
        _watchAdS = Localizer.text("SHOP_WATCH_AD");
        TopText.gameObject.SetActive(false);
        // Both labels stay hidden until updateApperance fills and shows them.
        BottomText.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        Debug.Log("dbg--FreeChest--免费宝箱教程："+GameData.Instance.isTutorialCompleted());
        // The current WatchAd value is the fallback, so without a remote value the inspector
        // setting is kept; slot 0 reads WatchAd1.
        WatchAd = SWRVE.GetResourceAttribute("FreeChests", "WatchAd" + (SlotIndex + 1), WatchAd);
        if (!GameData.Instance.isTutorialCompleted()&& SlotIndex==0)//教程 第1个免费宝箱不显示视频
        {
            WatchAd = false;
        }
        if (GameData.Instance.isTutorialCompleted()&&!WatchAd)//教程结束后如果是false直接隐藏
        {
            // Both the scale is zeroed and the object is deactivated, but updateApperance and the
            // icon update below still run in this call.
            transform.localScale = Vector3.zero;
            gameObject.SetActive(false);
        }
        updateApperance();
        WatchAdIcon.gameObject.SetActive(WatchAd);
    }

    public void OnClick()
    {
        Debug.Log("dbg--FreeChest--是否是看视频:" + WatchAd+ "是否显示广告" + AdvertisementManager.Instance.HasInterstitial()+"剩余免费宝箱次数：" + UnityEngine.PlayerPrefs.GetInt("FreeChestCount", 0));
        // A missing FreeChestCount key reads as 0 and refuses the tap; only the video path below
        // decrements the counter.
        if (UnityEngine.PlayerPrefs.GetInt("FreeChestCount", 0) <= 0) {
            // Shows an Android toast saying the daily free-chest limit is reached.
            toastText("今日免费宝箱领取次数已达上限，请明天再来领取！！！");
            return;
        }
        if (WatchAd)
        {

            AdvertisementManager.Instance.ShowRewardedVideo((bool result) =>
            {
                SWRVE.EventBuilder closeEvent = new SWRVE.EventBuilder();
                closeEvent.AddParam("where", "shopFreeChests");
                closeEvent.AddParam("rewarded", (result ? 1 : 0));

                // Runs whether or not the video was rewarded, so an unrewarded close still uses up
                // one count.
                PlayerPrefs.SetInt("FreeChestCount", PlayerPrefs.GetInt("FreeChestCount", 0)-1);//播放完视频后领取宝箱次数减一

                SWRVE.SendEvent("ads.rewardedClose", closeEvent);
                // Only a rewarded result opens the chest.
                if (result)
                {
                    openChest();
                }
            });
        }
        else
        {
            openChest();
            MyAdvertisementManager.OnShowInnerAds(10);//领取免费宝箱时的插屏广告
        }
    }

    /// <summary>
    /// The slot is marked opened before Refresh, because Refresh only replaces entries whose
    /// isOpened is set and then saves and reschedules notifications.
    /// </summary>
    private void openChest()
    {
        Debug.Log("dbg--FreeChest--openChest打开宝箱");
        GameData.Instance.GetFreeChests()[SlotIndex].isOpened = true;
        FreeChestsHandler.Refresh();

        SWRVE.EventBuilder openEvent = new SWRVE.EventBuilder();
        openEvent.AddParam("index", SlotIndex);
        SWRVE.SendEvent("shop.openedFreeChest", openEvent);

        TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().CollectSomethingTrophies, 1, new System.Collections.Generic.Dictionary<string, string> { { "ITEM", "FREE_CHEST" } });

        // The chest list and free-chest flag are set before the panel is activated.
        ChestOpeningPanel.ChestsConfigs = new System.Collections.Generic.List<TokenCurrencyChest>(){ChestConfig};
        ChestOpeningPanel.isFreeChest = true;
        ChestOpeningPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hours come from TotalHours, so they are not capped at 24: 3725 s gives "01:02:05", and 90000
    /// s gives "25:00:00".
    /// </summary>
    private static string FormatCountDown(double time) {
        TimeSpan ts = TimeSpan.FromSeconds(time);
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
    }


    /// <summary>
    /// Uses Android JNI classes, so it works only in an Android player.
    /// </summary>
    private void toastText(object str)
    {
        AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        
        AndroidJavaClass Toast = new AndroidJavaClass("android.widget.Toast");
        AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

        // Android toasts must be built on the UI thread, so the work is posted with runOnUiThread.
        currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
            AndroidJavaObject strss = new AndroidJavaObject("java.lang.String", str.ToString());
            Toast.CallStatic<AndroidJavaObject>("makeText", context, strss, Toast.GetStatic<int>("LENGTH_SHORT"))
            .Call("show");
        }));
        
    }

    /// <summary>
    /// Always shows the ready state. The remaining-time call's result is not used, the bottom label
    /// depends on WatchAd, and the handler's ready material is applied.
    /// </summary>
    private void updateApperance()
    {
        FreeChestData.GetRemainingTime();
            TopText.text = _readyS;
            string bottomText = !WatchAd ? _tapToOpenS : _watchAdS;
            BottomText.text = bottomText;
            MeshRenderer.material = FreeChestsHandler.readyChestMaterial;
        TopText.gameObject.SetActive(true);
        BottomText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Prints the type of each component on obj itself, not on its children.
    /// </summary>
    public void ForeachAllComponent(Transform obj)
    {
        Component[] components = obj.GetComponents<Component>();

        for (int i = 0; i < components.Length; i++)
        {
            MonoBehaviour.print(obj.name + "对象的组件是：" + components[i].GetType());
        }
    }

    /// <summary>
    /// Recurses upward and logs each ancestor's name until it reaches the root.
    /// </summary>
    private void OnFindParent(Transform child)
    {
        if (child.transform.parent != null)
        {
            Debug.Log("find父对象是：" + child.transform.parent.name);
            OnFindParent(child.transform.parent);
        }
    }
    /// <summary>
    /// Depth-first: a child's whole subtree is logged and activated before that child itself is
    /// activated.
    /// </summary>
    private void OnShowChild(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Debug.Log("父对象的名字是" + parent.name + "子对象的名字是" + parent.GetChild(i).name);
            OnShowChild(parent.GetChild(i));
            parent.GetChild(i).gameObject.SetActive(true);
        }
    }
    //查看所有UItext组件的实例和父对象
    private void OnShowText(Transform parent)
    {
        // GetComponentsInChildren includes parent's own Text and, by default, only active objects.
        Text[] texts = parent.transform.GetComponentsInChildren<Text>();
        for (int i = 0; i < texts.Length; i++)
        {
            Debug.Log("字体父对象的名字是：" + texts[i].transform.parent.name + "字体的名字是：" + texts[i].transform.name + "字体是" + texts[i].text);
        }
    }
    //查看所有UIimage组件的实例和父对象
    private void OnShowImage(Transform parent)
    {
        Image[] images = parent.transform.GetComponentsInChildren<Image>();
        for (int i = 0; i < images.Length; i++)
        {
            // Images with no sprite are skipped.
            if (images[i].sprite != null)
            {
                Debug.Log("图片父对象的名字是：" + images[i].transform.parent.name + "图片的名字是：" + images[i].transform.name + "图片是" + images[i].sprite.name);
            }
        }
    }
}
