/*
 * Shows the upgrade dialog for one skill and performs the upgrade. The player pays coins, or,
 * after a rewarded ad, either nothing or a reduced price. A panel opens it with SetSkill and
 * SetPanelToRefresh; refresh then fills the stat rows, price, XP gain and button states, and
 * Upgrade4AdButtonUpdate reads the remote settings that decide whether the ad offer shows. A
 * discount won from an ad is stored in GameData.Instance.SkillUpgradeDroppedPrice under the skill
 * id. It overrides the list price in refresh and UpgradeSkill, and is removed once the upgrade is
 * bought. After an upgrade, both the popup and its owning panel redraw and player data is saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillUpgradePopup : MonoBehaviour
{
    public Text HeaderText;

    public List<SkillUpgradeStatsHandler> SkillUpgradeStats;
    
    public Text UpgradeCostText;
    public Text XPAmountText;
    public GameObject XPUpgradeAmount;

    public GameObject MaxLevelSkillIndicator;

    public DisableableButton UpgradeButton;

    public DisableableButton Upgrade4AdButton;
    public Text Upgrade4AdButtonTextRef;

    private SkillCardHandler skillCard;
    public GameObject CardHolder;
    public GameObject SkillCardPrefab;

    public LevelUpRewardPanel LevelUpRewardPanel;

    private Skill skill;
    private SkillsPanelHandler panelToRefresh;

    /// <summary>
    /// Found once in Awake; it animates XP flying to the top bar after an upgrade. The
    /// TopBarHandler is read from the same GameObject.
    /// </summary>
    private XpToTopbarTransportHandler XpTransportHandler;

    // Upgrade for AD
    private int Upgrade4AdTresholdLevel = -1;
    private int Upgrade4AdPercentageDrop;
    /// <summary>
    /// Kept so that a second ad reward can stop a running price animation before starting a new
    /// one. Otherwise two coroutines would write the cost text at once.
    /// </summary>
    private Coroutine PriceDropRoutine;
    private TopBarHandler TopBarHandlerRef;

    public void Awake()
    {
        Debug.Log("tracer--SkillUpgradePopup--Awake");
        // One card instance is created per popup and reused for every skill it shows.
        GameObject card = Instantiate(this.SkillCardPrefab, this.CardHolder.transform, false);
        this.skillCard = card.GetComponent<SkillCardHandler>();
        XpTransportHandler = FindObjectOfType<XpToTopbarTransportHandler>();
        TopBarHandlerRef = XpTransportHandler.gameObject.GetComponent<TopBarHandler>();
        this.MaxLevelSkillIndicator.transform.Find("Text").GetComponent<Text>().text = "最大等级";
    }

    public void SetSkill(Skill skill)
    {
        // Redraws only when the skill changes. Reopening with the same skill relies on OnEnable to
        // call refresh.
        if (this.skill != skill)
        {
            this.skill = skill;
            this.skillCard.setSkill(skill);
            this.refresh();
        }
    }

    public void SetPanelToRefresh(SkillsPanelHandler panelToRefresh)
    {
        if (this.panelToRefresh != panelToRefresh)
        {
            this.panelToRefresh = panelToRefresh;
        }
    }

    private void refresh()
    {
        this.HeaderText.text = this.skill.GetName();

        var upgrades = this.skill.GetSkillUpgrades();

        // Rows beyond the skill's upgrade count are hidden. Upgrades beyond the number of rows are
        // not shown.
        for (int i = 0; i < this.SkillUpgradeStats.Count; i++)
        {
            this.SkillUpgradeStats[i].gameObject.SetActive(upgrades.Count > i);

            if (upgrades.Count > i) 
            {
                this.SkillUpgradeStats[i].SetSkillUpgrade(
                    this.skill,
                    upgrades[i].UpgradeType
                    );
            }
        }

        PriceListSpecs currentPrices = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(this.skill.UpgradePrices);

        int skillLevel = GameData.Instance.getSkillLevel(this.skill.Id);
        // XP is looked up at the current, pre-upgrade level. UpgradeSkill grants the same amount
        // by querying the new level minus one.
        int xpAmount = currentPrices.getXpGain(GameData.Instance.getSkillLevel(this.skill.Id));
        int upgradePrice = currentPrices.getPriceAtLevel(skillLevel);

        int droppedPrice = -1;
        // A stored ad discount replaces the list price for display. The same override is applied
        // again when the upgrade is paid.
        if (GameData.Instance.SkillUpgradeDroppedPrice.TryGetValue(skill.Id, out droppedPrice))
        {
            upgradePrice = droppedPrice;
        }

        this.UpgradeCostText.text = string.Format(Localizer.text("UPGRADE_FOR"), upgradePrice);
        this.XPAmountText.text = string.Format("+{0}<size=26> {1}</size>", xpAmount, Localizer.text("XP_SUFFIX"));
        
        bool canUpgrade = this.skill.CanSkillBeUpgraded();
        bool isSkillMaxLvl = skill.IsMaxLevel();

        this.UpgradeButton.gameObject.SetActive(!isSkillMaxLvl);
        XPUpgradeAmount.SetActive(!isSkillMaxLvl);
        this.MaxLevelSkillIndicator.SetActive(isSkillMaxLvl);

        // At max level the upgrade button is hidden, so its enabled state is only updated while it
        // is visible.
        if (!isSkillMaxLvl)
            UpgradeButton.SetState(canUpgrade);

        // Sets the preview XP the top bar shows for this upgrade, or clears it when the skill
        // can't be upgraded now.
        if (canUpgrade)
        {
            GameData.Instance.setTopBarUpgradedXp(xpAmount);
        }
        else
        {
            GameData.Instance.setTopBarUpgradedXp(0);
        }

        Upgrade4AdButtonUpdate(skillLevel, canUpgrade, isSkillMaxLvl);
        this.skillCard.Refresh();
    }

    /// <summary>
    /// Decides whether the watch-ad button shows and what it says, based on remote flags keyed by
    /// the price list's rarity.
    /// </summary>
    private void Upgrade4AdButtonUpdate(int currentSkillLevel, bool canUpgrade, bool isSkillMaxLvl)
    {
        PriceListSpecs currentPrices = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(this.skill.UpgradePrices);

        string priceNameBuilder = string.Empty;

        // Each price list id maps to a suffix for the remote keys. Any other id leaves the suffix
        // empty, so the keys end in "_".
        switch (currentPrices.id)
        {
            case PriceListIds.LIST_PRICE_COMMON:
                priceNameBuilder += "COMMON";
                break;
            case PriceListIds.LIST_PRICE_RARE:
                priceNameBuilder += "RARE";
                break;
            case PriceListIds.LIST_PRICE_EPIC:
                priceNameBuilder += "EPIC";
                break;
            case PriceListIds.LIST_PRICE_GALACTIC:
                priceNameBuilder += "GALACTIC";
                break;
        }

        bool upgrade4AdEnabled = SWRVE.GetPlatformSpecificResourceAttribute<bool>("AdsRewardedVideos", "Upgrade4AdEnabled", false);
        // The defaults of -1 and 0 both fail the active4ad test below. If no remote value is
        // found, the ad offer stays hidden.
        this.Upgrade4AdTresholdLevel = SWRVE.GetPlatformSpecificResourceAttribute<int>("AdsRewardedVideos", "Upgrade4AdTresholdLevel_" + priceNameBuilder, -1);
        this.Upgrade4AdPercentageDrop = SWRVE.GetPlatformSpecificResourceAttribute<int>("AdsRewardedVideos", "Upgrade4AdPercentage_" + priceNameBuilder, 0);

        // Every condition must hold: tutorial done, an ad manager present with a rewarded video
        // ready, the feature enabled, a threshold set, a positive percentage, and an upgrade that
        // is possible and not at max level.
        bool active4ad = GameData.Instance.isTutorialCompleted() && AdvertisementManager.Instance != null && upgrade4AdEnabled &&
            this.Upgrade4AdTresholdLevel > -1 && this.Upgrade4AdPercentageDrop > 0 && AdvertisementManager.Instance.HasRewardedVideo() && canUpgrade && !isSkillMaxLvl;

        if (active4ad)
        {
            int id = -1;

            // A skill already holding a dropped price gets no second ad offer until the upgrade is
            // bought and the stored price is removed.
            if (!GameData.Instance.SkillUpgradeDroppedPrice.TryGetValue(skill.Id, out id)) //Only when no dropped price is stored yet for this skill id.
            {
                // Levels below the threshold get a free upgrade. For example, with a threshold of
                // 3, levels 0, 1 and 2 show the free text and level 3 onward shows the percentage
                // off.
                if (currentSkillLevel <= this.Upgrade4AdTresholdLevel - 1)
                {
                    this.Upgrade4AdButtonTextRef.text = Localizer.text("FREE_UPGRADE");
                }
                else 
                {
                    this.Upgrade4AdButtonTextRef.text = string.Format(Localizer.text("X_PRICE_OFF"), this.Upgrade4AdPercentageDrop);
                }

                this.Upgrade4AdButton.gameObject.SetActive(true);
            }
            else
            {
                this.Upgrade4AdButton.gameObject.SetActive(false);
            }
        }
        else
        {
            this.Upgrade4AdButton.gameObject.SetActive(false);    
        }

        // Re-enables the coin upgrade button, which Upgrade4AdButtonClicked disables while an ad
        // plays.
        this.UpgradeButton.GetComponent<DelayedButton>().interactable = true;
    }

    /// <summary>
    /// Plays a rewarded video, then reports it to analytics and applies the reward. Nothing happens
    /// if no ad manager or video is available.
    /// </summary>
    public void Upgrade4AdButtonClicked()
    {
        if ((AdvertisementManager.Instance != null) && AdvertisementManager.Instance.HasRewardedVideo())
        {
            // Blocks a coin purchase while the ad is on screen. Every path through the callback
            // turns the button back on.
            this.UpgradeButton.GetComponent<DelayedButton>().interactable = false;

            AdvertisementManager.Instance.ShowRewardedVideo((success) =>
            {
                SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();

                string watchedADPlace = "SkillUpgradePopup";

                // The analytics placement name depends on the skill category. Categories other
                // than the three checked keep the generic name.
                if (this.skill.Category == GameData.Instance.getSkills().WeaponSkill)
                {
                    watchedADPlace = "WeaponSkillUpgradePopup";
                }
                else if (this.skill.Category == GameData.Instance.getSkills().ActiveSkill)
                {
                    watchedADPlace = "GearSkillUpgradePopup";
                }
                else if (this.skill.Category == GameData.Instance.getSkills().PassiveSkill)
                {
                    watchedADPlace = "SkillsSkillUpgradePopup";
                }

                eventBuilder.AddParam("where", watchedADPlace);
                // The close event is sent whether or not the video was watched in full. The
                // success flag is recorded as 1 or 0.
                eventBuilder.AddParam("rewarded", success ? 1 : 0);

                SWRVE.SendEvent("ads.rewardedClose", eventBuilder);

                Dictionary<string, string> afIds = new Dictionary<string, string>();
                afIds.Add("where", watchedADPlace);

                SelroVex.AppsFlyerIntegration.TrackEvent("ad_reward", afIds);
                SelroVex.AppsFlyerIntegration.TrackEvent("ad_show", afIds);

                if (success)
                {
                    int skillLevel = GameData.Instance.getSkillLevel(this.skill.Id);

                    // The level is read again here, and the threshold held in the field is used,
                    // so the free/discount choice matches the text set by the last
                    // Upgrade4AdButtonUpdate.
                    if (skillLevel <= this.Upgrade4AdTresholdLevel - 1)
                    {
                        // A free upgrade goes through the normal purchase path with the price
                        // forced to 0.
                        this.UpgradeSkill(true);
                    }
                    else 
                    {
                        this.Upgrade4AdButton.gameObject.SetActive(false);

                        int currentPrice = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(this.skill.UpgradePrices).getPriceAtLevel(skillLevel);

                        int droppedPrice = -1;
                        if (GameData.Instance.SkillUpgradeDroppedPrice.TryGetValue(skill.Id, out droppedPrice))
                        {
                            currentPrice = droppedPrice;
                        }

                        // Integer math truncates the discount. At 20%, a price of 1000 drops to
                        // 1000 - 200000/100 = 800, and a price of 999 drops to 999 - 19980/100 =
                        // 999 - 199 = 800.
                        int dropPrice = currentPrice - ((currentPrice * this.Upgrade4AdPercentageDrop) / 100);

                        // Stored by skill id so the lower price persists across refreshes until
                        // the upgrade is bought.
                        GameData.Instance.SkillUpgradeDroppedPrice[this.skill.Id] = dropPrice;

                        if(this.PriceDropRoutine != null)
                        {
                            StopCoroutine(this.PriceDropRoutine);
                        }

                        this.PriceDropRoutine = StartCoroutine(PriceDropAnimation(currentPrice, dropPrice, 1f));
                    }
                }

                this.UpgradeButton.GetComponent<DelayedButton>().interactable = true;
            });
        }
    }

    /// <summary>
    /// Counts the cost text down from StartPrice to EndPrice in 0.1 s ticks while a looping sound
    /// plays.
    /// </summary>
    private IEnumerator PriceDropAnimation(int StartPrice = 0, int EndPrice = 0, float AnimationTime = 1f)
    {
        AudioManager.Instance.playSoundLoop(SoundIds.SOUND_EXP_LOOP);

        int currentPrice = StartPrice;
        float decrementStepTime = 0.1f;

        WaitForSeconds WFStime = new WaitForSeconds(decrementStepTime);
        // The step is the total drop divided by the number of ticks (AnimationTime / 0.1, so 10
        // for 1 s), truncated, and at least 1. For 1000 to 800 the step is 20 and it takes 10
        // ticks. For 999 to 800 the step is 19, so the count ends at 790.
        int decrementStepVal = Mathf.Max(1, (int)((StartPrice - EndPrice) / (AnimationTime / decrementStepTime)));

        while (currentPrice > EndPrice)
        {
            currentPrice -= decrementStepVal;

            this.UpgradeCostText.text = string.Format(Localizer.text("UPGRADE_FOR"), currentPrice);

            yield return WFStime;
        }

        // Any overshoot from truncated steps is corrected, so the text ends on the exact dropped
        // price.
        if (currentPrice < EndPrice)
        {
            currentPrice = EndPrice;
            this.UpgradeCostText.text = string.Format(Localizer.text("UPGRADE_FOR"), currentPrice);
        }

        AudioManager.Instance.stopSoundLoop(SoundIds.SOUND_EXP_LOOP);
    }

    /// <summary>
    /// Buys one level of the current skill. The price is the list price, replaced by any stored
    /// dropped price, and forced to 0 when ForFree is set.
    /// </summary>
    public void UpgradeSkill(bool ForFree = false)
    {
        PriceListSpecs currentPrices = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(this.skill.UpgradePrices);

        int skillLevel = GameData.Instance.getSkillLevel(this.skill.Id);
        int upgradePrice = currentPrices.getPriceAtLevel(skillLevel);

        int droppedPrice = -1;
        if (GameData.Instance.SkillUpgradeDroppedPrice.TryGetValue(skill.Id, out droppedPrice))
        {
            upgradePrice = droppedPrice;
        }

        if (ForFree)
            upgradePrice = 0;

        if (upgradePrice <= GameData.Instance.getCoins())
        {
            int playerLevelBefore = GameData.Instance.getPlayerLevel();

            // Sent before the level changes, so the analytics event reports the pre-upgrade level
            // and its token cost.
            this.sendEventSkillsUpgrade();

            // Tokens are deducted at the old level's requirement before the level is raised.
            // Reversing these two lines would charge the next level's token cost.
            int neededTokens = currentPrices.getRequiredTokensAtLevel(skillLevel);
            GameData.Instance.addTokens(this.skill.Id, -neededTokens);

            GameData.Instance.increaseSkillLevel(this.skill.Id, 1);
            GameData.Instance.spendCoins(upgradePrice);
            
            GameData.Instance.SendSkillStatusEvent();

            SWRVE.SendPurchase(skill.name+"_"+ skill.Id, "SC", upgradePrice, 1);
            if (currentPrices != null)
            {
                var rarity = this.skill.GetRarity();
                // Subtracting one gives the level just left, matching the XP shown in refresh
                // before the upgrade.
                int xpAmount = currentPrices.getXpGain(GameData.Instance.getSkillLevel(this.skill.Id)-1);

                if (this.XpTransportHandler != null)
                {
                    // Receives the player level and XP before addXp runs, so the animation starts
                    // from the old values.
                    this.XpTransportHandler.AnimateXp(xpAmount, GameData.Instance.getPlayerLevel(), GameData.Instance.getPlayerXp());
                }

                GameData.Instance.addXp(xpAmount);
                AudioManager.Instance.playSound(SoundIds.SOUND_UI_SKILL_OR_WEAPON_UPG);
            }

            // The stored discount is used up by this purchase. A later refresh falls back to the
            // list price for the new level.
            if (droppedPrice > 0)
            {
                GameData.Instance.SkillUpgradeDroppedPrice.Remove(skill.Id);
            } 

            this.Upgrade4AdButton.gameObject.SetActive(false);
            
            this.refresh();

            // panelToRefresh must have been set through SetPanelToRefresh before any upgrade is
            // bought.
            this.panelToRefresh.refresh();

            GameObject particleEfect = Instantiate<GameObject>(Resources.Load("Effects/Particles/VFX_UI_Fireworks") as GameObject, this.gameObject.transform);
            particleEfect.transform.localPosition = new Vector3(UpgradeButton.transform.localPosition.x, UpgradeButton.transform.localPosition.y, -150f);

            ParticleSystem particleSystem = particleEfect.GetComponent<ParticleSystem>();

            particleSystem.Stop();
            particleSystem.useAutoRandomSeed = false;
            // Setting a random seed with auto-seeding off makes each fireworks burst look
            // different.
            particleSystem.randomSeed = (uint) UnityEngine.Random.Range(0, int.MaxValue);
            particleSystem.Play();            

            GameData.Instance.savePlayerData();

            // Compares against the level read before addXp. The reward panel shows only if the XP
            // pushed the player up a level and the tutorial is done.
            if ((playerLevelBefore != GameData.Instance.getPlayerLevel()) && (GameData.Instance.isTutorialCompleted()))
            {
                this.LevelUpRewardPanel.rewardPanel.ShowDelay = 2.5f;
                this.LevelUpRewardPanel.Show(); 
            }
        }
        else
        {
            // Passes the shortfall, i.e. the price minus the current coins.
            GameData.Instance.notEnoughCoinsForPurchase((int)(upgradePrice - GameData.Instance.getCoins()));
        }
    }

    /// <summary>
    /// Sends the upgrade analytics event, named by skill category, and then pushes user attributes.
    /// It must run before increaseSkillLevel because it reads the current level.
    /// </summary>
    private void sendEventSkillsUpgrade()
    {
        int skillLevel = GameData.Instance.getSkillLevel(this.skill.Id);
        PriceListSpecs priceSpecs = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(this.skill.UpgradePrices);
        int neededTokens = priceSpecs.getRequiredTokensAtLevel(skillLevel);
        int tokensSpent = neededTokens;

        SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();

        eventBuilder.AddParam("type", this.skill.Id);
        if (this.skill.Category == GameData.Instance.getSkills().WeaponSkill)
        {
            eventBuilder.AddParam("weaponName", skill.name);
        }
        eventBuilder.AddParam("skillLevel", GameData.Instance.getSkillLevel(this.skill.Id));
        eventBuilder.AddParam("tokensSpent", tokensSpent);
        // Read from the price list at the current level, so it reports the list price, not a
        // dropped or free price.
        eventBuilder.AddParam("coinsSpent", ListConfig<PriceListSpecs, PriceListIds>.getSpecs(this.skill.UpgradePrices).getPriceAtLevel(GameData.Instance.getSkillLevel(this.skill.Id)));
        eventBuilder.AddParam("topMission", GameData.Instance.getHighestCompletedLevel() + 1);

        // Skills in any other category send no upgrade event, though user attributes are still
        // sent below.
        if (this.skill.Category == GameData.Instance.getSkills().PassiveSkill)
        {
            SWRVE.SendEvent("skills.upgrade", eventBuilder);
        }
        else if (this.skill.Category == GameData.Instance.getSkills().WeaponSkill)
        {
            SWRVE.SendEvent("weapons.upgrade", eventBuilder);
        }
        else if (this.skill.Category == GameData.Instance.getSkills().ActiveSkill)
        {
            SWRVE.SendEvent("gear.upgrade", eventBuilder);
        }

        //Send User Attributes
        SWRVE.SendUserAttributes(false);
    }

    /// <summary>
    /// Undoes what OnEnable set up: it clears the top bar upgrade fill and the back-button handler,
    /// then hides the popup.
    /// </summary>
    public void ClosePopup()
    {
        TopBarHandlerRef.SetUpgradeFillActive(false);
        GameData.Instance.setAndroidBackButtonAction(null);
        this.gameObject.SetActive(false);
    }

    protected virtual void OnEnable()
    {
        // The back button closes the popup only after the tutorial is done.
        if (GameData.Instance.isTutorialCompleted()) {
            GameData.Instance.setAndroidBackButtonAction(ClosePopup);
        }

        // A Unity object tests false when unassigned. On the first opening, before SetSkill, no
        // refresh happens here.
        if (this.skill)
        {
            this.refresh();
        }

        if (TopBarHandlerRef != null)
        {
            TopBarHandlerRef.SetUpgradeFillActive(true);
        }
    }

    public void UpgradeSkillClicked()
    {
        UpgradeSkill();        
    }

    protected virtual void OnDisable()
    {
        this.gameObject.SetActive(false);
        // GameData.Instance may already be gone when the popup is disabled during teardown, so the
        // top bar is reset only while it exists.
        if (GameData.Instance)
        {
            GameData.Instance.setTopBarAfterClosedUpgrade();
            GameData.Instance.setTopBarUpgradedXp(0);
        }
    }

    /// <summary>
    /// Logs the name of every descendant of parent, depth first, through recursion.
    /// </summary>
    void OnShowChild(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Debug.Log("父对象的名字是" + parent.name + "子对象的名字是" + parent.GetChild(i).name);
            this.OnShowChild(parent.GetChild(i));
        }
    }

    /// <summary>
    /// Logs the parent name, object name and content of every Text under parent.
    /// </summary>
    void OnShowText(Transform parent)
    {
        Text[] texts = parent.transform.GetComponentsInChildren<Text>();
        for (int i = 0; i < texts.Length; i++)
        {
            Debug.Log("字体父对象的名字是：" + texts[i].transform.parent.name + "字体的名字是：" + texts[i].transform.name + "字体是" + texts[i].text);
        }
    }

}
