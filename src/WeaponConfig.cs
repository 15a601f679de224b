/*
 * Holds per-weapon settings as serialized list items, plus a config that normalizes them in the
 * editor. WeaponSpecs.copy builds a detached instance with a fresh upgrade-skill array.
 * getUpgradeValue totals the GameData values for one upgrade type. WeaponConfig.OnValidate
 * overwrites the ranged-only fields of melee weapons with fixed values whenever the inspector data
 * changes.
 */
using UnityEngine;
using System;

[Serializable]
public class WeaponSpecs : IListItem<WeaponIds> {
    public string weaponPrefabPath;
    public bool isMeleeAttack;
    public float damage;
    public float damageMultiplier = 1f;
    public float firerate;
    public float range;
    public float radius;
    public DamageType damageType;
    public string muzzleFlashPath;
    public float muzzleFlashTime;
    public bool isWeaponWithMuzzleFlash;
    [Header("Ranged Only")]
    public float projectileSpeed;

	[Tooltip("Set to -1 to prevent reloading, will change to default weapon instead")]
	public float reloadTime;

	[Tooltip("Set to -1 for infinite ammo")]
	public int clipSize;

	[Tooltip("Force of bullet after enemy hit")]
	[Range(1, 20)]
	public float bulletForce;
	
	[Tooltip("Nr of bullets")]
	[Range(1, 10)]
	public int nrOfBullets;

	[Header("Overheat System")]
	[Tooltip("Max time to reach overheat")]
	public float overheatTime;

	[Tooltip("How long player have to wait after overheat of weapon")]
	public float overheatPause;

	[Tooltip("How long player have to wait for cooling after release fire")]
	public float pauseBeforeCooling;

	[Tooltip("Time needed to cool the weapon in seconds")]
	public float coolingTime;
	
	public Skill[] WeaponUpgradeSkills;

	[Header("Additional attributes")]
	[Tooltip("If weapon has more then one bullet this is spread of fire or has 1 bullet and is machinegun")]
	public WeaponsAttributes spreadOfFire;

	[Tooltip("Range(0,1) like percents")]
	public CurveSystem heatedDamageMultiplier;
	public CurveSystem heatedScale;
	public Gradient heatedColorGradient;
    public bool fireWithDelay;
	
	/// <summary>
	/// Copies fields one by one, so a field that is not listed here keeps its default in the copy.
	/// The skill array is new, so replacing entries in one array does not touch the other, while
	/// the Gradient and other object fields stay shared. Throws if WeaponUpgradeSkills is null.
	/// </summary>
	public WeaponSpecs copy() {
		var copy = new WeaponSpecs();
		copy.name = this.name;
		copy.id = this.id;
		copy.poolSize = this.poolSize;
		copy.initialPoolSize = this.initialPoolSize;
		copy.weaponPrefabPath = this.weaponPrefabPath;
		copy.resourcePath = this.resourcePath;
		copy.isMeleeAttack = isMeleeAttack;
		copy.damage = damage;
		copy.firerate = firerate;
		copy.range = range;
		copy.projectileSpeed = projectileSpeed;
		copy.reloadTime = reloadTime;
		copy.clipSize = clipSize;
		copy.overheatTime = overheatTime;
		copy.overheatPause = overheatPause;
		copy.pauseBeforeCooling = pauseBeforeCooling;
		copy.coolingTime = coolingTime;
		copy.bulletForce = bulletForce;
		copy.nrOfBullets = nrOfBullets;
		copy.spreadOfFire = spreadOfFire;
		copy.damageType = damageType;
		copy.muzzleFlashPath = muzzleFlashPath;
		copy.muzzleFlashTime = muzzleFlashTime;
		copy.heatedDamageMultiplier = heatedDamageMultiplier;
		copy.heatedColorGradient = heatedColorGradient;
        copy.heatedScale = heatedScale;
		copy.fireWithDelay = fireWithDelay;
		copy.isWeaponWithMuzzleFlash = isWeaponWithMuzzleFlash;
		copy.WeaponUpgradeSkills = new Skill[WeaponUpgradeSkills.Length];
		WeaponUpgradeSkills.CopyTo(copy.WeaponUpgradeSkills, 0);
		return copy;
	}

	/// <summary>
	/// Checks every upgrade of every skill and adds the GameData value for each match, so a skill
	/// listing two matching upgrades counts twice. With skills returning 0.1 and 0.2 for the type,
	/// the result is 0.3, and it is 0 when nothing matches.
	/// </summary>
	public float getUpgradeValue(SkillUpgradeType skillUpgradeType, int levelOffset = 0)
    {
		float upgradeValue = 0;

		for (int i = 0; i < WeaponUpgradeSkills.Length; i++) {
			foreach (var upgrade in WeaponUpgradeSkills[i].SkillUpgrades) {
				if (upgrade.Value.UpgradeType == skillUpgradeType) {
					upgradeValue += GameData.Instance.getSkillValue(WeaponUpgradeSkills[i].Id, levelOffset, skillUpgradeType);
				}
			}
		}
		return upgradeValue;
	}
}

public class WeaponConfig : ListConfig<WeaponSpecs, WeaponIds> {
	void OnValidate()
	{
		foreach (var weapon in specs)
		{
			// Melee weapons get the -1 markers that the tooltips define as no reload and infinite
			// ammo, and they lose their projectile and muzzle flash settings.
			if (weapon.isMeleeAttack)
			{
				weapon.resourcePath = string.Empty;
				weapon.projectileSpeed = -1;
				weapon.reloadTime = -1;
				weapon.coolingTime = -1;
				weapon.clipSize = -1;
				weapon.muzzleFlashPath = string.Empty;
                weapon.muzzleFlashTime = -1;
				weapon.isWeaponWithMuzzleFlash = false;
				weapon.bulletForce = 1;
				weapon.nrOfBullets = 0;
				weapon.spreadOfFire = null;
			}
		}
	}
}
