/*
 * Runs the chest-opening reward screen: each enable draws skill cards and token counts from the
 * first queued chest config, grants those tokens at once and saves, then grows the closed chest
 * into view. Tapping plays the opening animation and schedules each card, then the coin pile, to
 * pop out of the chest with rarity particles and sounds, followed by the continue button and an
 * optional rewarded-video button. Continuing pays coins and gem refunds, runs a one-shot callback
 * and may change scene. Disabling with several configs queued drops the first and re-enables the
 * panel for the next; a watched video re-enables it to open the same chest again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ChestOpeningPanelHandler : MonoBehaviour
{
    /// <summary>
    /// When set, the rewarded-video button stays hidden after the next opening; OnContinue clears
    /// it again.
    /// </summary>
    [HideInInspector]
    public bool SkipDoubleChestButtonOnce;
    /// <summary>
    /// Queue of chests to open; only index 0 is in use, and OnDisable removes it when more remain.
    /// </summary>
    public List<TokenCurrencyChest> ChestsConfigs;
    public GridLayoutGroup TokensGridLayoutGroup;
    public GameObject CurrencyObject;
    public Text CurrencyText;
    public List<GameObject> ChestsForAnimation;
    public GameObject ContinueButton;
    public GameObject DoubleChestButton;
    /// <summary>
    /// One-shot callback run by OnContinue and then cleared, so it never fires twice.
    /// </summary>
    [NonSerialized]
    public Action ContinueButtonAction;
    public GameObject TapToOpen;
    public ParticleSystem SplendorParticles;
    public GameObject ChestsParent;
    public GameObject CardsGrid;
    public GameObject SkillCardPrefab;
    public Button FadeButton;
    public bool SendPurchaseAnalytics = true;
    /// <summary>
    /// When positive, caps how many tokens any one card can collect and fixes the gem refund to
    /// this count times the per-token gem value; zero means no cap.
    /// </summary>
    public int ForcedTokensCount;
    public string SceneToLoad = "MainMenu";
    public GameObject BonusGemsParent;
    public Text BonusGemsAmountText;

    // Awake is called when the script instance is being loaded.
    protected virtual void Awake()
    {
        // Builds a fixed pool of seven card views up front; every later step indexes this pool by
        // card position, so a chest must show at most seven cards.
        SkillCardHandlers = new List<SkillCardHandler>();
        for (int i = 0; i < 7; i++)
        {
            GameObject skillCardObject = (GameObject)Instantiate(SkillCardPrefab, CardsGrid.transform, false);
            SkillCardHandlers.Add(skillCardObject.GetComponent<SkillCardHandler>());
        }

        // Moves the coin pile after the cards so the grid lays it out last.
        CurrencyObject.transform.SetAsLastSibling();
    }

    // OnEnable is called when the object becomes enabled and active.
    protected virtual void OnEnable()
    {
        GameData.Instance.disableAndroidBackButton();

        // Rarity weights are taken from the current chest on every enable, so a queued chest with
        // other weights takes effect as soon as it opens.
        raritiesFrequencies = new Dictionary<PriceListIds, float>
        {
            {PriceListIds.LIST_PRICE_COMMON, getCurrentChestConfig().CommonTokenFrequency},
            {PriceListIds.LIST_PRICE_RARE, getCurrentChestConfig().RareTokenFrequency},
            {PriceListIds.LIST_PRICE_EPIC, getCurrentChestConfig().EpicTokenFrequency},
            {PriceListIds.LIST_PRICE_GALACTIC, getCurrentChestConfig().GalacticTokenFrequency}
        };



        // Selecting cards and computing their amounts also adds the tokens to the player's data
        // immediately, before anything is shown; the save at the end of this method persists them.
        selectedSkillCards = selectSkillCards();
        selectedSkillCardsAmounts = calculateSkillCardsAmounts(selectedSkillCards);

        displayedCardsAmount = selectedSkillCards.Count;

        TokensGridLayoutGroup.enabled = true;
        BonusGemsParent.SetActive(false);

        bool displayingCoins = getCurrentChestConfig().CoinsAmount != 0;
        CurrencyObject.SetActive(displayingCoins);
        TapToOpen.SetActive(true);
        // Grid columns: above three cards, (n + 2) / 2 with integer division, so 4 or 5 cards give
        // 3 columns and 7 give 4; otherwise 4 columns.
        if (displayedCardsAmount > 3)
        {
            TokensGridLayoutGroup.constraintCount = (displayedCardsAmount + 2) / 2;
        }
        else
        {
            TokensGridLayoutGroup.constraintCount = 4;
        }

        for (int i = 0; i < displayedCardsAmount; i++)
        {
            // Cards start at zero scale so delayedAppearAnimation can grow them in after the chest
            // opens.
            SkillCardHandlers[i].gameObject.transform.localScale = Vector3.zero;
        }

        if (getCurrentChestConfig().CoinsAmount != 0)
        {
            CurrencyObject.transform.localScale = Vector3.zero;
        }

        for (int i = 0; i < SkillCardHandlers.Count; i++)
        {
            SkillCardHandlers[i].gameObject.SetActive(i < displayedCardsAmount);
        }

        SplendorParticles.Play();
        ChestsForAnimation.ForEach(x => { x.gameObject.SetActive(false); });

        // The chest model is matched by GameObject name to the config's name; sampling the clip at
        // time zero resets the model to its starting pose before it is replayed.
        var currentChestModel = ChestsForAnimation.Find(x => x.name.Equals(getCurrentChestConfig().name));
        if (currentChestModel != null)
        {
            currentChestModel.SetActive(true);

            var ac = currentChestModel.GetComponent<Animation>();
            ac.clip.SampleAnimation(currentChestModel, 0);

        }
        // The chest parent grows from zero to full size with a short elastic tween; stopping
        // earlier tweens first keeps a closing tween from overriding it.
        ChestsParent.transform.localScale = Vector3.zero;
        iTween.Stop(ChestsParent);
        iTween.ScaleTo(ChestsParent, iTween.Hash(
            "scale", new Vector3(1, 1, 1),
            "time", 0.6f,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutElastic,
            "delay", 0.02f
            )); ;


        ContinueButton.SetActive(false);
        DoubleChestButton.SetActive(false);
        FadeButton.enabled = false;

        if (SendPurchaseAnalytics)
        {
            // Purchase analytics are skipped when the flag is false, as for a chest re-opened
            // through a rewarded video.
            SWRVE.SendPurchase(getCurrentChestConfig().ChestName, "HC", getCurrentChestConfig().GemsCost, 1);
        }

        AudioManager.Instance.playSound(getCurrentChestConfig().ChestShowSound);

        GameData.Instance.savePlayerData();
    }

    protected TokenCurrencyChest getCurrentChestConfig()
    {
        return ChestsConfigs[0];
    }

    public void OnDisable()
    {
        // OnDisable can run after the GameData singleton is gone, so all work here depends on it
        // still existing.
        if (GameData.Instance)
        {
            GameData.Instance.setAndroidBackButtonAction(null);
            if (ChestsConfigs.Count > 1)
            {
                ChestsConfigs.RemoveAt(0);
                // The next chest is opened by a coroutine on GameData because a deactivated object
                // cannot run its own coroutines; it re-enables this panel at the end of the frame,
                // which runs OnEnable with the new first config.
                GameData.Instance.StartCoroutine(openAnotherChest());
            }
            else
            {
                // With no chest left in the queue, purchase analytics are switched back on for the
                // next opening.
                SendPurchaseAnalytics = true;
            }
        }
    }

    IEnumerator openAnotherChest()
    {
        Debug.Log("dev--ChestOpeningPanelHandler--openAnotherChest");
        yield return new WaitForEndOfFrame();
        gameObject.SetActive(true);
    }

    public void TapToOpenClicked()
    {
        Debug.Log("dev--ChestOpeningPanelHandler--TapToOpenClicked是否是免费宝箱=="+ isFreeChest);
        // Free chests skip this ad call; the flag is cleared at the end of the method, so only one
        // tap counts as free.
        if(!isFreeChest)
           MyAdvertisementManager.OnShowInnerAds(5);
        TapToOpen.SetActive(false);
        SplendorParticles.Stop();
        StartCoroutine(delayedGridLayoutGroupDisable());
        var currentChestModel = ChestsForAnimation.Find(x => x.name.Equals(getCurrentChestConfig().name));
        // Cards wait for the chest animation: its clip length plus 0.05 seconds, or one second
        // when no model matches.
        float totalTime = 1.0f;
        if (currentChestModel != null)
        {
            var ac = currentChestModel.GetComponent<Animation>();
            totalTime = ac.clip.length + 0.05f;
            ac.Play();

        }

        AudioManager.Instance.playSound(getCurrentChestConfig().ChestOpenSound);

        float delayBetweenCards = 0.4f;
        // Card i appears at totalTime + 0.4 * i; for example, with a 1.5 second clip and three
        // cards they appear at 1.55, 1.95 and 2.35 seconds, coins at 2.75 and the continue step at
        // 3.75.
        for (int i = 0; i < displayedCardsAmount; i++)
        {
            StartCoroutine(delayedAppearAnimation(SkillCardHandlers[i].gameObject, i, totalTime + i * delayBetweenCards));
        }

        if (getCurrentChestConfig().CoinsAmount != 0)
        {
            StartCoroutine(delayedAppearAnimation(CurrencyObject, displayedCardsAmount,
                                                  totalTime + displayedCardsAmount * delayBetweenCards));
        }

        StartCoroutine(delayedContinueButtonShow(delayBetweenCards * displayedCardsAmount + 1.0f + totalTime));

        // The card views are filled while still at zero scale, each with its drawn token amount
        // and skill.
        for (int i = 0; i < selectedSkillCards.Count; i++)
        {
            int multipleAmount = selectedSkillCardsAmounts[i];
            SkillCardHandlers[i].SetMultipleAmount(multipleAmount);
            SkillCardHandlers[i].setSkill(selectedSkillCards[i]);
            SkillCardHandlers[i].Refresh();
        }

        GameData.Instance.SendSkillStatusEvent();


        CurrencyText.text = "x " + getCurrentChestConfig().CoinsAmount.ToString();
        isFreeChest = false;
    }

    /// <summary>
    /// Waits one frame so the grid can place the cards, then disables it so the layout no longer
    /// overrides the tweened positions; delayedAppearAnimation reads each card's laid-out position
    /// as its end point.
    /// </summary>
    IEnumerator delayedGridLayoutGroupDisable()
    {
        yield return new WaitForEndOfFrame();
        TokensGridLayoutGroup.enabled = false;
    }

    /// <summary>
    /// Ends the reveal: shrinks the chest away, shows the continue button and any gem refund
    /// rounded up, and after the tutorial enables the fade button and, outside the main menu scene
    /// and only before a video reward was taken, either hides or starts polling the video button.
    /// </summary>
    IEnumerator delayedContinueButtonShow(float delay)
    {
        yield return new WaitForSeconds(delay);

        iTween.Stop(ChestsParent);
        iTween.ScaleTo(ChestsParent, iTween.Hash(
               "scale", new Vector3(0, 0, 0),
               "time", 0.6f,
               "islocal", true,
               "easetype", iTween.EaseType.easeInBack,
               "delay", 0.02f
               )); ;

        ContinueButton.SetActive(true);

        if (amountOfRefundedGems > 0)
        {
            BonusGemsParent.SetActive(true);
            BonusGemsAmountText.text = Mathf.CeilToInt(amountOfRefundedGems).ToString();
        }

        if (GameData.Instance.isTutorialCompleted())
        {
            FadeButton.enabled = true;
            if (SceneManager.GetActiveScene().name != "MainMenu" && !doubleRewardClicked)
            {
                if (SkipDoubleChestButtonOnce)
                {
                    DoubleChestButton.SetActive(false);
                }
                else
                {
                    anotherChestButtonRoutine = StartCoroutine(updateAnotherChestButton());
                }
            }
        }
    }

    /// <summary>
    /// Polls every quarter second, reusing one wait object, and shows the button only while a
    /// rewarded video is ready; it runs until AnotherChestClicked stops it.
    /// </summary>
    IEnumerator updateAnotherChestButton()
    {
        WaitForSeconds WFS = new WaitForSeconds(0.25f);
        while (true)
        {
            DoubleChestButton.SetActive(AdvertisementManager.Instance != null &&
                                        AdvertisementManager.Instance.HasRewardedVideo());
            yield return WFS;
        }
    }

    /// <summary>
    /// Offers the same chest again for a rewarded video; the current opening's gem refund is paid
    /// here because OnContinue is not reached for it.
    /// </summary>
    public void AnotherChestClicked()
    {
        Debug.Log("dev--ChestOpeningPanelHandler--AnotherChestClicked");
        DestroyUnusedCardEffects();
        doubleRewardClicked = true;
        DoubleChestButton.SetActive(false);
        if (anotherChestButtonRoutine != null)
        {
            StopCoroutine(anotherChestButtonRoutine);
            anotherChestButtonRoutine = null;
        }
        if (amountOfRefundedGems > 0)
        {
            GameData.Instance.addGems(Mathf.CeilToInt(amountOfRefundedGems), "ChestRefund", true);
        }

        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
        builder.AddParam("where", "anotherChest");
        SWRVE.SendEvent("ads.rewardedShow", builder);
        //广告统计
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("where", "anotherChest");
        SelroVex.AppsFlyerIntegration.TrackEvent("ad_reward", eventValues);
        SelroVex.AppsFlyerIntegration.TrackEvent("ad_show", eventValues);

        AdvertisementManager.Instance.ShowRewardedVideo((bool success) =>
        {
            SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
            eventBuilder.AddParam("where", "anotherChest");
            eventBuilder.AddParam("rewarded", success ? 1 : 0);
            SWRVE.SendEvent("ads.rewardedClose", eventBuilder);
            if (success)
            {
                // Deactivating runs OnDisable, which with a single queued chest sets purchase
                // analytics back on; clearing the flag only after that and then reactivating runs
                // OnEnable for a fresh draw without a purchase event.
                gameObject.SetActive(false);
                SendPurchaseAnalytics = false;
                gameObject.SetActive(true);
            }
        });
    }

    /// <summary>
    /// Pops one card, or the coin pile when particlesIndex equals the card count, into place with
    /// scale, rotation and move tweens, then attaches a particle effect and plays its sounds.
    /// </summary>
    IEnumerator delayedAppearAnimation(GameObject targetObject, int particlesIndex, float delay)
    {
        yield return new WaitForSeconds(delay);

        iTween.ScaleTo(targetObject.gameObject, iTween.Hash(
            "scale", new Vector3(1, 1, 1),
            "time", 0.3f,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutElastic
            ));

        // Random.Range(0, 2) yields 0 or 1, so the sign is -1 or +1 and the start tilt is 30 to 45
        // degrees either way.
        float rotationValue = (UnityEngine.Random.Range(0, 2) * 2 - 1) * (30f + UnityEngine.Random.Range(0f, 15f));
        targetObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotationValue));
        iTween.RotateTo(targetObject.gameObject, iTween.Hash(
            "rotation", new Vector3(0, 0, 0),
            "time", 0.5f,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutElastic
            ));

        // The object starts at the local origin and moves back to its grid position, so it appears
        // to fly out of the chest's center.
        Vector3 endPosition = targetObject.transform.localPosition;
        targetObject.transform.localPosition = new Vector3(0, 0, endPosition.z);
        iTween.MoveTo(targetObject.gameObject, iTween.Hash(
            "position", endPosition,
            "time", 0.5f,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutElastic
            ));

        PriceListSpecs tokenSpecs = null;

        GameObject effect;
        if (particlesIndex < selectedSkillCards.Count)
        {
            tokenSpecs = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(selectedSkillCards[particlesIndex].UpgradePrices);
            // The particle prefab is loaded by the rarity spec's name; coins always use the gold
            // variant and the common card-opening sound.
            effect = Instantiate(Resources.Load("Effects/Particles/CardOpeningParticles_" + tokenSpecs.name)) as GameObject;
            // Effects are kept so DestroyUnusedCardEffects can remove them on continue or on a
            // second opening.
            cardEffects.Add(effect);
        }
        else
        {
            effect = Instantiate(Resources.Load("Effects/Particles/CardOpeningParticles_Gold")) as GameObject;
            cardEffects.Add(effect);
        }

        effect.transform.SetParent(targetObject.transform);
        effect.transform.localPosition = new Vector3(0, 0, -15);
        effect.transform.localRotation = Quaternion.Euler(new Vector3(-90, 180, 0));
        effect.transform.localScale = new Vector3(5, 5, 5);

        if (TokensAudioSource == null)
        {
            // One audio source is added on first use and then reused for every card.
            TokensAudioSource = gameObject.AddComponent<AudioSource>();
        }

        SoundSpecs soundSpecs = ListConfig<SoundSpecs, SoundIds>
            .getSpecs(tokenSpecs != null ? tokenSpecs.ShowSoundId : SoundIds.SOUND_OPEN_CARD_COMMON);
        if (GameData.Instance.isSoundEnabled())
        {
            TokensAudioSource.outputAudioMixerGroup = soundSpecs.audioMixerGroup;
            TokensAudioSource.PlayOneShot(soundSpecs.sounds[0]);
        }

        // Extra sounds play only when sound is on, the item is a card and its spec names them; the
        // delayed one also needs a positive delay.
        if (GameData.Instance.isSoundEnabled() && tokenSpecs != null &&
            tokenSpecs.AdditionalSoundId != SoundIds.SOUND_NONE)
        {
            SoundSpecs additionalSoundSpecs = ListConfig<SoundSpecs, SoundIds>.getSpecs(tokenSpecs.AdditionalSoundId);
            TokensAudioSource.outputAudioMixerGroup = additionalSoundSpecs.audioMixerGroup;
            TokensAudioSource.PlayOneShot(additionalSoundSpecs.sounds[0]);
        }

        if (GameData.Instance.isSoundEnabled() && tokenSpecs != null &&
            tokenSpecs.AdditionalDelayedSoundId != SoundIds.SOUND_NONE && tokenSpecs.DelayOfTheSound > 0)
        {
            StartCoroutine(DelayedSoundPlayRoutine(tokenSpecs.AdditionalDelayedSoundId, tokenSpecs.DelayOfTheSound));
        }


    }

    IEnumerator DelayedSoundPlayRoutine(SoundIds DelayedSoundToPlay, float Delay)
    {
        yield return new WaitForSeconds(Delay);
        AudioManager.Instance.playSound(DelayedSoundToPlay);
    }

    /// <summary>
    /// Buckets every skill by its price-list rarity, then keeps only those still open for drawing,
    /// so a rarity can end up with an empty list.
    /// </summary>
    Dictionary<PriceListIds, List<Skill>> getAvailableSkills()
    {
        PioneerSkills skills = GameData.Instance.getSkills();
        Dictionary<PriceListIds, List<Skill>> allAvailableSkills = new Dictionary<PriceListIds, List<Skill>>
        {
            { PriceListIds.LIST_PRICE_COMMON, new List<Skill>() },
            { PriceListIds.LIST_PRICE_RARE, new List<Skill>() },
            { PriceListIds.LIST_PRICE_EPIC, new List<Skill>() },
            { PriceListIds.LIST_PRICE_GALACTIC, new List<Skill>() }
        };

        foreach (KeyValuePair<string, Skill> skillPair in skills.SkillsDictionary)
        {
            allAvailableSkills[skillPair.Value.UpgradePrices].Add(skillPair.Value);
        }
        return new Dictionary<PriceListIds, List<Skill>>
        {
            { PriceListIds.LIST_PRICE_COMMON, getAvailableSkills(allAvailableSkills[PriceListIds.LIST_PRICE_COMMON]) },
            { PriceListIds.LIST_PRICE_RARE, getAvailableSkills(allAvailableSkills[PriceListIds.LIST_PRICE_RARE]) },
            { PriceListIds.LIST_PRICE_EPIC, getAvailableSkills(allAvailableSkills[PriceListIds.LIST_PRICE_EPIC]) },
            { PriceListIds.LIST_PRICE_GALACTIC, getAvailableSkills(allAvailableSkills[PriceListIds.LIST_PRICE_GALACTIC]) }
        };
    }

    List<Skill> getAvailableSkills(List<Skill> skills)
    {
        List<Skill> result = new List<Skill>();
        for (int i = 0; i < skills.Count; i++)
        {
            if (isSkillAvailableForLottery(skills[i]))
            {
                result.Add(skills[i]);
            }
        }
        return result;
    }

    bool isSkillAvailableForLottery(Skill skill)
    {
        // A skill can be drawn only if it is unlocked, still missing tokens, below max level and
        // not in a category banned by the current chest.
        return
            !skill.IsLocked() &&
            !skill.AreAllTokensFound() &&
            !skill.IsMaxLevel() &&
            !getCurrentChestConfig().BannedCategories.Contains(skill.Category);
    }

    Skill pickRandomSkillFromList(List<Skill> skills)
    {
        if (skills.Count == 0)
        {
            return null;
        }
        int randomIndex = UnityEngine.Random.Range(0, skills.Count);
        return skills[randomIndex];
    }

    /// <summary>
    /// Chooses a rarity among those with at least one candidate and a positive weight, then a
    /// uniform skill within it; the pick is removed from the candidates so one draw never repeats a
    /// skill. Returns null when no rarity qualifies.
    /// </summary>
    Skill selectSkillCard(Dictionary<PriceListIds, List<Skill>> availableSkills)
    {
        List<PriceListIds> availablePriceLists = new List<PriceListIds>();
        List<float> frequencies = new List<float>();
        foreach (KeyValuePair<PriceListIds, List<Skill>> availableSkillList in availableSkills)
        {
            if (availableSkillList.Value.Count > 0 &&
                raritiesFrequencies[availableSkillList.Key] > 0)
            {
                availablePriceLists.Add(availableSkillList.Key);
                frequencies.Add(raritiesFrequencies[availableSkillList.Key]);
            }
        }

        if (availablePriceLists.Count == 0)
        {
            return null;
        }

        int priceListIndex = Utils.PickRandomIndex(frequencies);
        PriceListIds skillPriceRarity = availablePriceLists[priceListIndex];
        Skill skillCardResult = pickRandomSkillFromList(availableSkills[skillPriceRarity]);
        if (skillCardResult != null)
        {
            removeSkillFromAvailableList(skillCardResult, availableSkills);
        }
        return skillCardResult;
    }

    void removeSkillFromAvailableList(Skill skill, Dictionary<PriceListIds, List<Skill>> availableSkills)
    {
        foreach (KeyValuePair<PriceListIds, List<Skill>> availableSkillList in availableSkills)
        {
            if (availableSkillList.Value.Contains(skill))
            {
                availableSkillList.Value.Remove(skill);
                return;
            }
        }
    }

    /// <summary>
    /// Before the tutorial is completed, puts the passive health skill first when the player has no
    /// token and level zero for it, else the health pack under the same test, so at most one
    /// guaranteed card is added.
    /// </summary>
    List<Skill> selectTutorialChestSkills(Dictionary<PriceListIds, List<Skill>> availableSkills)
    {
        List<Skill> result = new List<Skill>();
        Skill passiveHealthSkill = GameData.Instance.getSkills().PassiveIncreasedHealth;
        Skill standardHpSKill = GameData.Instance.getSkills().HealthPack;
        if ((GameData.Instance.getTokenCount(passiveHealthSkill.Id) < 1) && (GameData.Instance.getSkillLevel(passiveHealthSkill.Id) == 0))
        {
            result.Add(passiveHealthSkill);
            removeSkillFromAvailableList(passiveHealthSkill, availableSkills);
        }
        else if ((GameData.Instance.getTokenCount(standardHpSKill.Id) < 1) && (GameData.Instance.getSkillLevel(standardHpSKill.Id) == 0))
        {
            result.Add(standardHpSKill);
            removeSkillFromAvailableList(standardHpSKill, availableSkills);
        }
        return result;
    }

    List<Skill> selectSkillCards()
    {
        Dictionary<PriceListIds, List<Skill>> availableSkills = getAvailableSkills();
        List<Skill> selectedSkillCards = new List<Skill>();

        if (!GameData.Instance.isTutorialCompleted())
        {
            selectedSkillCards = selectTutorialChestSkills(availableSkills);
        }

        // Guaranteed tutorial cards count toward the chest's card total; drawing stops early once
        // candidates run out, so fewer cards can be shown than configured.
        int amountOfSkillsToChoose = getCurrentChestConfig().DisplayedCardsAmount - selectedSkillCards.Count;
        for (int i = 0; i < amountOfSkillsToChoose; ++i)
        {
            Skill skillResult = selectSkillCard(availableSkills);
            if (skillResult == null)
            {
                break;
            }
            selectedSkillCards.Add(skillResult);
        }
        return selectedSkillCards;
    }

    /// <summary>
    /// Each selected card gets one token, then the remaining TotalTokenAmount minus card count
    /// tokens are drawn over the cards by their normalized weights.
    /// </summary>
    List<int> calculateSkillCardsAmounts(List<Skill> selectedSkills)
    {
        List<int> skillCardAmounts = new List<int>();
        for (int i = 0; i < selectedSkills.Count; i++)
        {
            skillCardAmounts.Add(1);
            GameData.Instance.addTokens(selectedSkills[i].Id, 1);
        }

        List<float> cardFrequenciesForDisplayed = calculateCardNormalizedFrequencies(selectedSkills);
        int amountOfRandomIterations = getCurrentChestConfig().TotalTokenAmount - skillCardAmounts.Count;

        amountOfRefundedCards = 0;
        amountOfRefundedGems = 0;
        // Gem value per token is GemsCost / TotalTokenAmount; a cost of 100 over 20 tokens refunds
        // 5 gems per token that lands on a completed card.
        float gemValue = (float) getCurrentChestConfig().GemsCost / getCurrentChestConfig().TotalTokenAmount;

        for (int i = 0; i < amountOfRandomIterations; ++i)
        {
            int skillIndex = Utils.PickRandomIndex(cardFrequenciesForDisplayed);
            // A draw is refunded when there are no cards or the drawn card already has all its
            // tokens.
            if (selectedSkills.Count == 0 || selectedSkills[skillIndex].AreAllTokensFound())
            {
                amountOfRefundedCards++;
                amountOfRefundedGems += gemValue;
            }
            else if (ForcedTokensCount == 0 || (ForcedTokensCount > 0 && skillCardAmounts[skillIndex] < ForcedTokensCount))
            {
                skillCardAmounts[skillIndex] += 1;
                GameData.Instance.addTokens(selectedSkills[skillIndex].Id, 1);
            }
        }

        if (amountOfRefundedGems > 0 && ForcedTokensCount != 0)
        {
            // Under a cap, any refund is replaced by a flat amount: a cap of 3 with a gem value of
            // 5 gives 15 gems.
            amountOfRefundedGems = ForcedTokensCount * gemValue;
        }

        return skillCardAmounts;
    }

    /// <summary>
    /// Gives each card its rarity weight divided by the number of unfinished cards of that rarity;
    /// for example, a rare weight of 30 with two unfinished rare cards gives 15 each. A rarity with
    /// every card finished gets zero.
    /// </summary>
    List<float> calculateCardNormalizedFrequencies(List<Skill> selectedSkills)
    {
        Dictionary<PriceListIds, int> skillsOfEachRarity = new Dictionary<PriceListIds, int>();
        skillsOfEachRarity[PriceListIds.LIST_PRICE_COMMON] = 0;
        skillsOfEachRarity[PriceListIds.LIST_PRICE_RARE] = 0;
        skillsOfEachRarity[PriceListIds.LIST_PRICE_EPIC] = 0;
        skillsOfEachRarity[PriceListIds.LIST_PRICE_GALACTIC] = 0;

        for (int i = 0; i < selectedSkills.Count; ++i)
        {
            if (!selectedSkills[i].AreAllTokensFound())
            {
                skillsOfEachRarity[selectedSkills[i].UpgradePrices]++;
            }
        }

        List<float> normalizedFrequencies = new List<float>();
        for (int i = 0; i < selectedSkills.Count; ++i)
        {
            PriceListIds rarity = selectedSkills[i].UpgradePrices;
            float normalizedFrequency = 0;
            if (skillsOfEachRarity[rarity] != 0)
            {
                normalizedFrequency = raritiesFrequencies[rarity] / skillsOfEachRarity[rarity];
            }
            normalizedFrequencies.Add(normalizedFrequency);
        }

        return normalizedFrequencies;
    }


    public void ClosePanel()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Pays the current chest's coins and any refunded gems, runs the callback once, saves, and
    /// leaves for SceneToLoad unless already in the main menu scene, restoring normal time first;
    /// the cap and skip flag are then reset for the next chest.
    /// </summary>
    public void OnContinue()
    {
        DestroyUnusedCardEffects();
        GameData.Instance.addCoins(getCurrentChestConfig().CoinsAmount, getCurrentChestConfig().ChestName,
                                   true);
        if (amountOfRefundedGems > 0)
        {
            GameData.Instance.addGems(Mathf.CeilToInt(amountOfRefundedGems), "ChestRefund", true);
        }

        if (ContinueButtonAction != null)
        {
            ContinueButtonAction();
            ContinueButtonAction = null;
        }

        GameData.Instance.savePlayerData();

        if (SceneManager.GetActiveScene().name != "MainMenu")
        {
            Time.timeScale = 1;
            TransitionManager.Instance.transitionTo(SceneToLoad);
        }

        ForcedTokensCount = 0;
        SkipDoubleChestButtonOnce = false;
    }

    public void OnContinueClicked()
    {
        GameData.Instance.setAndroidBackButtonAction(null);

        // Closing first runs OnDisable, which can drop the first queued chest before OnContinue
        // reads the current config.
        ClosePanel();
        OnContinue();
    }

    void DestroyUnusedCardEffects()
    {
        for (int i = 0; i < cardEffects.Count; i++)
        {
            // Unity reports destroyed objects as null, so effects already gone are skipped.
            if (cardEffects[i] != null)
            {
                Destroy(cardEffects[i]);
            }
        }
    }

    /// <summary>
    /// Set once a video reward is chosen, keeping the video button from being offered again.
    /// </summary>
    bool doubleRewardClicked;

    List<SkillCardHandler> SkillCardHandlers;
    Dictionary<PriceListIds, float> raritiesFrequencies;

    private List<Skill> selectedSkillCards;
    private List<int> selectedSkillCardsAmounts;
    private int displayedCardsAmount;
    private int amountOfRefundedCards;
    /// <summary>
    /// Fractional gem refund for the current opening; rounded up when shown and paid.
    /// </summary>
    private float amountOfRefundedGems;

    private AudioSource TokensAudioSource;
    private Coroutine anotherChestButtonRoutine;

    List<GameObject> cardEffects = new List<GameObject>();
    public bool isFreeChest = false;
}
