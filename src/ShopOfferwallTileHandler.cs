/*
 * Drives a shop tile that grants daily free coins and otherwise opens a TapJoy offerwall. Each
 * frame, Update picks one of three visual states from the last claim time stored in GameData and
 * from offerwall availability. ClaimButtonClicked repeats the same checks before acting: it either
 * grants coins scaled by player level or shows the wall and credits its reward. The level-to-coins
 * table starts from the inspector and is overwritten by remote arrays on enable and on each active
 * scene change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// One row of the reward table: players at or above PioneerLevel get CoinsAmount, and
/// getScallingIndex expects the rows in ascending level order.
/// </summary>
[System.Serializable]
public class FreeCoinsRewardScalling
{
    public int PioneerLevel;
    public int CoinsAmount;
}

public class ShopOfferwallTileHandler : MonoBehaviour
{
    public GameObject MoreText;
    public GameObject ClaimText;
    public GameObject FreeCoinsTimerFade;
    public Text FreeCoinsTimerText;
    public Text CurrencyAmountText;
    public List<FreeCoinsRewardScalling> RewardsScalling;

    // interval between currency claims
    public const long FreeCurrencyInterval = 24 * 3600;

    /// <summary>
    /// Cache for getScallingIndex; both fields start at 0, so a player at level 0 gets index 0
    /// without a scan.
    /// </summary>
    int cachedPlayerLevel = 0;
    int cachedRewardScallingIndex = 0;

    private void OnEnable()
    {
        // The table is refreshed first so the amount shown uses the remote values.
        updateVariables();
        //set currency count based on AB variables and pioneer level
        CurrencyAmountText.text = RewardsScalling[getScallingIndex()].CoinsAmount.ToString();
        SceneManager.activeSceneChanged += updateVariables;
    }

    /// <summary>
    /// The comparison is strictly greater, so at exactly 86400 seconds after the last claim the
    /// tile still shows the offerwall or the countdown.
    /// </summary>
    protected virtual void Update()
    {
        // if free coins can be claimed show the claim state
        if (Utils.getSystemTimestamp() > freeCurrencyClaimTimestamp + FreeCurrencyInterval)
            setStateClaimForFree();
        else if (canOfferWallBeShown())
            setStateOfferwall();
        else
            setStateWaitForMore();
    }

    /// <summary>
    /// The window is checked again here, so a click outside it grants nothing. Coins are added, and
    /// the timestamp and count updated, before a single save and then the analytics event.
    /// </summary>
    public void ClaimButtonClicked()
    {
        if (Utils.getSystemTimestamp() > freeCurrencyClaimTimestamp + FreeCurrencyInterval)
        {
            int amount = RewardsScalling[getScallingIndex()].CoinsAmount;
            GameData.Instance.addCoins(amount, "FreeCoins", true);
            freeCurrencyClaimTimestamp = Utils.getSystemTimestamp();
            claimFreeRewardCount += 1;
            GameData.Instance.savePlayerData();

            SWRVE.EventBuilder payload = new SWRVE.EventBuilder();
            payload.AddParam("amount", amount);
            SWRVE.SendEvent("shop.clickFreeCoins", payload);
        }
        else if (canOfferWallBeShown())
        {
            SWRVE.EventBuilder payload = new SWRVE.EventBuilder();
            payload.AddParam("where", "shopmorecoins");
            SWRVE.SendEvent("ads.offerwallShow", payload);

            AdvertisementManager.TapJoyObject tapJoy = AdvertisementManager.Instance.GetTapJoyOfferWall(true);
            // The first callback receives the coins earned on the wall and credits only positive
            // amounts; the second runs on close and only sends an event.
            tapJoy.Show((coins) =>
            {
                if (coins > 0)
                {
                    GameData.Instance.addCoins(coins, "FreeCoins", true);
                    GameData.Instance.savePlayerData();
                    SWRVE.EventBuilder payloadd = new SWRVE.EventBuilder();
                    payloadd.AddParam("rewarded", coins);
                    SWRVE.SendEvent("ads.offerwallRewarded", payloadd);
                }
            }, () =>
            {
                SWRVE.EventBuilder payloadd = new SWRVE.EventBuilder();
                payloadd.AddParam("where", "shopmorecoins");
                SWRVE.SendEvent("ads.offerwallClose", payloadd);
            });
        }

    }

    bool canOfferWallBeShown()
    {
        if (AdvertisementManager.Instance == null)
            return false;

        AdvertisementManager.TapJoyObject tapJoy = AdvertisementManager.Instance.GetTapJoyOfferWall(true);
        if (tapJoy != null && tapJoy.IsContentAvailableToShow())
        {
            // Non-paying users always qualify; paying users qualify only while the remote
            // ShowToPayingUser flag, which defaults to true, is set.
            if (!GameData.Instance.IsPayingUser() || SWRVE.GetPlatformSpecificResourceAttribute<bool>("AdsOfferwall", "ShowToPayingUser", true))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Forwards to GameData, so the claim time persists through savePlayerData.
    /// </summary>
    long freeCurrencyClaimTimestamp
    {
        get { return GameData.Instance.ShopFreeCoinsClaimTimestamp; }
        set { GameData.Instance.ShopFreeCoinsClaimTimestamp = value; }
    }

    int claimFreeRewardCount
    {
        get { return GameData.Instance.ShopFreeCoinsClaimedCount; }
        set { GameData.Instance.ShopFreeCoinsClaimedCount = value; }
    }

    void setStateClaimForFree()
    {
        MoreText.SetActive(false);
        ClaimText.SetActive(true);
        CurrencyAmountText.gameObject.SetActive(true);
        FreeCoinsTimerFade.SetActive(false);
    }

    void setStateOfferwall()
    {
        MoreText.SetActive(true);
        ClaimText.SetActive(false);
        CurrencyAmountText.gameObject.SetActive(false);
        FreeCoinsTimerFade.SetActive(false);
    }

    void setStateWaitForMore()
    {
        MoreText.SetActive(false);
        CurrencyAmountText.gameObject.SetActive(true);
        FreeCoinsTimerFade.SetActive(true);

        // Example: a claim 20 hours ago leaves 86400 - 72000 = 14400 seconds on the countdown.
        long secondsTillNextAvailability = FreeCurrencyInterval - (Utils.getSystemTimestamp() - freeCurrencyClaimTimestamp);
        FreeCoinsTimerText.text = Utils.timeInSecondsToHMS(secondsTillNextAvailability, false);
    }

    /// <summary>
    /// Counts the rows whose level the player reaches, stopping at the first higher row: levels [1,
    /// 5, 10] at level 7 count two and give index 1. The cache is written only when a higher row
    /// ends the loop, so a player past every row rescans on each call and gets the last index.
    /// </summary>
    int getScallingIndex()
    {
        int currentPlayerLevel = GameData.Instance.getPlayerLevel();

        if (currentPlayerLevel == cachedPlayerLevel)
            return cachedRewardScallingIndex;

        //find element scalling index based on current level
        int scallingIndex = 0;
        for (int i = 0; i < RewardsScalling.Count; i++)
        {
            if (RewardsScalling[i].PioneerLevel <= currentPlayerLevel)
            {
                scallingIndex++;
            }
            else
            {
                cachedPlayerLevel = currentPlayerLevel;
                // Subtracting one turns the count of reached entries into the index of the last
                // one; a level below the first entry takes the first.
                cachedRewardScallingIndex = Mathf.Max(scallingIndex - 1, 0);
                break;
            }
        }
        return Mathf.Max(scallingIndex - 1, 0);
    }

    void updateVariables()
    {
        int[] levels = (int[])SWRVE.GetResourceAttributeArray<int>("FreeCoins", "PioneerLevel", RewardsScalling.Select(x => x.PioneerLevel).ToArray());
        int[] amounts = (int[])SWRVE.GetResourceAttributeArray<int>("FreeCoins", "CoinsAmount", RewardsScalling.Select(x => x.CoinsAmount).ToArray());
        int length = levels.Length;
        // An empty or mismatched pair of remote arrays keeps the current table instead of building
        // a partial one.
        if (length != 0 && amounts.Length == length)
        {
            RewardsScalling = new List<FreeCoinsRewardScalling>();
            for (int i = 0; i < length; i++)
            {
                RewardsScalling.Add(new FreeCoinsRewardScalling());
                RewardsScalling[i].PioneerLevel = levels[i];
                RewardsScalling[i].CoinsAmount = amounts[i];
            }
        }
    }

    /// <summary>
    /// Matches the activeSceneChanged signature; both scene arguments are ignored.
    /// </summary>
    void updateVariables(Scene arg0, Scene arg1)
    {
        updateVariables();
    }
}
