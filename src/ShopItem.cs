/*
 * Defines a shop asset that describes what one purchase grants (currencies, robot and armour
 * tiers, chests, a weapon skill, skill cards, tokens and a base building upgrade) and its price.
 * Awake replaces the gem and coin amounts, gem cost and value in cents with platform-specific
 * resource attributes, falling back to the serialized values. AssignItemToUserAccount applies each
 * non-empty reward to GameData in a fixed order; chests are gathered from the pending offer held
 * by ShopManager, so that offer must be generated before this runs. The two GetLocalized methods
 * build display text.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing.Security;
using UnityEngine.Purchasing;

[CreateAssetMenu(fileName = "NewShopItem", menuName = "Config/ShopItem")]

public class ShopItem : ScriptableObject {
    // This is the internal name of the item
    public string Name;
    public int ValueInCents;
    public Sprite ShopTileSprite;


    [Space(12f)]
    public int GemsAmount;
    public int CoinsAmount;
    public int CrystalsAmount;
    public bool SendCurrencyGivenEvent;
    public int RobotTier;
    public int ArmourTier;
    public TokenCurrencyChest Chest;
    public List<WeaponIds> WeaponIds;
    public int GemsCost;
    /// <summary>
    /// Each entry is "skillId count" separated by a space, where skillId is ALL_CARDS,
    /// WEAPON_CARDS, GEAR_CARDS, SKILL_CARDS or one skill's Id, e.g. "ALL_CARDS 5".
    /// </summary>
    public List<string> SkillCards;
    public List<string> Tokens;
    public string DescriptionText;
    public Sprite CurrencyIcon;

    [Space(12f)]
    [Header("Base Building Upgrade")]
    [Tooltip("A: Armor Workshop\n" +
             "B: CrystalsGenerator\n" +
             "C: Coins Mint\n" +
             "D: Research Lab\n" +
             "E: Robot Workshop\n" +
             "F: Crystals Storage")]
    public BaseBuildingType BuildingType;
    [Range(1, 6)]
    public int UpgradeToLevel;

    public bool IsNonConsumable;
    /// <summary>
    /// Passed as the source label when gems or coins are added.
    /// </summary>
    public string PurchaseSource = "Purchase";


    protected virtual void Awake() {
        // this.name is the asset's name, so an asset named "GemsPackSmall" reads the key
        // "GemsAmountGemsPackSmall"; the current field value is the fallback.
        GemsAmount = SWRVE.GetPlatformSpecificResourceAttribute<int>("ShopItems", "GemsAmount" + this.name, GemsAmount);
        CoinsAmount = SWRVE.GetPlatformSpecificResourceAttribute<int>("ShopItems", "CoinsAmount" + this.name, CoinsAmount);
        GemsCost = SWRVE.GetPlatformSpecificResourceAttribute<int>("ShopItems", "GemsCost" + this.name, GemsCost);
        // This lookup uses a different resource group and keys on the asset name alone.
        ValueInCents = SWRVE.GetPlatformSpecificResourceAttribute<int>("ItemsValues", this.name, ValueInCents);
    }

    public void AssignItemToUserAccount() {
        // Give premium currency
        if (GemsAmount != 0) 
            GameData.Instance.addGems(GemsAmount, PurchaseSource, SendCurrencyGivenEvent);
        
        if (CoinsAmount != 0) 
            GameData.Instance.addCoins(CoinsAmount, PurchaseSource, SendCurrencyGivenEvent);
        
        if (RobotTier != 0) {
            GameData.Instance.setRobotTier(RobotTier);
        }
        if (ArmourTier != 0) {
            GameData.Instance.setPlayerArmourTier(ArmourTier);
        }
        // This item's Chest only gates the step; the chests shown come from every item in the
        // pending offer that has one.
        if (Chest != null) {
            
            List<TokenCurrencyChest> chestItems = ShopManager.Instance
                .GetPotencialPurchaseOffer()
                .Offer
                .ShopItems
                .FindAll(x => x.Chest != null)
                .Select(x => x.Chest)
                .ToList();

            if (chestItems.Count > 0) {
                // we need to re-fetch the chest opening panel because it may have been destoryed
                // if the user purchased from the shop panel.

                if (ShopManager.Instance.ChestOpeningPanel == null) {
                    ShopManager.Instance.ChestOpeningPanel = GameObject.FindObjectOfType<MenuStateManager>().ShopPanelHandler.chestOpeningPanel;
                }
                
                    // generate currency chest opening panel
                    ShopManager.Instance.ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>();
                    ShopManager.Instance.ChestOpeningPanel.ChestsConfigs = chestItems;
                    ShopManager.Instance.ChestOpeningPanel.SendPurchaseAnalytics = false;

                    // start chest opening ui
                    ShopManager.Instance.ChestOpeningPanel.gameObject.SetActive(true);
            }
        }
        if (WeaponIds != null && WeaponIds.Count > 0) {
            // Only the first weapon ID is used, and it grants that weapon's first upgrade skill as
            // bought.
            WeaponSpecs weaponSpecs = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(WeaponIds[0]);
            GameData.Instance.AddBoughtSkillId(weaponSpecs.WeaponUpgradeSkills[0].Id);

        }

        if (SkillCards != null && SkillCards.Count > 0) {
            for (int i = 0; i < SkillCards.Count; i++) {
                givePlayerSkillCard(SkillCards[i]);
            }
        }
        if (Tokens != null && Tokens.Count > 0) {
            for (int i = 0; i < Tokens.Count; i++) {
                // Ids are upper-cased first, and each entry gives exactly one token, so a repeated
                // entry gives one token per occurrence.
                GameData.Instance.addTokens(Tokens[i].ToUpper(), 1);
            }
        }

        // Both a building type and a positive level are required, and the upgrade is skipped when
        // the scene has no BaseController.
        if (BuildingType != BaseBuildingType.None && UpgradeToLevel > 0) {
            BaseController baseController = GameObject.FindObjectOfType<BaseController>();

            if (baseController != null) {
                baseController.AddBuildingAtLevel(BuildingType, UpgradeToLevel, isWorldSpaceLevel: true);
            }
        }

    }

    /// <summary>
    /// Entries with fewer than two parts are logged and skipped and extra parts are ignored; a
    /// non-numeric count makes int.Parse throw, and an unknown single skill Id makes First throw.
    /// </summary>
    private void givePlayerSkillCard(string skillCardString) {
        string[] split = skillCardString.Split(' ');
        if (split.Length < 2) {
            Debug.LogError("Error parsing skill cards data in ShopItem");
            return;
        }

        string skillId = split[0];
        int cardMaxes = int.Parse(split[1]);

        PioneerSkills playerSkills = GameData.Instance.getSkills();
        List<Skill> skillsInCategories = new List<Skill>();

        if (skillId.Equals("ALL_CARDS")) {
            skillsInCategories = playerSkills.SkillsDictionary.Values.ToList();
        } else if (skillId.Equals("WEAPON_CARDS")) {
            skillsInCategories = playerSkills.SkillsDictionary.Values.Where(x => x.Category == playerSkills.WeaponSkill).ToList();
        } else if (skillId.Equals("GEAR_CARDS")) {
            skillsInCategories = playerSkills.SkillsDictionary.Values.Where(x => x.Category == playerSkills.ActiveSkill).ToList();
        } else if (skillId.Equals("SKILL_CARDS")) {
            skillsInCategories = playerSkills.SkillsDictionary.Values.Where(x => x.Category == playerSkills.PassiveSkill).ToList();
        } else {
            Skill skillWithId = playerSkills.SkillsDictionary.Values.First(x => x.Id.Equals(skillId));
            skillsInCategories = new List<Skill> { skillWithId };
        }

        // for each skill with this id give amountOfMaxesForSkill number of maxes
        for (int i = 0; i < skillsInCategories.Count; i++) {

            int numberOfTokensToMaxSkill = skillsInCategories[i].GetAmountOfTokensNeededToMax();

            // The count caps the tokens given per skill: with "WEAPON_CARDS 5", a skill needing 3
            // more tokens to max gets 3 and one needing 8 gets 5.
            int amountOfTokensToGive = Mathf.Min(cardMaxes, numberOfTokensToMaxSkill);

            GameData.Instance.addTokens(skillsInCategories[i].Id, amountOfTokensToGive);
        }
    }

    /// <summary>
    /// Returns the first positive amount in the order coins, gems, crystals as a plain number, and
    /// localizes the description only when none is positive.
    /// </summary>
    public string GetLocalizedDescription() {
        if (CoinsAmount > 0) {
            return CoinsAmount.ToString();
        } else if (GemsAmount > 0) {
            return GemsAmount.ToString();
        } else if (CrystalsAmount > 0) {
            return CrystalsAmount.ToString();
        }
        // Replace raw text with theming brackets with localized text
        return Localizer.LocalizeBracketsText(DescriptionText);
    }

    /// <summary>
    /// Name is a localization key; for tiered items the localized text is used as a format string
    /// with the tier inserted, and armour is checked before robot.
    /// </summary>
    public string GetLocalizedName() {
        // replace hard-coded text with localized text
        if (ArmourTier > 0) {
            return string.Format(Localizer.text(Name), ArmourTier);
        } else if (RobotTier > 0) {
            return string.Format(Localizer.text(Name), RobotTier);
        } else {
            // for all other types, use localized name
            return Localizer.text(Name);
        }
    }
}
