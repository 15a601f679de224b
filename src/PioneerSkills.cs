/*
 * Holds the game's skill assets, grouped as passives, gear and weapons, together with the upgrade
 * types and categories that other code uses as keys. On Awake and on each inspector validation,
 * initialize uses reflection to collect every assigned public instance field of type Skill. It
 * then indexes those skills in SkillsDictionary by each skill's Id.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "NewPioneerSkills", menuName = "Config/PioneerSkills")]
public class PioneerSkills : ScriptableObject
{
    [Header("PASSIVE SKILLS")]
    public Skill PassiveIncreasedHealth;
    public Skill PassiveDamageAbsorbtion;
    public Skill PassiveFasterMovement;
    public Skill PassiveLifeLeech;
    public Skill PassiveDecreaseItemsCooldown;
    public Skill PassiveHealthRegeneration;
    public Skill PassiveLowHealthDamageIncrease;
    public Skill PassiveMeleeDamageReturn;
    public Skill PassiveFasterObjectiveCompletion;

    [Space(8)]
    [Header("GEAR")]
    public Skill Grenade;
    public Skill HealthPack;
    public Skill OrbitalStrike;
    public Skill Turret;
    public Skill Charge;
    public Skill Minefield;
    public Skill FreezingGrenade;
    public Skill EnergyTurret;
    public Skill Stimpack;
    public Skill HomingNeedle;
    public Skill RobotDecoy;
    public Skill AssistantDrone;

    [Space(8)]
    [Header("WEAPONS")]
    public Skill AssaultRifle;
    public Skill Flamethrower;
    public Skill Shotgun;
    public Skill HandCannon;
    public Skill LaserGun;
    public Skill TeslaGun;
    public Skill MachineGun;
    public Skill EnergyShotgun;
    public Skill RayGun;
    public Skill PlasmaEmitter;
    public Skill PulseCarbine;

    [Space(8)]
    [Header("SKILL UPGRADE TYPES")]
    public SkillUpgradeType DamageIncreaseUpgrade;
    public SkillUpgradeType HealIncreaseUpgrade;
    public SkillUpgradeType CooldownUpgrade;
    public SkillUpgradeType FasterHealingUpgrade;
    public SkillUpgradeType RadiusIncreaseUpgrade;
    public SkillUpgradeType ArmourIncreaseUpgrade;
    public SkillUpgradeType StrikesIncreaseUpgrade;
    public SkillUpgradeType CountIncreaseUpgrade;
    public SkillUpgradeType DurationIncreaseUpgrade;
    public SkillUpgradeType SpeedIncreaseUpgrade;
    public SkillUpgradeType FreezeDurationUpgrade;

    [Space(8)]
    [Header("WEAPON UPGRADE TYPES")]
    public SkillUpgradeType WeaponRange;
    public SkillUpgradeType WeaponDamage;
    public SkillUpgradeType WeaponOverheat;

    [Space(8)]
    [Header("SKILL CATEGORIES")]
    public SkillCategory ActiveSkill;
    public SkillCategory PassiveSkill;
    public SkillCategory WeaponSkill;

    /// <summary>
    /// initialize rebuilds this from the fields, so only skills assigned to a Skill field can be
    /// found by Id.
    /// </summary>
    public Dictionary<string, Skill> SkillsDictionary = new Dictionary<string, Skill>();

    protected virtual void OnValidate()
    {
        initialize();
    }

    protected virtual void Awake()
    {
        initialize();
    }

    private void initialize()
    {
        // Fields of other types and unassigned Skill fields are skipped.
        List<FieldInfo> skillFields = typeof(PioneerSkills).GetFields(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => x.GetValue(this) != null && x.FieldType == typeof(Skill)).ToList();

        // Cleared first, so repeated validation does not keep stale entries.
        SkillsDictionary.Clear();
        for (int i = 0; i < skillFields.Count; ++i)
        {
            Skill skillMockup = (Skill)skillFields[i].GetValue(this);
            // Dictionary.Add throws on a duplicate key. Two fields holding skills with the same Id
            // stop the rebuild at the second one and leave the dictionary partly filled.
            SkillsDictionary.Add(skillMockup.Id, skillMockup);            
        }
    }
}
