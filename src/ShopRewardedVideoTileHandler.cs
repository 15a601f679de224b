/*
 * Runs a shop tile that grants free gems or free coins for watching a rewarded video, chosen by
 * IsFreeGems. The coin reward depends on player level through RewardsScalling, which OnEnable may
 * replace with remotely configured level and amount arrays; the gem reward is the ShopItem's gem
 * amount. A claim click checks a daily count kept in PlayerPrefs, shows the ad and sends
 * analytics, and on a rewarded close adds the currency, decrements the count and saves player
 * data. The timestamp and count properties map to the gem or coin fields of GameData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShopRewardedVideoTileHandler : MonoBehaviour
{
    public GameObject WatchAdText;
    public GameObject ClaimText;
    public GameObject TileFade;
    public Text NextFreeCurrencyTimerText;
    public Text CurrencyAmountText;
    public ShopItem ShopItem;
    public bool IsFreeGems;

    public static readonly long FreeCurrencyInterval = 300;

    public List<FreeCoinsRewardScalling> RewardsScalling;

    /// <summary>
    /// Cache used by getScallingIndex: the stored index is reused while the player level matches
    /// cachedPlayerLevel.
    /// </summary>
    private int cachedPlayerLevel;
    private int cachedRewardScallingIndex;


    /// <summary>
    /// Gets the free reward amount.
    /// </summary>
    protected int currencyAmount
    {
        get
        {
            Debug.Log("tavo--奖励数量下标是"+getScallingIndex()+"是否是免费钻石"+IsFreeGems+"长度"+RewardsScalling.Count+"金币数量"+this.ShopItem.CoinsAmount);
            // Gems come straight from the ShopItem; coins come from the scaling entry for the
            // player's level, falling back to 500 when the list is empty or the level is below the
            // first threshold (index -1).
            if (IsFreeGems)
                return (this.ShopItem.GemsAmount);
            else
            {
                if (RewardsScalling.Count > 0
                    && getScallingIndex() >= 0 && getScallingIndex() < RewardsScalling.Count)
                    return RewardsScalling[getScallingIndex()].CoinsAmount;
                else
                    return 500;
            }

        }
    }

    protected long freeCurrencyClaimTimestamp
    {
        get
        {
            // Each of these properties reads and writes the gem or coin variant of the same
            // GameData value, so one class serves both tiles.
            return IsFreeGems ? GameData.Instance.ShopFreeGemsClaimTimestamp : GameData.Instance.ShopFreeCoinsClaimTimestamp;
        }

        set
        {
            if (IsFreeGems)
                GameData.Instance.ShopFreeGemsClaimTimestamp = value;
            else
                GameData.Instance.ShopFreeCoinsClaimTimestamp = value;
        }
    }

    protected long rewardedVideoWatchTimestamp
    {
        get
        {
            return IsFreeGems ? GameData.Instance.ShopRewardedVideoGemsTimestamp : GameData.Instance.ShopRewardedVideoCoinsTimestamp;
        }
        set
        {
            if (IsFreeGems)
                GameData.Instance.ShopRewardedVideoGemsTimestamp = value;
            else
                GameData.Instance.ShopRewardedVideoCoinsTimestamp = value;
        }
    }

    protected int claimFreeRewardCount
    {
        get
        {
            return IsFreeGems ? GameData.Instance.ShopFreeGemsClaimedCount : GameData.Instance.ShopFreeCoinsClaimedCount;
        }

        set
        {
            if (IsFreeGems)
                GameData.Instance.ShopFreeGemsClaimedCount = value;
            else
                GameData.Instance.ShopFreeCoinsClaimedCount = value;
        }
    }

    private float originTime;
    private float nextTime;
    private float space = 2;

    protected virtual void Start()
    {
        // Coin text is written in OnEnable after the remote update; here only the gem amount is
        // shown, and the tile starts in the watch-ad state.
        if (IsFreeGems)
        {
            CurrencyAmountText.text = currencyAmount.ToString();
        }
        setStateWatchAd();
        Debug.Log("tavo--免费金币和钻石等待时间单位秒"+ShopRewardedVideoTileHandler.FreeCurrencyInterval+"是否免费钻石："+IsFreeGems);
    }

    private void OnEnable()
    {
        if (!IsFreeGems)
        {
            // Remote values are loaded before the index is read, so the label reflects them.
            updateVariables();
            if (RewardsScalling.Count > 0 && (getScallingIndex() >= 0) && getScallingIndex() < RewardsScalling.Count)
                CurrencyAmountText.text = RewardsScalling[getScallingIndex()].CoinsAmount.ToString();
        }
        else
            CurrencyAmountText.text = currencyAmount.ToString();
    }

    /// <summary>
    /// Returns the index of the last entry whose PioneerLevel is at most the player level, for a
    /// list sorted ascending. Example: thresholds [1, 5, 10] with level 7 stop at i = 2 (10 &gt; 7)
    /// and give 1; level 12 walks the whole list and returns 2; level 0 returns -1. Only the break
    /// path stores the cache, so a level past the last threshold is recomputed on each call.
    /// </summary>
    private int getScallingIndex()
    {
        int pl = GameData.Instance.getPlayerLevel();

        if (pl == cachedPlayerLevel)
            return cachedRewardScallingIndex;

        int idx = 0;

        for (int i = 0; i < RewardsScalling.Count; i++)
        {
            if (RewardsScalling[i].PioneerLevel > pl)
            {
                cachedPlayerLevel = pl;
                cachedRewardScallingIndex = idx - 1;
                break;
            }

            idx++;
        }

        return idx - 1;
    }

    /// <summary>
    /// Reads level thresholds and coin amounts from the remote "FreeCoins" resource, passing the
    /// current list's values as defaults; the list is rebuilt only when the level array is
    /// non-empty and both arrays have the same length, otherwise the previous entries stay.
    /// </summary>
    private void updateVariables()
    {
        // get values.
        var nextLvls = SWRVE.GetResourceAttributeArray<int>("FreeCoins", "PioneerLevel", RewardsScalling.Select(x => x.PioneerLevel).ToArray());
        var fc = SWRVE.GetResourceAttributeArray<int>("FreeCoins", "CoinsAmount", RewardsScalling.Select(x => x.CoinsAmount).ToArray());

        var count = nextLvls.Length;
        if (count != 0 && fc.Length == count)
        {
            RewardsScalling = new List<FreeCoinsRewardScalling>();

            for (var i = 0; i < count; i++)
            {
                RewardsScalling.Add(new FreeCoinsRewardScalling());
                RewardsScalling[i].PioneerLevel = nextLvls[i];
                RewardsScalling[i].CoinsAmount = fc[i];
            }
        }
    }

    public virtual void ClaimButtonClicked()
    {
        //判断是否次数用完，弹框
        if (IsFreeGems)
        {
            // Remaining daily claims live in the PlayerPrefs keys "GemsCount" and "GoldCount"; a
            // missing key reads as 0, so the claim is refused with a toast.
            if (PlayerPrefs.GetInt("GemsCount", 0)<=0)
            {
                toastText("今日免费宝石领取次数已达上限，请明日再来领取！！！");
                return;
            }
        }else
        {
            if (PlayerPrefs.GetInt("GoldCount", 0)<=0)
            {
                toastText("今日免费金币领取次数已达上限，请明日再来领取！！！");
                return;
            }
        }

        Debug.Log("tavo--ShopRewardedVideoTileHandler--ClaimButtonClicked:"+IsFreeGems+"免费钻石剩余次数"+PlayerPrefs.GetInt("GemsCount", 0)+"免费金币剩余次数："+PlayerPrefs.GetInt("GoldCount", 0));

        // An active fade marks the tile as blocked, so the click does nothing; it also does
        // nothing when no rewarded video is available.
        if (!TileFade.gameObject.activeSelf)
        {
            Debug.Log("tavo--ShopRewardedVideoTileHandler--ClaimButtonClicked3:"+IsFreeGems);
            if (AdvertisementManager.Instance.HasRewardedVideo())
            {
                SWRVE.EventBuilder mevent = new SWRVE.EventBuilder();
                mevent.AddParam("where", IsFreeGems ? "shopfreegems" : "shopfreecoins")
                    ;
                SWRVE.SendEvent("ads.rewardedShow", mevent);
                Dictionary<string, string> aEvent = new Dictionary<string, string>();
                aEvent.Add("where", IsFreeGems ? "shopfreegems" : "shopfreecoins");
                SelroVex.AppsFlyerIntegration.TrackEvent("ad_reward", aEvent);
                SelroVex.AppsFlyerIntegration.TrackEvent("ad_show", aEvent);
                // The callback flag tells whether the reward was earned; the close event is sent
                // either way, but currency and the decremented count are applied only when it is
                // true.
                AdvertisementManager.Instance.ShowRewardedVideo(result =>
                {
                    SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
                    eb.AddParam("where", IsFreeGems ? "shopfreegems" : "shopfreecoins")
                        .AddParam("rewarded", result ? 1 : 0)
                   ;
                    SWRVE.SendEvent("ads.rewardedClose", eb);

                    if (result)
                    {
                        if (IsFreeGems)
                        {
                            // currencyAmount is read when the video closes, so the reward uses the
                            // player level at that moment.
                            GameData.Instance.addGems(currencyAmount, "FreeGems", true);
                            PlayerPrefs.SetInt("GemsCount", PlayerPrefs.GetInt("GemsCount", 0) - 1);
                        }
                        else
                        {
                            GameData.Instance.addCoins(currencyAmount, "FreeCoins", true);
                            PlayerPrefs.SetInt("GoldCount", PlayerPrefs.GetInt("GoldCount", 0) - 1);
                        }

                        GameData.Instance.savePlayerData();
                    }
                });
            }
        }
    }

    /// <summary>
    /// The three state methods toggle the same three objects: watch-ad text only, claim text only,
    /// or the blocking fade only.
    /// </summary>
    void setStateWatchAd()
    {
        TileFade.SetActive(false);
        WatchAdText.SetActive(true);
        ClaimText.SetActive(false);
    }

    void setStateClaimForFree()
    {
        TileFade.SetActive(false);
        WatchAdText.SetActive(false);
        ClaimText.SetActive(true);
    }

    void setStateBlocked()
    {
        TileFade.SetActive(true);
        WatchAdText.SetActive(false);
        ClaimText.SetActive(false);
    }

    /// <summary>
    /// Shows a short Android toast through JNI; the toast is built and shown inside runOnUiThread
    /// because it must run on the activity's UI thread.
    /// </summary>
    private void toastText(object str)
    {
        AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaClass Toast = new AndroidJavaClass("android.widget.Toast");
        AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
        currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            AndroidJavaObject mtoast = Toast.CallStatic<AndroidJavaObject>("makeText", context, new AndroidJavaObject("java.lang.String", str.ToString()), Toast.GetStatic<int>("LENGTH_SHORT"));

            mtoast.Call("show");
        }));
    }
}
