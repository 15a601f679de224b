/*
 * Holds one player's saved progress, currencies, purchases, settings, tutorial and trophy state,
 * and converts it between storage forms. Eight key values (level, xp remainder, and the coin, gem
 * and crystal balances and totals) can live in three places: legacy plain ints, ObscuredInt
 * fields, and slots of a lazily created MemoryBox reached through the mb_ properties. The migrate
 * methods move each value forward along that chain, plain int to ObscuredInt to box.
 * migrateSaveData upgrades a loaded save step by step from its saveDataVersion, fills null lists
 * and missing trophy entries, then stamps the current version. convertToJsonBytes copies the box
 * and the generic lists into serializable fields, serializes with JsonUtility and then reverses
 * the copy, while migrateFromJson rebuilds the generic lists from those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
[DataContract]
public class PlayerData
{
	/// <summary>
	/// Sizes equippedActiveSkills in the constructor; every slot starts as PLAYER_SKILL_NONE.
	/// </summary>
	public const int NUMBER_OF_SKILL_SLOTS = 3;
	public const int NUMBER_OF_PLAYER_WEAPONS = 3;
	/// <summary>
	/// Matches the two FreeChestData(0) entries that migrateSaveData creates for a brand-new save.
	/// </summary>
	public const int NUMBER_OF_FREE_CHESTS = 2;

	[DataMember]
	public WeaponIds activeWeapon;

	[DataMember]
	public string playerName;

	[DataMember]
	public string playerFaceBookID;

	[DataMember]
	public ObscuredBool isPlayerCheat;

    [DataMember]
    public int saveDataVersion;

    [DataMember]
    public long profileCreationTimestamp;

    // obscured variables

	[DataMember]
	private int xpRest;

	/// <summary>
	/// Each ob_ field is the middle stage for its value. migrateToObscured fills it from the legacy
	/// int, and migrateObscuredToMemoryBox then empties it into the box. During convertToJsonBytes
	/// it also carries the box value into the JSON output.
	/// </summary>
	[DataMember]
	public ObscuredInt ob_xpRest;

	/// <summary>
	/// Legacy plain storage, read only by migrateToObscured. Once its value has been moved to the
	/// ObscuredInt twin, it is set back to 0. A value of 0 is treated as "nothing to migrate".
	/// </summary>
	[DataMember]
	private int level;

	[DataMember]
	public ObscuredInt ob_level;

	[DataMember]
	private int coins;

	[DataMember]
	public ObscuredInt ob_coins;

	[DataMember]
	private int gems;

	[DataMember]
	public ObscuredInt ob_gems;

    [DataMember]
    private int crystals;

    [DataMember]
    public ObscuredInt ob_crystals;

    [DataMember]
    public ObscuredInt rankPoints;

    [DataMember]
    public ObscuredInt totalRankPoints;

    [DataMember]
    public ObscuredInt rankLevel;

    [DataMember]
    public int usedItems;

	[DataMember]
	public int totalMissionNo;

	[DataMember]
	public int totalKills;

	[DataMember]
	public int totalKillsBosses;

	[DataMember]
	public int totalDeaths;

	[DataMember]
	private int totalCoins;

    [DataMember]
    public ObscuredInt ob_totalCoins;

	[DataMember]
	private int totalGems;

    [DataMember]
    public ObscuredInt ob_totalGems;

    [DataMember]
    private int totalCrystals;

	[DataMember]
	public ObscuredInt ob_totalCrystals;
    
	[DataMember]
	public long shopTokenTimestamp;

    [DataMember]
    public List<string> shopAvailableTokens;

    [DataMember]
    public long shopFreeCoinsClaimTimestamp;

    [DataMember]
    public long shopFreeGemsClaimTimestamp;

    [DataMember]
    public long shopRewardedVideoCoinsTimestamp;

    [DataMember]
    public long shopRewardedVideoGemsTimestamp;

    [DataMember]
    public int shopFreeCoinsClaimedCount;

    [DataMember]
    public int shopFreeGemsClaimedCount;

    // v4.0.1 variables
    [DataMember]
    public List<SavedLevel<EnemyIds>> killCounts;

    /// <summary>
    /// Flat copy of killCounts that exists only while convertToJsonBytes runs, or just after a JSON
    /// load until migrateFromJson consumes it. Both paths reset it to null afterwards. json_tokens
    /// and json_skills follow the same pattern.
    /// </summary>
    [DataMember]
    [SerializeField]
    List<SavedLevelEnemyIds> json_killCounts;

    [DataMember]
    public List<SavedLevel<string>> tokens;

    [DataMember]
    [SerializeField]
    List<SavedLevelString> json_tokens;

    [DataMember]
    public List<SavedLevel<string>> skills;

    [DataMember]
    [SerializeField]
    List<SavedLevelString> json_skills;
    
	/// <summary>
	/// Cleared by the galaxy reset block in migrateSaveData for saves at version 9 or below,
	/// together with collectedStars, highestCompletedLevelIndex and starsCount.
	/// </summary>
	[DataMember]
	public List<byte> completedObjectives;

	[DataMember]
	public int highestCompletedLevelIndex;

	[DataMember]
	public List<byte> collectedStars;

	[DataMember]
	public int starsCount;

    // v3.4.3 variables
    [DataMember]
    public SkillIds[] equippedActiveSkills;

    [DataMember]
    public List<string> boughtSkillsIds;

    /// <summary>
    /// A new save gets exactly two entries, each built with FreeChestData(0).
    /// </summary>
    [DataMember]
    public List<FreeChestData> freeChests;

    [DataMember]
    public int totalFreeChests;

    [DataMember]
    public BaseBuilderData baseBuilderData;

    [DataMember]
    public bool tutorialFirstGameplayCompleted;

    [DataMember]
    public bool tutorialSecondGameplayCompleted;

    [DataMember]
    public bool tutorialMedkitGameplayCompleted;

    [DataMember]
    public bool tutorialAbilityUpgradeCompleted;

    [DataMember]
    public bool tutorialTrophyRoomCompleted;

    [DataMember]
    public bool tutorialGearUpgradeCompleted;
    
    [DataMember]
    public bool tutorialDailyRewardsCompleted;

    [DataMember]
    public bool tutorialXeldarEscapedCompleted;

    // v3.4.6 variables
    [DataMember]
    public List<string> verifiedPurchasesIds;

    [DataMember]
    public List<float> verifiedPurchasesDollarPrices;

    [DataMember]
    public List<string> seenSpecialOfferIds;

    // v3.4.8 variables
    [DataMember]
    public List<string> seenOfferPopups;

    // v4.0.1 variables
    [DataMember]
    public int totalNumberOfPurchasedIAPS;

    [DataMember]
    public long lastIAPTimestamp;

    [DataMember]
    public float totalUSDSpent;
 
    [DataMember]
    public List<string> restoredPurchasesIds;

    [DataMember]
    public bool shouldResotreGenerateNewOffer;

    [DataMember]
    public bool automaticRestorationProcessCompleted; // true if process was completed and players were given 1 min until shown the buy offer popup again

    // v4.0.7 variables
    [DataMember]
    public int DisplayedSpecialOffer_AveragePurchaseCostCents;

    [DataMember]
    public int DisplaySpecialOffer_RandomOffer;

    [DataMember]
    public bool SawWelcomeOfferPopup1; // Track whether the user has seen the very first welcome offer popup

    [DataMember]
    public bool SawWelcomeOfferPopup3; // Track whether the user has seen the 2nd welcome offer popup

    [DataMember]
    public bool BaseBuildingUpgradeOffer1IsAvailable; // Track whether the offer was made available in the main menu

    [DataMember]
    public bool SawBaseBuildingUpgradeOffer1; // Track whether the user has seen the base building upgrade offer popup

    [DataMember]
    public bool SawRateUsPopup;

    [DataMember]
    public long specialOfferTimestamp;

    [DataMember]
    public long specialOfferNotificationTimestamp;

    [DataMember]
    public int levelRewardGiven;

    [DataMember]
    public long customOfferTimestamp;

    [DataMember]
    public int displayedCustomOfferIndex;

    [DataMember]
    public string lastSpecialOfferName;

    [DataMember]
    public string lastSpecialOfferIdSuffix;
    
    [DataMember]
    public List<string> lastSpecialOfferItems;

    [DataMember]
    public string currentOfferName;

    [DataMember]
    public List<string> currentOfferItems;

    [DataMember]
    public bool AchievementRookie;

    [DataMember]
    public bool AchievementHunter;

    [DataMember]
    public bool AchievementRealPioneer;

    [DataMember]
    public bool AchievementExplorer;

    [DataMember]
    public bool AchievementPragmatic;

    [DataMember]
    public bool DesertPlanetFinished;

    [DataMember]
    public bool JunglePlanetFinished;

    [DataMember]
    public bool ArcticPlanetFinished;

    // v4.2.4 variables - weapons fat save
    [DataMember]
    public bool WEAPON_PLAYER_DEFAULT_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_FLAMER_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_SHOTGUN_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_HAND_CANNON_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_MACHINE_GUN_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_LASER_GUN_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_TESLA_GUN_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_PLASMA_EMITTER_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_RAY_GUN_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_PULSE_CARBINE_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_ENERGY_SHOTGUN_Unlocked;

    // v4.2.4 variables - settings
    [DataMember]
    public bool soundEnabled;

    [DataMember]
    public bool musicEnabled;

    [DataMember]
    public bool FirstGooglePlayLoginAsked; // v4.2.5 - Connectivity options fix

    [DataMember]
    public bool DoNotAutomaticallyAuthGooglePlay; // v4.2.5 - Connectivity options fix

    [DataMember]
    public bool UserCancelledAutoAuthGooglePlay; // v4.2.5 - Connectivity options fix

    [DataMember]
    public ControlsType controlsType;

    [DataMember]
    public DifficultyData difficultyData;

    [DataMember]
    public int lastCinematicSector;

    [DataMember]
    public bool allowedNotifications;

    [DataMember]
    public bool baseUnlockedNotificationSeen;

    [DataMember]
    public int sessionCount;

	/// <summary>
	/// Set to 0 for saves at version 1 or below.
	/// </summary>
	[DataMember]
	public int lastSWIMValidAccountId;
    // v5.2.0
    [DataMember]
    public string language;

    [DataMember]
    public int guarantedCompletedSectorHint;

    // v5.2.3
    [DataMember]
    public List<int> liveEventProgress;

    [DataMember]
    public long liveEventEndTimestamp;

    [DataMember]
    public int liveEventPlayedCount;

    [DataMember]
    public long liveEventNotificationTimestamp;

    [DataMember]
    public List<float> liveEventBestTimes;

    [DataMember]
    public List<LastTournamentResult> lastLiveEventTournamentsResults;

    [DataMember]
    public long lastTournamentEndTimestamp;

    [DataMember]
    public int tournament1stPlaceCount;

    // v5.2.9

    [DataMember]
    public float MsxVolume;

    [DataMember]
    public float SfxVolume;

	[DataMember]
	public bool PlayerBloodVisible;

    // v5.2.10
    [DataMember]
    public bool swrvePopupsDisabled;

    [DataMember]
    public bool IsBuildCheater;

    [DataMember]
    public bool IsAdsCheater;

    /// <summary>
    /// Replaced with an empty list by migrateSaveData when it loads as null, like the other lists
    /// checked there.
    /// </summary>
    [DataMember]
    public List<SWIMManager.TournamentEndMessage> TournamentEndMessages;

    /// <summary>
    /// Runs only when the object is built with new. Fills every skill slot with PLAYER_SKILL_NONE
    /// so that no slot holds the enum's default value.
    /// </summary>
    public PlayerData()
    {
        equippedActiveSkills = new SkillIds[NUMBER_OF_SKILL_SLOTS];
        for (int i = 0; i < equippedActiveSkills.Length; i++)
        {
            equippedActiveSkills[i] = SkillIds.PLAYER_SKILL_NONE;
        }
    }

    /// <summary>
    /// Has no field of its own. It reads and writes slot memHandleXPRest of the MemoryBox, so the
    /// first access through any mb_ property creates the box. Because the property is a DataMember,
    /// a data-contract serializer sees it as a plain int. The seven sibling properties work the
    /// same way, each with its own handle.
    /// </summary>
    [DataMember]
    public int mb_xpRest
    {
        get { return GetMemBox().Read<int>(memHandleXPRest); }
        set { GetMemBox().Write<int>(memHandleXPRest, value); }
    }

    [DataMember]
    public int mb_level
    {
        get { return GetMemBox().Read<int>(memHandleLevel); }
        set { GetMemBox().Write<int>(memHandleLevel, value); }
    }

    [DataMember]
    public int mb_coins
    {
        get { return GetMemBox().Read<int>(memHandleCoins); }
        set { GetMemBox().Write<int>(memHandleCoins, value); }
    }

    [DataMember]
    public int mb_gems
    {
        get { return GetMemBox().Read<int>(memHandleGems); }
        set { GetMemBox().Write<int>(memHandleGems, value); }
    }

    [DataMember]
    public int mb_crystals
    {
        get { return GetMemBox().Read<int>(memHandleCrystals); }
        set { GetMemBox().Write<int>(memHandleCrystals, value); }
    }

    [DataMember]
    public int mb_totalCoins
    {
        get { return GetMemBox().Read<int>(memHandleTotalCoins); }
        set { GetMemBox().Write<int>(memHandleTotalCoins, value); }
    }

    [DataMember]
    public int mb_totalGems
    {
        get { return GetMemBox().Read<int>(memHandleTotalGems); }
        set { GetMemBox().Write<int>(memHandleTotalGems, value); }
    }

    [DataMember]
    public int mb_totalCrystals
    {
        get { return GetMemBox().Read<int>(memHandleTotalCrystals); }
        set { GetMemBox().Write<int>(memHandleTotalCrystals, value); }
    }
    
    /// <summary>
    /// Exposes the inner dictionary of trophiesData. It dereferences trophiesData directly, so it
    /// throws if accessed before initTrophiesData has run or before a save containing trophies has
    /// been loaded.
    /// </summary>
    public Dictionary<string, SavedTrophyData> TrophiesData
    {
        get
        {
            return trophiesData.dictionary;
        }
    }

    /// <summary>
    /// Creates the box on first call with memHandleCount slots and reuses it afterwards. Lazy
    /// creation also covers an instance built without its constructor or field initializers
    /// running, as a deserializer may do.
    /// </summary>
    public MemoryBox GetMemBox()
    {
        return this.MemBox ?? (this.MemBox = new MemoryBox(memHandleCount));
    }

    /// <summary>
    /// Not a DataMember and not marked SerializeField, so neither serializer writes it. Its values
    /// reach a save only through the mb_ properties or through the ob_ copies made in
    /// convertToJsonBytes.
    /// </summary>
    private MemoryBox MemBox;

    /// <summary>
    /// Slot indices into the MemoryBox, one per mb_ property. A new value needs a fresh index below
    /// memHandleCount, and memHandleCount must be raised to match.
    /// </summary>
    public const int memHandleXPRest = 0;
    public const int memHandleLevel = 1;
    public const int memHandleCoins = 2;
    public const int memHandleGems = 3;
    public const int memHandleCrystals = 4;
    public const int memHandleTotalCoins = 5;
    public const int memHandleTotalGems = 6;
    public const int memHandleTotalCrystals = 7;
    /// <summary>
    /// Number of slots the box is created with; the handles 0 through 7 must all be below it.
    /// </summary>
    public const int memHandleCount = 8;

    /// <summary>
    /// Gives a random default name. UnityEngine.Random.Range with int arguments excludes its upper
    /// bound, so the suffix is a six-digit number from 100000 to 999998, for example
    /// "PLAYER482913".
    /// </summary>
    public void PostConstruct()
    {
        playerName = "PLAYER" + Random.Range(100000, 999999);
    }

    /// <summary>
    /// Moves each legacy int into its ObscuredInt twin, but only when the legacy value is nonzero
    /// and larger. For example, coins 500 with ob_coins 200 gives ob_coins 500 and coins 0. Coins
    /// 100 with ob_coins 200 leaves both fields as they are.
    /// </summary>
    void migrateToObscured()
    {
        if (this.coins != 0 && this.coins > this.ob_coins)
        {
            this.ob_coins = this.coins;
            this.coins = 0;
        }

        if (this.gems != 0 && this.gems > this.ob_gems)
        {
            this.ob_gems = this.gems;
            this.gems = 0;
        }

        if (this.totalCoins != 0 && this.totalCoins > this.ob_totalCoins)
        {
            this.ob_totalCoins = this.totalCoins;
            this.totalCoins = 0;
        }

        if (this.totalGems != 0 && this.totalGems > this.ob_totalGems)
        {
            this.ob_totalGems = this.totalGems;
            this.totalGems = 0;
        }

        if (this.xpRest != 0 && this.xpRest > this.ob_xpRest)
        {
            this.ob_xpRest = this.xpRest;
            this.xpRest = 0;
        }
        
        if (this.level != 0 && this.level > this.ob_level)
        {
            this.ob_level = this.level;
            this.level = 0;
        }
        
        if (this.crystals != 0 && this.crystals > this.ob_crystals)
        {
            this.ob_crystals = this.crystals;
            this.crystals = 0;
        }
        
        if (this.totalCrystals != 0 && this.totalCrystals > this.ob_totalCrystals)
        {
            this.ob_totalCrystals = this.totalCrystals;
            this.totalCrystals = 0;
        }
    }

    /// <summary>
    /// Copies all eight box values into the ObscuredInt fields without any condition, including
    /// zeros. convertToJsonBytes calls it just before serializing, so that the JSON carries the box
    /// contents.
    /// </summary>
    public void migrateMemoryBoxToObscured()
    {
        this.ob_level = this.mb_level;
        this.ob_xpRest = this.mb_xpRest;
        this.ob_coins = this.mb_coins;
        this.ob_totalCoins = this.mb_totalCoins;
        this.ob_gems = this.mb_gems;
        this.ob_totalGems = this.mb_totalGems;
        this.ob_crystals = this.mb_crystals;
        this.ob_totalCrystals = this.mb_totalCrystals;
    }

    /// <summary>
    /// Same rule as migrateToObscured, one stage later: a nonzero ObscuredInt that exceeds the box
    /// value replaces it, then the ObscuredInt is zeroed. When the two are equal, as right after
    /// migrateMemoryBoxToObscured, nothing moves and the ObscuredInt keeps its copy.
    /// </summary>
    public void migrateObscuredToMemoryBox()
    {
        if (this.ob_coins != 0 && this.ob_coins > mb_coins)
        {
            this.mb_coins = this.ob_coins;
            this.ob_coins = 0;
        }

        if (this.ob_gems != 0 && this.ob_gems > mb_gems)
        {
            this.mb_gems = this.ob_gems;
            this.ob_gems = 0;
        }

        if (this.ob_totalCoins != 0 && this.ob_totalCoins > mb_totalCoins)
        {
            this.mb_totalCoins = this.ob_totalCoins;
            this.ob_totalCoins = 0;
        }

        if (this.ob_totalGems != 0 && this.ob_totalGems > mb_totalGems)
        {
            this.mb_totalGems = this.ob_totalGems;
            this.ob_totalGems = 0;
        }

        if (this.ob_xpRest != 0 && this.ob_xpRest > mb_xpRest)
        {
            this.mb_xpRest = this.ob_xpRest;
            this.ob_xpRest = 0;
        }

        if (this.ob_level != 0 && this.ob_level > mb_level)
        {
            this.mb_level = this.ob_level;
            this.ob_level = 0;
        }
        
        if (this.ob_crystals != 0 && this.ob_crystals > mb_crystals)
        {
            this.mb_crystals = this.ob_crystals;
            this.ob_crystals = 0;
        }
        
        if (this.ob_totalCrystals != 0 && this.ob_totalCrystals > mb_totalCrystals)
        {
            this.mb_totalCrystals = this.ob_totalCrystals;
            this.ob_totalCrystals = 0;
        }
    }

    /* Saving data structure changelog
	1: activeWeapon
	1: playerName
	1: killCounts (previousKillCount) - using NGUI.Dictionary back then
	1: tokens
	1: skills
    1: completedObjectives
    1: highestCompletedLevelIndex
    1: collectedStars
    1: starsCount
    2: xpRest
    2: level
    2: coins
    2: gems
    2: equippedActiveSkills
    2: boughtSkillsIds
    2: freeChests
    2: totalFreeChests
    2: baseBuilderData
    2: tutorialFirstGameplayCompleted
    2: tutorialDailyRewardsCompleted
    2: tutorialXeldarEscapedCompleted
    (v4.0.1) 3: profileCreationTimestamp
    (v4.0.1) 3: playerFacebookId // no longer in use (variable is null by default)
    (v4.0.1) 3: collectedStars data type List<byte> instead of List<PlayerData.SavedLevelByte>
    (v4.0.1) 3: totalNumberOfPurchasedIAPS
    (v4.0.1) 3: totalUSDSpent
	(v4.0.1) 3: restoredPurchasesIds
    3++: plus all changes from previous versions
    4: MsxVolume, SfxVolume float values
    5: currentOfferName
    5: lastTournamentEndTimestamp
    7++: migrateOldItemsUnlockedByLevel enables a few skills that were enabled by level at the start of implementation of the feature
    9: clear up information about completed levels and collected stars
    9++: sectors were added after this save version release, for purpose of keeping achievement and starting level display correct galaxy reset introduced (DynamicLevelsManager + difficultyData and RecalculateStarsCount)
     */

    public void migrateSaveData()
    {
        // The version checks are cumulative, not exclusive, so a save runs every block whose bound
        // is at or above its version. A new save (version 0) runs all of them. A save at version 3
        // skips the first three blocks and runs those for 3, 4, 5, 7 and 9, plus the version 8
        // trophy step further down.
        if (saveDataVersion <= 0)
        {
            activeWeapon = WeaponIds.WEAPON_PLAYER_DEFAULT;
            playerName = string.Empty;

            killCounts = new List<SavedLevel<EnemyIds>>();
            tokens = new List<SavedLevel<string>>();
            skills = new List<SavedLevel<string>>();

            freeChests = new List<FreeChestData>()
            {
                new FreeChestData(0),
                new FreeChestData(0)
            };

            baseBuilderData = new BaseBuilderData();
            soundEnabled = true;
            musicEnabled = true;
            controlsType = ControlsType.CONTROLS_STICK_ATTACK_BUTTON;
            difficultyData = new DifficultyData();
            shopAvailableTokens = new List<string>();
            lastCinematicSector = 1;
            allowedNotifications = false;
            crystals = 0;
            sessionCount = 0;
            verifiedPurchasesIds = new List<string>();
            verifiedPurchasesDollarPrices = new List<float>();
            restoredPurchasesIds = new List<string>();
            seenSpecialOfferIds = new List<string>();
            boughtSkillsIds = new List<string>();
            baseBuilderData.BuildingCompletedSlotIdForNotification = -1;
        }

        // v4.0.1
        if (saveDataVersion <= 1)
        {
            // Saves from version 1 or earlier get the current time as their creation timestamp, so
            // the profile's age is counted from this migration.
            profileCreationTimestamp = Utils.getSystemTimestamp();
            collectedStars = new List<byte>();
            totalNumberOfPurchasedIAPS = 0;
            lastIAPTimestamp = 0;
            totalUSDSpent = 0;
            lastSWIMValidAccountId = 0;
        }

        if (saveDataVersion <= 2)
        {
            // Writes the legacy int, not the box. The two migration calls below carry it forward:
            // with ob_level 0 and mb_level 0, it becomes ob_level 1, then mb_level 1, and both
            // legacy and ObscuredInt end at 0.
            level = 1;
            guarantedCompletedSectorHint = -1;
            liveEventEndTimestamp = -1;
            liveEventPlayedCount = 0;
            liveEventNotificationTimestamp = 0;
        }

        if (saveDataVersion <= 3)
        {
            MsxVolume = 0.85f;
            SfxVolume = 0.85f;
        }

        if (saveDataVersion <= 4)
        {
        }

        if (saveDataVersion <= 5)
        {
            currentOfferName = string.Empty;
            lastTournamentEndTimestamp = -1;
        }
        if (saveDataVersion <= 7)
        {
            // distinct all entries from the list
            verifiedPurchasesIds = verifiedPurchasesIds.Distinct().ToList();
            // Grants skills and weapons based on GameData.Instance.getPlayerLevel(), so it relies
            // on that level being readable at this point of loading.
            migrateOldItemsUnlockedByLevel();
        }
        if (saveDataVersion <= 9)
        {
            // galaxy reset
            difficultyData = new DifficultyData();
            completedObjectives = new List<byte>();
            collectedStars = new List<byte>();
            highestCompletedLevelIndex = -1;
            starsCount = 0;
            // Versions 1 to 9 set the popup flag to true. A fresh save arrives with version 0, so
            // new players get false.
            shouldShowGalaxyResetPopup = saveDataVersion > 0; //if player generates the save data out of previous version of savedatas, popup will be displayed, else new players won't be bothered wth popup
        }

        // The order matters: legacy ints must reach the ObscuredInt fields before the next call
        // moves them into the box.
        migrateToObscured();

        migrateObscuredToMemoryBox();

        if (boughtSkillsIds == null)
        {
            boughtSkillsIds = new List<string>();
        }

        // Way to lazily fix problems with levelRewardGiven
        if(levelRewardGiven < (mb_level-2))
        {
            // Raises levelRewardGiven to two below the box level when it lags. For example,
            // mb_level 10 with levelRewardGiven 4 gives 8. It reads mb_level, so it must come
            // after the box migration above.
            levelRewardGiven = (mb_level - 2);
        }

        // MEK and Klip's Assault Jetpack must always be unlocked
        if (levelRewardGiven < 3)
        {
            // Floor applied after the step above. With mb_level 1, the first step yields -1, and
            // this raises it to 3.
            levelRewardGiven = 3;
        }

        if(seenOfferPopups == null)
        {
            seenOfferPopups = new List<string>();
        }

        if(currentOfferItems == null)
        {
            currentOfferItems = new List<string>();
        }
        
        if (liveEventBestTimes == null)
        {
            liveEventBestTimes = new List<float>();
        }

        if (lastLiveEventTournamentsResults == null)
        {
            lastLiveEventTournamentsResults = new List<LastTournamentResult>();
        }
        if (TournamentEndMessages == null)
        {
            TournamentEndMessages = new List<SWIMManager.TournamentEndMessage>();
        }
        if (liveEventProgress == null)
        {
            liveEventProgress = new List<int>();
        }

        if (TrophiesNotificationsQueue == null)
        {
            TrophiesNotificationsQueue = new List<string>();
        }


        // A save with no trophy map gets a new one, filled with every known trophy, and
        // retroactive activation runs once. An existing map only receives entries for trophy ids
        // it lacks. GameData.Instance.InitTrophiesAmount runs in both cases.
        if (trophiesData == null)
        {
            // init
            this.initTrophiesData();
            this.fillTrophiesData();
            GameData.Instance.InitTrophiesAmount();
            TrophiesManager.RetroactivelyActivateTrophies();
        }
        else
        {
            // add missing ones
            this.fillTrophiesData();
            GameData.Instance.InitTrophiesAmount();
        }

        // Runs on every migration, unlike the general retroactive activation above, which only
        // runs when the map is first created.
        TrophiesManager.RetroactivelyActivateBaseBuildingTrophies();

        // Reads and writes GameData.Instance instead of this object's fields: the escaped flag is
        // forced on there whenever daily rewards is already marked complete there.
        if (GameData.Instance.tutorialDailyRewardsCompleted)
        {
            GameData.Instance.tutorialXeldarEscapedCompleted = true;
        }

        if (saveDataVersion <= 8)
        {
            // Must follow the trophy setup above, because it looks up this trophy by key in
            // GameData's trophy dictionary.
            Trophy buyCardsTrophy = GameData.Instance.getTrophies().TrophiesDictionary["TROPHY_BUY_CARDS_GOLD"];
            // Keeps whichever count is larger. For example, BoughtCardsCount 2 with trophy
            // progress 5 becomes 5.
            BoughtCardsCount = Mathf.Max(BoughtCardsCount, TrophiesManager.GetPlayerTrophyProgress(buyCardsTrophy));
        }

        // Stamping the current version last makes every block above run only once per save,
        // provided this object is saved afterwards.
        saveDataVersion = GameData.Instance.getSaveVersion(); // always upgrade the version
    }

    // this method is run once per save that is generated before adding new items into the game
    private void migrateOldItemsUnlockedByLevel()
    {
        // Each call grants the id if the player level is at least the given requirement. A
        // requirement of 0 grants the item to any level that is not negative.
        migrateItemUnlock("DAMAGE_ABSORBTION", 12);
        migrateItemUnlock("DECREASE_ITEMS_COOLDOWN", 0);
        migrateItemUnlock("FASTER_MOVEMENT", 0);
        migrateItemUnlock("FASTER_OBJECTIVE_COMPLETION", 8);
        migrateItemUnlock("HEALTH_REGENERATION", 14);
        migrateItemUnlock("INCREASED_HEALTH", 0);
        migrateItemUnlock("LIFE_LEECH", 13);
        migrateItemUnlock("LOW_HEALTH_DAMAGE_INCREASE", 5);
        migrateItemUnlock("MELEE_DAMAGE_RETURN", 9);
        migrateItemUnlock("ASSAULT_RIFLE", 0);
        migrateItemUnlock("FLAMETHROWER", 13);
        migrateItemUnlock("HAND_CANNON", 12);
        migrateItemUnlock("LASER_GUN", 16);
        migrateItemUnlock("MACHINE_GUN", 17);
        migrateItemUnlock("SHOTGUN", 4);
        migrateItemUnlock("TESLA_GUN", 6);
        migrateItemUnlock("PLASMA_EMITTER", 30);
        migrateItemUnlock("RAY_GUN", 35);
        migrateItemUnlock("PULSE_CARBINE", 25);
        migrateItemUnlock("ENERGY_SHOTGUN", 20);
        migrateItemUnlock("CHARGE", 2);
        migrateItemUnlock("GRENADE", 0);
        migrateItemUnlock("HEALTH_PACK", 0);
        migrateItemUnlock("MINEFIELD", 10);
        migrateItemUnlock("ORBITAL_STRIKE", 15);
        migrateItemUnlock("TURRET", 0);
        migrateItemUnlock("FREEZING_GRENADE", 12);
        migrateItemUnlock("ENERGY_TURRET", 20);
        migrateItemUnlock("STIMPACK", 25);
        migrateItemUnlock("ROBOT_DECOY", 40);
        migrateItemUnlock("ASSISTANT_DRONE", 30);
        migrateItemUnlock("HOMING_NEEDLE", 45);
    }

    /// <summary>
    /// The grant itself is delegated to GameData.Instance.AddBoughtSkillId. Whether that call
    /// avoids duplicates depends on its own code.
    /// </summary>
    private void migrateItemUnlock(string id, int levelRequirement)
    {
        int level = GameData.Instance.getPlayerLevel();
        if(level >= levelRequirement)
        {
            GameData.Instance.AddBoughtSkillId(id);
        }
    }

    /// <summary>
    /// Serializes this object to UTF-8 JSON bytes. Before serializing, it fills the json_ lists
    /// from the generic lists and copies the box into the ObscuredInt fields. Afterwards it moves
    /// values back to the box and clears the json_ lists, leaving the object as it was apart from
    /// the ObscuredInt copies.
    /// </summary>
    public byte[] convertToJsonBytes()
    {
        // killCounts, tokens and skills must be non-null here; each is read through .Count without
        // a check.
        json_killCounts = new List<SavedLevelEnemyIds>();
        for (int i = 0; i < killCounts.Count; i++)
        {
            this.json_killCounts.Add(new SavedLevelEnemyIds(killCounts[i].id, killCounts[i].value));
        }

        json_tokens = new List<SavedLevelString>();
        for (int i = 0; i < tokens.Count; i++)
        {
            this.json_tokens.Add(new SavedLevelString(tokens[i].id, tokens[i].value));
        }

        json_skills = new List<SavedLevelString>();
        for (int i = 0; i < skills.Count; i++)
        {
            this.json_skills.Add(new SavedLevelString(skills[i].id, skills[i].value));
        }

        // Without this copy, the box values would be missing from the output, because MemBox is
        // not serialized and JsonUtility writes fields, not properties.
        this.migrateMemoryBoxToObscured();

        // Writes public fields and [SerializeField] private fields, including the json_ lists and
        // trophiesData. Private fields without that attribute, such as the legacy ints and MemBox,
        // are left out.
        var jsonString = JsonUtility.ToJson(this);
        var jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonString);
        
        // Box values equal the ObscuredInt copies at this point, so this call changes nothing
        // unless a copy differs.
        this.migrateObscuredToMemoryBox();

        // Reset so that the next data-contract or JSON save does not carry stale copies.
        json_killCounts = null;
        json_tokens = null;
        json_skills = null;

        return jsonBytes;
    }

    /// <summary>
    /// Counterpart of convertToJsonBytes. Each generic list is rebuilt from its json_ list only
    /// when that list is present, and the json_ list is then released. A null json_ list leaves the
    /// existing generic list untouched.
    /// </summary>
    public void migrateFromJson()
    {
        if (json_killCounts != null)
        {
            killCounts = new List<SavedLevel<EnemyIds>>();
            for (int i = 0; i < json_killCounts.Count; i++)
            {
                var element = new SavedLevel<EnemyIds>();
                element.id = json_killCounts[i].id;
                element.value = json_killCounts[i].value;
                killCounts.Add(element);
            }
            json_killCounts = null;
        }

        if (json_tokens != null)
        {
            tokens = new List<SavedLevel<string>>();
            for (int i = 0; i < json_tokens.Count; i++)
            {
                var element = new SavedLevel<string>();
                element.id = json_tokens[i].id;
                element.value = json_tokens[i].value;
                tokens.Add(element);
            }
            json_tokens = null;
        }

        if (json_skills != null)
        {
            skills = new List<SavedLevel<string>>();
            for (int i = 0; i < json_skills.Count; i++)
            {
                var element = new SavedLevel<string>();
                element.id = json_skills[i].id;
                element.value = json_skills[i].value;
                skills.Add(element);
            }
            json_skills = null;
        }
    }

    /// <summary>
    /// Re-keys only isPlayerCheat; the ObscuredInt fields are not touched here.
    /// </summary>
    public void RandomizeCryptoKeys()
    {
        isPlayerCheat.RandomizeCryptoKey();
    }

    /// <summary>
    /// Replaces any existing map with an empty one, discarding saved trophy progress.
    /// migrateSaveData calls it only when the map is null.
    /// </summary>
    public void initTrophiesData()
    {
        trophiesData = SerializableDictionary<string, SavedTrophyData>.New<StringSavedTrophyDataDictionary>();
    }

    /// <summary>
    /// Adds a fresh SavedTrophyData for each trophy id the map lacks. Existing entries and ids that
    /// are no longer known are left as they are. Requires trophiesData to be non-null.
    /// </summary>
    public void fillTrophiesData()
    {
        PioneerTrophies trophiesManager = GameData.Instance.getTrophies();
        List<Trophy> trophies = trophiesManager.TrophiesDictionary.Values.ToList();
        for (int i = 0; i < trophies.Count; i++)
        {
            if (trophiesData.dictionary.ContainsKey(trophies[i].Id) == false)
            {
                trophiesData.dictionary.Add(trophies[i].Id, new SavedTrophyData());
            }
        }
    }

    /// <summary>
    /// Same fill as fillTrophiesData, but the scan runs only when the entry count differs from the
    /// number of known trophies.
    /// </summary>
    public void addMissingTrophies()
    {
        PioneerTrophies trophiesManager = GameData.Instance.getTrophies();
        List<Trophy> trophies = trophiesManager.TrophiesDictionary.Values.ToList();
        if (trophiesData.dictionary.Count != trophies.Count)
        {
            for (int i = 0; i < trophies.Count; i++)
            {
                if (trophiesData.dictionary.ContainsKey(trophies[i].Id) == false)
                {
                    trophiesData.dictionary.Add(trophies[i].Id, new SavedTrophyData());
                }
            }
        }
    }
    
    /// <summary>
    /// Result record for one tournament, kept in lastLiveEventTournamentsResults.
    /// </summary>
    [Serializable]
    public class LastTournamentResult
    {
        public int playerPosition, playerScore, tournamentId, eventLevel, swimAccountId;

        /// <summary>
        /// Defaults to -1 for the ids, level and position, and 0 for the score.
        /// </summary>
        public LastTournamentResult()
        {
            tournamentId = -1;
            eventLevel = -1;
            playerPosition = -1;
            playerScore = 0;
            swimAccountId = -1;
        }

        public LastTournamentResult(int tournamentId, int eventLevel, int playerPosition, int playerScore)
        {
            this.tournamentId = tournamentId;
            this.eventLevel = eventLevel;
            this.playerPosition = playerPosition;
            this.playerScore = playerScore;
            // The account id is not a parameter; it is taken from GameData.Instance at
            // construction time.
            this.swimAccountId = GameData.Instance.GetLastValidSWIMAccountID();
        }
    }

    // v5.2.11
    [DataMember]
    public int rankRewardGiven;

    /// <summary>
    /// Marked SerializeField so that JsonUtility writes it despite being private. It is null in
    /// saves that predate trophies, which triggers the first-time setup in migrateSaveData.
    /// </summary>
    [DataMember]
    [SerializeField]
    StringSavedTrophyDataDictionary trophiesData;
    
    [DataMember]
    public long LastTrophiesRedisRequestTimestamp;

    [DataMember]
    public List<string> TrophiesNotificationsQueue;
    
    /// <summary>
    /// Raised in migrateSaveData, for saves at version 8 or below, to at least the progress of the
    /// TROPHY_BUY_CARDS_GOLD trophy.
    /// </summary>
    [DataMember]
    public int BoughtCardsCount;

    [DataMember]
    public int TrophyOfferShownAmount;

    [DataMember]
    public int TrophyOffer2ShownAmount;

    [DataMember]
    public int LiveEventsOfferCounter;

    [DataMember]
    public int MenuEntrancesCounterOffer1;

    [DataMember]
    public int MenuEntrancesCounterOffer2;

    [DataMember]
    public int ClaimedCampaignChestsAmount;

    // v5.2.12 - campaign 2.0
    [DataMember]
    public bool shouldShowGalaxyResetPopup;
}
