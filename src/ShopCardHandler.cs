/*
 * Manages one shop slot that sells token bundles for a single skill. Awake builds the card visual
 * and reads this slot's rarity weights and unlock threshold from SWRVE, keyed by the GameObject
 * name. A tile handler then calls SetCardAmount, SetCardCost and SetSkill before Refresh, which
 * shows either the lock panel or the card with a prorated price. BuyCardClicked spends coins,
 * grants tokens and plays feedback effects. Refresh runs again whenever GameData raises
 * TokensAdded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using System;
using System.Linq;

public class ShopCardHandler : MonoBehaviour
{
    [Header("Cards Frequency")]
    public float CommonCardFrequency;
    public float RareCardFrequency;
    public float EpicCardFrequency;
    public float GalacticCardFrequency;

    [Header(" ")]
    public GameObject BuyCardButton;
    public Text PriceText;
    public GameObject SkillCardPrefab;
    public int CardIndex;
    public GameObject LockedCardContainer;
    public Text AmountOfCardsToUlockText;

    SkillCardHandler cardHandler;
    /// <summary>
    /// Per-rarity weights that the tile handler uses when it rolls this slot's rarity, built once
    /// in Awake from the four frequency fields.
    /// </summary>
    Dictionary<PriceListIds, float> raritiesFrequencies;

    /// <summary>
    /// Bundle size for the skill's rarity. amountOfTokens is this value clamped to what the skill
    /// still needs.
    /// </summary>
    int shopAmount;
    int cardsCost;
    Skill skill;
    int amountOfTokens;
    GameObject skillCard;
    int amountOfCardsToUnlock;

    public event Action<int> CardSelectedEvent;
    
    protected virtual void Awake()
    {
        // The card is made the first sibling so the lock panel and button, which are later
        // children, draw over it. The sine time offset grows with CardIndex, so neighbouring cards
        // bob out of step.
        skillCard = Instantiate(SkillCardPrefab, transform, false);
        skillCard.transform.localRotation = Quaternion.Euler(0, 0, -8);
        skillCard.transform.SetAsFirstSibling();
        SineMovement sineMovement = skillCard.AddComponent<SineMovement>();
        sineMovement.TimeOffset = 0.5f * CardIndex;
        sineMovement.SinePeroid = 2;
        sineMovement.MaxPositionOffset = new Vector3(0, 3, 0);

        cardHandler = skillCard.GetComponent<SkillCardHandler>();

        // Each lookup passes the inspector value as the fallback argument, and the key is prefixed
        // with this object's name, so every slot can be tuned on its own.
        CommonCardFrequency = SWRVE.GetResourceAttribute("ShopCards", name + "_CommonFrequency", CommonCardFrequency);
        RareCardFrequency = SWRVE.GetResourceAttribute("ShopCards", name + "_RareFrequency", RareCardFrequency);
        EpicCardFrequency = SWRVE.GetResourceAttribute("ShopCards", name + "_EpicFrequency", EpicCardFrequency);
        GalacticCardFrequency = SWRVE.GetResourceAttribute("ShopCards", name + "_GalacticFrequency", GalacticCardFrequency);

        // With a fallback of 0, the slot starts unlocked unless the remote attribute sets a
        // threshold.
        amountOfCardsToUnlock = SWRVE.GetResourceAttribute("ShopCards", name + "_SlotLockedCardsAmount", amountOfCardsToUnlock);

        raritiesFrequencies = new Dictionary<PriceListIds, float>
        {
            { PriceListIds.LIST_PRICE_COMMON, CommonCardFrequency },
            { PriceListIds.LIST_PRICE_RARE, RareCardFrequency },
            { PriceListIds.LIST_PRICE_EPIC, EpicCardFrequency },
            { PriceListIds.LIST_PRICE_GALACTIC, GalacticCardFrequency },
        };
    }

    public Dictionary<PriceListIds, float> GetRaritiesFrequencies()
    {
        return raritiesFrequencies;
    }

    public void SetSkill(Skill targetSkill)
    {
        skill = targetSkill;
        // Refresh must still be called afterwards to recompute amountOfTokens and the price from
        // the values set through SetCardAmount and SetCardCost.
        cardHandler.setSkill(targetSkill);
    }

    public void SetCardCost(int cardCost)
    {
        cardsCost = cardCost;
        PriceText.text = cardCost.ToString();
    }

    public void SetCardAmount(int amount)
    {
        shopAmount = amount;
    }

    /// <summary>
    /// Used only to build the purchase event name, for example "Shop_Card_Epic". Unmatched values
    /// fall back to "OtherRarity".
    /// </summary>
    static string GetRarityString(PriceListIds priceIds)
    {
        switch (priceIds)
        {
            case PriceListIds.LIST_PRICE_COMMON: 
                return "Common";
            case PriceListIds.LIST_PRICE_RARE:
                return "Rare";
            case PriceListIds.LIST_PRICE_EPIC:
                return "Epic";
            case PriceListIds.LIST_PRICE_GALACTIC:
                return "Galactic";
        }
        return "OtherRarity";
    }

    public void BuyCardClicked()
    {
        if (GameData.Instance.getCoins() >= cardsCost)
        {
            GameData.Instance.spendCoins(cardsCost);
            // The bought count also feeds IsSlotLocked, so buying here can unlock other slots.
            GameData.Instance.AddBoughtCardsCount(amountOfTokens);
            GameData.Instance.addTokens(skill.Id, amountOfTokens);
            TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().CollectSomethingTrophies, amountOfTokens, new Dictionary<string, string> { { "ITEM", "CARDS" } });
            GameData.Instance.SendSkillStatusEvent();
            SWRVE.SendPurchase("Shop_Card_" + GetRarityString(skill.UpgradePrices), "SC", cardsCost, 1);
            // The running tween is stopped and the scale snapped to 0.85 first, so a quick second
            // purchase restarts the pop from the same start point.
            iTween.Stop(cardHandler.gameObject);
            cardHandler.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
            iTween.ScaleTo(cardHandler.gameObject, new Hashtable
            {
                { "scale", new Vector3(1f, 1f, 1f) },
                { "time", 0.4f },
                { "islocal", true },
                { "easetype", iTween.EaseType.easeOutBack },
                { "delay", .02f }
            });

            GameObject particle = Instantiate(Resources.Load("Effects/Particles/VFX_UI_Fireworks2") as GameObject, gameObject.transform);
            particle.transform.localPosition = new Vector3(0, 0, -50);
            ParticleSystem particleSystem = particle.GetComponent<ParticleSystem>();
            // The system is stopped before the seed changes and then replayed, so the burst uses a
            // seed drawn from UnityEngine.Random.
            particleSystem.Stop();
            particleSystem.useAutoRandomSeed = false;
            particleSystem.randomSeed = (uint)UnityEngine.Random.Range(0, int.MaxValue);
            particleSystem.Play();

            GameData.Instance.savePlayerData();
        }
        else
        {
            GameData.Instance.notEnoughCoinsForPurchase(cardsCost - GameData.Instance.getCoins());
        }
    }

    public void Refresh()
    {
        bool isSlotLocked = IsSlotLocked();
        skillCard.SetActive(!isSlotLocked);
        LockedCardContainer.SetActive(isSlotLocked);
        BuyCardButton.SetActive(!isSlotLocked);

        // An unlocked slot with no skill has nothing to sell and hides itself, which also runs
        // OnDisable and unsubscribes from TokensAdded.
        if(!isSlotLocked && skill == null)
        {
            gameObject.SetActive(false);
        }

        if(isSlotLocked)
        {
            AmountOfCardsToUlockText.text = GameData.Instance.GetBoughtCardsCount() + "/" + amountOfCardsToUnlock;
        }
        else if(skill != null)
        { 
            int tokensAmountToMax = skill.GetAmountOfTokensNeededToMax();
            int totalTokenAmount = skill.GetAggregatedAmountOfTokens();

            // Caps the bundle at the tokens still missing. For example, a bundle of 5 with 20
            // needed and 18 owned gives 2.
            amountOfTokens = Mathf.Min(shopAmount, tokensAmountToMax - totalTokenAmount);
            cardHandler.SetMultipleAmount(amountOfTokens);
            // The price is prorated to the capped amount and rounded up. For example, cost 100,
            // bundle 3 and amount 2 give 66.67, shown as 67.
            PriceText.text = Mathf.Ceil((float)cardsCost / (float)shopAmount * amountOfTokens).ToString();

            cardHandler.Refresh();

            BuyCardButton.SetActive(!skill.AreAllTokensFound());
        }
    }

    public bool IsSlotLocked()
    {
        // A slot is locked while the total of cards bought is below its threshold. A threshold of
        // 0 never locks.
        return amountOfCardsToUnlock > GameData.Instance.GetBoughtCardsCount();
    }

    protected virtual void OnEnable()
    {
        // Refresh is skipped until a skill has been assigned, because the card data is not set
        // before that.
        if (skill)
        {
            Refresh();
        }

        GameData.Instance.TokensAdded += Refresh;
    }

    protected virtual void OnDisable()
    {
        if (GameData.Instance)
        {
            GameData.Instance.TokensAdded -= Refresh;
        }
    }

    public void AnimateReroll()
    {
        // Any running tween is stopped and the rotation reset, so repeated rerolls always make
        // exactly one full turn from identity.
        iTween.Stop(gameObject);
        gameObject.transform.rotation = Quaternion.identity;
        iTween.RotateAdd(gameObject, new Hashtable
        {
            { "y", 360f },
            { "time", .7f },
            { "islocal", true },
            { "delay", .02f }
        });
    }

    public void CardSelected()
    {
        // Locked slots ignore selection, so they never punch or get brought to the front.
        if(!IsSlotLocked())
        {
            iTween.PunchScale(skillCard, new Vector3(.2f, .2f, .2f), .7f);
            if (CardSelectedEvent != null)
            {
                CardSelectedEvent(CardIndex);
            }
        }
    }
}
