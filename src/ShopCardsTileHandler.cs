/*
 * Runs the shop tile that fills several ShopCardHandler slots with random skills. Awake groups
 * every skill by rarity and loads per-rarity costs and bundle sizes. Start restores the saved
 * lineup from GameData.ShopAvailableTokens, or rolls a new one if none is saved. A roll happens
 * when the timer in Update runs out or when a paid reroll is bought. Each roll rebuilds the pool
 * of purchasable skills, picks a weighted rarity per slot and then a skill within it. Each pick is
 * removed from the pool and its id saved. Selecting a card raises it above the others.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class ShopCardsTileHandler : MonoBehaviour
{
    public ShopCardHandler[] ShopCardHandlers;

    [Header("Cards Cost")]
    public int CommonCardCost;
    public int RareCardCost;
    public int EpicCardCost;
    public int GalacticCardCost;

    [Header("Cards Amount")]
    public int CommonCardAmount;
    public int RareCardAmount;
    public int EpicCardAmount;
    public int GalacticCardAmount;

    [Header("")]
    public int RerollCost;
    public Text RerollCostText;
    public Text RerollTimeText;

    /// <summary>
    /// Every skill grouped by its UpgradePrices rarity. It is filled once in Awake and never
    /// filtered.
    /// </summary>
    private Dictionary<PriceListIds, List<Skill>> allSkillsRarities;
    /// <summary>
    /// Working pool for one roll. It is rebuilt by updateAvailableSkills and shrinks as slots take
    /// skills.
    /// </summary>
    private Dictionary<PriceListIds, List<Skill>> availableSkillsRarities;
    private Dictionary<PriceListIds, int> raritiesAmounts;
    private Dictionary<PriceListIds, int> raritiesCosts;
    /// <summary>
    /// Seconds between automatic rerolls, measured from GameData.ShopTokenTimestamp.
    /// </summary>
    private long cardsAutoRerollTime = 900; //15 min

    protected virtual void Awake()
    {
        allSkillsRarities = new Dictionary<PriceListIds, List<Skill>>
        {
            { PriceListIds.LIST_PRICE_COMMON, new List<Skill>() },
            { PriceListIds.LIST_PRICE_RARE, new List<Skill>() },
            { PriceListIds.LIST_PRICE_EPIC, new List<Skill>() },
            { PriceListIds.LIST_PRICE_GALACTIC, new List<Skill>() },
        };

        PioneerSkills pioneerSkills = GameData.Instance.getSkills();
        foreach (KeyValuePair<string, Skill> entry in pioneerSkills.SkillsDictionary)
        {
            allSkillsRarities[entry.Value.UpgradePrices].Add(entry.Value);
        }

        raritiesCosts = new Dictionary<PriceListIds, int>
        {
            { PriceListIds.LIST_PRICE_COMMON, SWRVE.GetResourceAttribute("ShopCards", "CommonCost", CommonCardCost) },
            { PriceListIds.LIST_PRICE_RARE, SWRVE.GetResourceAttribute("ShopCards", "RareCost", RareCardCost) },
            { PriceListIds.LIST_PRICE_EPIC, SWRVE.GetResourceAttribute("ShopCards", "EpicCost", EpicCardCost) },
            { PriceListIds.LIST_PRICE_GALACTIC,  SWRVE.GetResourceAttribute("ShopCards", "GalacticCost", GalacticCardCost) }
        };

        raritiesAmounts = new Dictionary<PriceListIds, int>
        {
            { PriceListIds.LIST_PRICE_COMMON, SWRVE.GetResourceAttribute("ShopCards", "CommonAmount", CommonCardAmount) },
            { PriceListIds.LIST_PRICE_RARE, SWRVE.GetResourceAttribute("ShopCards", "RareAmount", RareCardAmount) },
            { PriceListIds.LIST_PRICE_EPIC, SWRVE.GetResourceAttribute("ShopCards", "EpicAmount", EpicCardAmount) },
            { PriceListIds.LIST_PRICE_GALACTIC,  SWRVE.GetResourceAttribute("ShopCards", "GalacticAmount", GalacticCardAmount) }
        };

        RerollCostText.text = RerollCost.ToString();

        for (int i = 0; i < ShopCardHandlers.Length; i++)
        {
            // Selecting any card raises it to the top of the tile's drawing order.
            ShopCardHandlers[i].CardSelectedEvent += moveCardToTop;
        }
    }

    protected virtual void Start()
    {
        if (GameData.Instance.ShopAvailableTokens.Count == 0)
        {
            rerollSkillHandlers();
        }
        else
        {
            for (int i = 0; i < ShopCardHandlers.Length; i++)
            {
                // Locked slots stay visible to show unlock progress. They still use their index i
                // in the saved list.
                if(ShopCardHandlers[i].IsSlotLocked())
                {
                    ShopCardHandlers[i].gameObject.SetActive(true);
                    ShopCardHandlers[i].Refresh();
                    continue;
                }

                // Slots past the end of the saved list, or whose saved id no longer matches a
                // skill, are hidden rather than rerolled.
                if (GameData.Instance.ShopAvailableTokens.Count <= i)
                {
                    ShopCardHandlers[i].gameObject.SetActive(false);
                    continue;
                }

                PioneerSkills pioneerSkills = GameData.Instance.getSkills();
                string skillId = GameData.Instance.ShopAvailableTokens[i];
                if (!pioneerSkills.SkillsDictionary.ContainsKey(skillId))
                {
                    ShopCardHandlers[i].gameObject.SetActive(false);
                    continue;
                }
                Skill skill = pioneerSkills.SkillsDictionary[skillId];
                ShopCardHandlers[i].gameObject.SetActive(skill != null);
                if (skill != null)
                {
                    // Amount and cost are set before SetSkill and Refresh, because Refresh reads
                    // both to compute the shown price.
                    ShopCardHandlers[i].SetCardAmount(raritiesAmounts[skill.UpgradePrices]);
                    ShopCardHandlers[i].SetCardCost(raritiesCosts[skill.UpgradePrices]);
                    ShopCardHandlers[i].SetSkill(skill);
                    ShopCardHandlers[i].Refresh();
                    
                }
            }
        }
    }

    private void updateAvailableSkills()
    {
        availableSkillsRarities = new Dictionary<PriceListIds, List<Skill>>();
        availableSkillsRarities.Add(PriceListIds.LIST_PRICE_COMMON, getAvailableSkills(PriceListIds.LIST_PRICE_COMMON));
        availableSkillsRarities.Add(PriceListIds.LIST_PRICE_RARE, getAvailableSkills(PriceListIds.LIST_PRICE_RARE));
        availableSkillsRarities.Add(PriceListIds.LIST_PRICE_EPIC, getAvailableSkills(PriceListIds.LIST_PRICE_EPIC));
        availableSkillsRarities.Add(PriceListIds.LIST_PRICE_GALACTIC, getAvailableSkills(PriceListIds.LIST_PRICE_GALACTIC));
    }

    private void rerollSkillHandlers()
    {
        updateAvailableSkills();

        // When the pool has more skills than there are unlocked slots, the skills currently on
        // show are taken out, so the new roll shows different cards. For example, with 10
        // available and 3 slots the current three are excluded. With 3 available and 3 slots they
        // stay eligible, so the slots can still be filled.
        if (availableSkillsRarities.Sum(x => x.Value.Count) >
            ShopCardHandlers.Count(x => !x.IsSlotLocked()))
        {
            for (int i = 0; i < GameData.Instance.ShopAvailableTokens.Count; i++)
            {
                PioneerSkills pioneerSkills = GameData.Instance.getSkills();
                string skillId = GameData.Instance.ShopAvailableTokens[i];
                if (!pioneerSkills.SkillsDictionary.ContainsKey(skillId))
                {
                    continue;
                }

                Skill skill = pioneerSkills.SkillsDictionary[skillId];
                if (skill != null)
                {
                    removeSkillFromAvailableList(skill);
                }
            }
        }

        // The saved lineup is cleared only after the old ids have been read above.
        // rerollShopCardHandler then appends one id per slot that gets a skill.
        GameData.Instance.ShopAvailableTokens = new List<string>();

        for (int i = 0; i < ShopCardHandlers.Length; i++)
        {
            rerollShopCardHandler(ShopCardHandlers[i]);
        }
    }
    
    public void OnEnable()
    {
		// Card 0 is put on top whenever the tile becomes active.
		moveCardToTop(0);
    }

    public void RerollButtonClicked()
    {
        if(GameData.Instance.getGems() >= RerollCost)
        {
            GameData.Instance.spendGems(RerollCost);
            GameData.Instance.savePlayerData();
            // The reroll runs 0.1 s later, while the spin from animateRerollSkillHandlers is
            // underway, so the cards change mid-turn.
            StartCoroutine(delayedReroll(0.1f));
			animateRerollSkillHandlers();

            SWRVE.SendPurchase("Shop_Reroll", "HC", RerollCost, 1);
        }
        else
        {
            GameData.Instance.notEnoughGemsForPurchase(RerollCost - GameData.Instance.getGems());
        }
    }

    IEnumerator delayedReroll(float delay)
    {
        yield return new WaitForSeconds(delay);
        rerollCards();
    }

    protected virtual void Update()
    {
        // For example, a timestamp of 1000 and a current time of 1600 give 900 - 600 = 300 seconds
        // left.
        long remaining = cardsAutoRerollTime - (Utils.getSystemTimestamp() - GameData.Instance.ShopTokenTimestamp);

        if (remaining <= 0)
        {
            // rerollCards resets the timestamp, so the display shows the full interval straight
            // away rather than a negative value.
            rerollCards();
            remaining = cardsAutoRerollTime;
        }

        RerollTimeText.text = string.Format(Localizer.text("SHOP_NEXT_CARDS_IN"), Utils.timeInSecondsToHMS(remaining, false));
    }

    private void rerollCards()
    {
        // The timestamp is set before rolling, because selectHandlerSkill seeds its random choices
        // from it.
        GameData.Instance.ShopTokenTimestamp = Utils.getSystemTimestamp();
        rerollSkillHandlers();
        GameData.Instance.savePlayerData();
    }

    private void animateRerollSkillHandlers()
    {
        for (int i = 0; i < ShopCardHandlers.Length; i++)
        {
            if(!ShopCardHandlers[i].IsSlotLocked())
            {
                ShopCardHandlers[i].AnimateReroll();
            }
        }
    }

    private void rerollShopCardHandler(ShopCardHandler shopCardHandler)
    {
        Skill skill = selectHandlerSkill(shopCardHandler);
        // A locked slot stays visible even when no skill is left for it, so its unlock progress
        // remains shown.
        shopCardHandler.gameObject.SetActive(skill != null || shopCardHandler.IsSlotLocked()); ;

        if (skill != null)
        {
            shopCardHandler.SetCardCost(raritiesCosts[skill.UpgradePrices]);
            shopCardHandler.SetCardAmount(raritiesAmounts[skill.UpgradePrices]);
            shopCardHandler.SetSkill(skill);
            // The chosen skill is removed from the pool, so later slots in the same roll cannot
            // get the same skill.
            removeSkillFromAvailableList(skill);
            GameData.Instance.ShopAvailableTokens.Add(skill.Id);
        }

        if (shopCardHandler.gameObject.activeSelf)
        {
            shopCardHandler.Refresh();
        }
    }

    /// <summary>
    /// A skill belongs to one rarity bucket only, so the search stops at the first bucket that
    /// holds it.
    /// </summary>
    private void removeSkillFromAvailableList(Skill skill)
    {
        foreach (KeyValuePair<PriceListIds, List<Skill>> availableSkill in availableSkillsRarities)
        {
            if (availableSkill.Value.Contains(skill))
            {
                availableSkill.Value.Remove(skill);
                break;
            }
        }
    }

    private Skill selectHandlerSkill(ShopCardHandler shopCardHandler)
    {
        // Unity's generator is re-seeded from the shop timestamp on every call, so the
        // Random.Range draw here starts from the same state for each slot in a roll. Results then
        // differ only through the shrinking pool and the slot's weights.
        UnityEngine.Random.InitState((int)GameData.Instance.ShopTokenTimestamp);
        List<Skill> skillsRarity = selectSkillsRarity(shopCardHandler);
        if (skillsRarity.Count > 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, skillsRarity.Count);
            Skill skill = skillsRarity[randomIndex];
            return skill;
        }
        return null;
    }

    private List<Skill> selectSkillsRarity(ShopCardHandler shopCardHandler)
    {
        List<PriceListIds> rarities = new List<PriceListIds>();
        List<float> rarityFrequency = new List<float>();

        // Only rarities with skills left take part, and each weight comes from this slot's own
        // frequencies, so different slots can favour different rarities.
        foreach (KeyValuePair<PriceListIds, List<Skill>> availableSkill in availableSkillsRarities)
        {
            if (availableSkill.Value.Count > 0)
            {
                rarities.Add(availableSkill.Key);
                
                rarityFrequency.Add(shopCardHandler.GetRaritiesFrequencies()[availableSkill.Key]);
            }
        }

        if (rarityFrequency.Count > 0)
        {
            int randomIndex = Utils.PickRandomIndex(rarityFrequency);
            // Returns the pool's own list, not a copy, so removals made later through
            // removeSkillFromAvailableList affect it.
            return availableSkillsRarities[rarities[randomIndex]];
        }
        // An empty list makes selectHandlerSkill return null, which leaves the slot without a
        // skill.
        return new List<Skill>();
    }

    private List<Skill> getAvailableSkills(PriceListIds rarity)
    {
        List<Skill> allSkills = allSkillsRarities[rarity];
        List<Skill> availableSkills = new List<Skill>();
        for (int i = 0; i < allSkills.Count; i++)
        {
            // A skill can be offered only if it is unlocked, still missing tokens and below max
            // level.
            if (!allSkills[i].IsLocked() && !allSkills[i].AreAllTokensFound() && !allSkills[i].IsMaxLevel())
            {
                availableSkills.Add(allSkills[i]);
            }
        }
        return availableSkills;
    }

    /// <summary>
    /// Cards before the index are moved last in ascending order, then cards after it in descending
    /// order, then the selected card last. For example, index 1 of four gives the sibling order 0,
    /// 3, 2, 1, so card 1 draws on top, followed by 2, then 3, then 0.
    /// </summary>
    private void moveCardToTop(int index)
    {
        for (int i = 0; i < index; i++)
        {
            ShopCardHandlers[i].transform.SetAsLastSibling();
        }
        for (int i = ShopCardHandlers.Length - 1; i > index; i--)
        {
            ShopCardHandlers[i].transform.SetAsLastSibling();
        }
        ShopCardHandlers[index].transform.SetAsLastSibling();
    }
}
