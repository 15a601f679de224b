/// <summary>
/// Sound entries of SoundConfig.
/// </summary>
public enum SoundIds
{
	SOUND_NONE = 0,
	MUSIC_FAIL_JINGLE,
	MUSIC_VICTORY_JINGLE,
	SOUND_ATTACK_BIG_ROBO,
	SOUND_BOSS_MECHANICAL_BLOWUP,
	SOUND_BOSS_RESULTS_PANEL_SHOW,
	SOUND_BOSS_RESULTS_PANEL_STAR_1,
	SOUND_BOSS_RESULTS_PANEL_STAR_2,
	SOUND_BOSS_RESULTS_PANEL_STAR_3,
	SOUND_BUTTONS,
	SOUND_COLLECT_COIN,
	SOUND_EXPLOSION,
	SOUND_EXP_LOOP,
	SOUND_EXP_LOOP_END,
	SOUND_HORDE_CAPSULE_DROP,
	SOUND_HORDE_CAPSULE_TAKEOFF,
	SOUND_HORDE_COUNT_1,
	SOUND_HORDE_COUNT_2,
	SOUND_HORDE_COUNT_3,
	SOUND_ICON_2,
	SOUND_ICON_3,
	SOUND_LEVEL_UP,
	SOUND_NEW_CARD,
	SOUND_NOT_ENOUGH_CURRENCY,
	SOUND_OBJECTIVE_COMPLETED,
	SOUND_OPEN_CARD_COMMON,
	SOUND_ORBITAL_STRIKE_EXPLOSION,
	SOUND_PIONEER_WARP_PART1,
	SOUND_PIONEER_WARP_PART2,
	SOUND_PLAYER_DEATH,
	SOUND_PLAYER_ELECTRO_SHOTGUN,
	SOUND_PLAYER_FLAMETHROWER,
	SOUND_PLAYER_FLAMETHROWER_END,
	SOUND_PLAYER_HAND_CANNON,
	SOUND_PLAYER_LASER_GUN,
	SOUND_PLAYER_MINIGUN,
	SOUND_PLAYER_OVERHEAT,
	SOUND_PLAYER_PLASMA_EMITER_SHOT,
	SOUND_PLAYER_PULSE_MACHINEGUN,
	SOUND_PLAYER_RAY_GUN_LOOP,
	SOUND_PLAYER_RAY_GUN_START,
	SOUND_PLAYER_SHOTGUN,
	SOUND_PLAYER_TESLA_GUN,
	SOUND_PLAYER_WEAPON,
	SOUND_ROBOT_LASER_GUN,
	SOUND_TROPHY_SHOW_NOTIFICATION,
	SOUND_TUTORIAL_XELDAR_FLIGHT,
	SOUND_TUTORIAL_XELDAR_POPUP,
	SOUND_TUTORIAL_XELDAR_PRE_POPUP,
	SOUND_TYPEWRITER,
	SOUND_UI_SKILL_OR_WEAPON_UPG,
	SOUND_ULTRA_BOSS_FIREBALL_SHOT,
	SOUND_ULTRA_BOSS_INTRO_ALARM,
	SOUND_ULTRA_BOSS_INTRO_IMPACT,
	SOUND_ULTRA_BOSS_INTRO_LAB_BACKGROUND,
	SOUND_ULTRA_BOSS_INTRO_LAUGHTER,
	SOUND_ULTRA_BOSS_INTRO_RUMBLE,
	SOUND_ULTRA_BOSS_INTRO_TYPER,
	SOUND_ULTRA_BOSS_LASER_LOOP,
	SOUND_ULTRA_BOSS_LASER_START,
	SOUND_ULTRA_BOSS_MORTAR_SHOT,
	SOUND_ULTRA_BOSS_MOVEMENT,
	SOUND_ULTRA_BOSS_PORTAL_LOOP,
	SOUND_ULTRA_BOSS_SINGLETOMULTI_BLOWUP,
	SOUND_ULTRA_BOSS_SINGLETOMULTI_SHOT,
	SOUND_VICTORY_PANEL,
	SOUND_VOICE_DEPLOYING,
	SOUND_VOICE_LOW_HP,
	SOUND_VOICE_OBJECTIVE_COMPLETE,
	SOUND_VOICE_OBJECTIVE_FAILED,
	SOUND_VOICE_UNDER_ATTACK,
	SOUND_WARP_OUT,
}

/// <summary>
/// Pooled objects of PoolConfig; POOLED_UNNASSIGNED marks "no effect".
/// </summary>
public enum PoolIds
{
	POOLED_UNNASSIGNED = 0,
	POOLED_BOSS_BOMB,
	POOLED_BOSS_DESERT_BULLET,
	POOLED_BOSS_FRAG_BULLET,
	POOLED_CANVAS_FLOATER_TEXT,
	POOLED_COLLECTIBLE_COIN_LARGE,
	POOLED_COLLECTIBLE_COIN_MEDIUM,
	POOLED_COLLECTIBLE_COIN_SMALL,
	POOLED_COLLECTIBLE_GEM,
	POOLED_ELECTRICITY_EFFECT,
	POOLED_ELECTRIC_BULLET,
	POOLED_FREEZING_BULLET,
	POOLED_GROUND_EXPLOSION,
	POOLED_HOMING_BULLET,
	POOLED_HOOK,
	POOLED_ITEM_BEACON,
	POOLED_MECH_PILOT,
	POOLED_SCALEABLE_EXPLOSION,
	POOLED_SHOCK_WAVE,
	POOLED_SMALL_BULLET,
	POOLED_SPIDER_XPLO,
	POOLED_SPLIT_BULLET,
	POOLED_TESLA_BEAM,
	POOLED_TIMED_GRENADE,
}

/// <summary>
/// Card rarities of PriceListConfig, and the live event points token.
/// </summary>
public enum PriceListIds
{
	LIST_PRICE_COMMON = 0,
	LIST_PRICE_RARE,
	LIST_PRICE_EPIC,
	LIST_PRICE_GALACTIC,
	POINTS
}

public enum SkillIds
{
	PLAYER_SKILL_NONE = 0,
	PLAYER_SKILL_TURRET_BASIC,
	PLAYER_SKILL_HEALTH_PACK,
	PLAYER_SKILL_GRENADE,
	PLAYER_SKILL_AIR_STRIKE,
	PLAYER_SKILL_FRAG_MINEFIELD,
	PLAYER_SKILL_ROBO_BUDDY
}

/// <summary>
/// Keys of SkillGroupConfig; the game names none of them.
/// </summary>
public enum SkillGroupIds
{
}

public enum EnemyIds
{
	ENEMY_NONE = 0,
	ENEMY_DESERT_INFANTRY,
	ENEMY_DESERT_ELITE,
	ENEMY_ICE_ELITE,
	ENEMY_JUNGLE_ELITE,
	ENEMY_GOBLIN
}

/// <summary>
/// Deeplink's "addweapon" parses "WEAPON_PLAYER_" + name, so the player weapons keep these names.
/// </summary>
public enum WeaponIds
{
	WEAPON_PLAYER_DEFAULT = 0,
	WEAPON_PLAYER_SHOTGUN,
	WEAPON_PLAYER_MACHINE_GUN,
	WEAPON_PLAYER_FLAMER,
	WEAPON_PLAYER_LASER_GUN,
	WEAPON_PLAYER_ENERGY_SHOTGUN,
	WEAPON_PLAYER_TESLA_GUN,
	WEAPON_PLAYER_PLASMA_EMITTER,
	WEAPON_PLAYER_HAND_CANNON,
	WEAPON_PLAYER_PULSE_CARBINE,
	WEAPON_PLAYER_RAY_GUN,
	WEAPON_ROBOT_TIER_1_BASIC,
	WEAPON_ROBOT_TIER_2_BASIC,
	WEAPON_ENEMY_MELEE,
	WEAPON_ENEMY_RANGED,
	WEAPON_TURRET_BASIC
}

public enum PlanetIds
{
	PLANET_DESERT = 0,
	PLANET_ICE,
	PLANET_JUNGLE,
	PLANET_BASE,
	PLANET_RANDOM
}

public enum ColorIds
{
	COLOR_COMPLETED = 0,
	COLOR_GALACTIC
}

public enum StatusEffectIds
{
	STATUS_FROZEN = 0,
	STATUS_STUNNED,
	STATUS_STAGGERED
}

public enum LocalPushNotificationIds
{
	NOTIFY_TEST = 0,
	NOTIFY_BASE_ATTACK,
	NOTIFY_BASE_UPGRADECOMPLETE,
	NOTIFY_CHEST,
	NOTIFY_EVENTS,
	NOTIFY_EVENTS_END,
	NOTIFY_BASE_UNLOCKED,
	NOTIFY_BASE_CLAIMCRYSTALS
}

/// <summary>
/// Plain hits are named both TYPE_DEFAULT and TYPE_NORMAL (BulletHandler and ShockWave turn either
/// into TYPE_CRITICAL the same way), so both name one value.
/// </summary>
public enum DamageType
{
	TYPE_DEFAULT = 0,
	TYPE_NORMAL = TYPE_DEFAULT,
	TYPE_CRITICAL,
	TYPE_HEAL,
	TYPE_POISON,
	TYPE_ELECTRIC,
	TYPE_CHARGE
}

public enum HealthType
{
	TYPE_NONE = 0,
	TYPE_FRIENDLY,
	TYPE_HOSTILE,
	TYPE_NEUTRAL
}

public enum GameCurrency
{
	COINS = 0,
	GEMS
}

public enum RewardType
{
	REWARD_NONE = 0,
	REWARD_COINS,
	REWARD_GEMS,
	REWARD_SKILL,
	REWARD_CHEST,
	REWARD_RANKPOINTS
}

/// <summary>
/// A mission's mandatory objective coins are recorded as objective coins and get the objective
/// multiplier, so the mission names share the objective values.
/// </summary>
public enum CoinsSources
{
	SOURCE_ENEMY = 0,
	SOURCE_OBJECTIVE,
	SOURCE_MANDATORY_OBJECTIVE = SOURCE_OBJECTIVE,
	COINS_SOURCE_MISSION_MANDATORY = SOURCE_OBJECTIVE,
	SOURCE_BONUS_OBJECTIVE,
	COINS_SOURCE_MISSION_OPTIONAL = SOURCE_BONUS_OBJECTIVE
}

/// <summary>
/// BaseBuildingLevelController overrides the player spawn under the name SPAWN_TYPE_PLAYER for the
/// spawns that LevelController asks for as SPAWN_PLAYER.
/// </summary>
public enum SpawnType
{
	SPAWN_PLAYER = 0,
	SPAWN_TYPE_PLAYER = SPAWN_PLAYER,
	SPAWN_OBJECTIVE
}

public enum EnemyType
{
	ENEMY_TYPE_INFANTRY = 0,
	ENEMY_TYPE_SCOUT,
	ENEMY_TYPE_TANK,
	ENEMY_TYPE_ELITE
}

/// <summary>
/// The console's "debugswitchcontrolstotype [1, 2 or 3]" picks by position, and the in-game switch
/// cycles tap -> stick with button -> stick with auto attack.
/// </summary>
public enum ControlsType
{
	CONTROLS_TAP = 0,
	CONTROLS_STICK_ATTACK_BUTTON,
	CONTROLS_STICK_AUTO_ATTACK,
	CONTROLS_TAP_TO_MOVE
}

public enum LevelEndState
{
	STATE_SUCCESS = 0,
	STATE_FAILED,
	STATE_CANCELLED
}

public enum LeaderboardStatus
{
	None = 0,
	Increase,
	Decrease
}

public enum EComparisonOperator
{
	Equal = 0,
	Greater,
	Less,
	GreaterOrEqual,
	LessOrEqual
}

/// <summary>
/// Shop product suffixes: a gems tile parses its lowercased store id and a saved special offer its
/// stored suffix, so the members are the store suffixes ShopPurchaser builds, in its order.
/// </summary>
public enum suffix
{
	small_hc = 0,
	medium_hc,
	large_hc,
	huge_hc,
	collosal_hc,
	ext_off_1,
	ext_off_2,
	spe_off_l,
	spe_off_m,
	spe_off_s,
	spe_off_xl,
	spe_off_xxl,
	spe_off_xxxl,
	wel_off_1,
	wel_off_2,
	wel_off_3,
	live_offer_1,
	live_offer_2,
	live_offer_3,
	live_offer_4,
	live_offer_5,
	live_offer_6,
	live_offer_7,
	live_offer_8,
	live_offer_9,
	live_offer_10,
	live_offer_11,
	live_offer_12,
	live_offer_13,
	ext_off_3,
	ext_off_4,
	ext_off_5,
	cards_off_01,
	cards_off_2,
	cards_off_3,
	cards_off_4,
	cards_off_5,
	ext_off_6,
	ext_off_7,
	ext_off_8,
	ext_off_9,
	ext_off_10
}

/// <summary>
/// Live event kinds; the game compares their names with the event type strings of the server.
/// </summary>
public enum LiveEventType
{
	HORDE = 0,
	BOSSFIGHT
}

/// <summary>
/// A saved live event progress entry holds the rewards won in its low bits and the finished flag
/// above them.
/// </summary>
public enum LiveEventStateMask
{
	STATE_REWARD_MASK = 0xFFFF,
	STATE_FINISHED = 0x10000
}

/// <summary>
/// Session levels (0-based) of the three tutorial missions.
/// </summary>
public enum MISSIONS
{
	TUTORIAL_MISSION_1 = 0,
	TUTORIAL_MISSION_2 = 1,
	TUTORIAL_MISSION_3 = 2
}

/// <summary>
/// Quality settings as QualityManager numbers them; the game compares them with its int quality
/// (QualityManager.GetSelectedQuality() == QualityLevel.LOW), so they are int constants.
/// </summary>
public static class QualityLevel
{
	public const int LOW = QualityManager.LOW_QUALITY;
	public const int HIGH = QualityManager.HIGH_QUALITY;
}

/// <summary>
/// The kind of one side of a level piece. LevelGenerator uses 0 (a value with no name) for "no
/// neighbour yet", which any side but CLOSED fits, and accepts values 0 to 4; the off-centre
/// openings 2 and 3 pair with their mirror across the edge (isConnectionMatch maps 2 to
/// MIDDLE_RIGHT and 3 to MIDDLE_LEFT).
/// </summary>
public enum PieceConnection
{
	OPEN = 1,
	MIDDLE_LEFT = 2,
	MIDDLE_RIGHT = 3,
	CLOSED = 4
}
