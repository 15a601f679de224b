/*
 * Weapon variant of the skills panel, where a skill counts as equipped when its associated specs
 * id equals the active weapon's id as a string. Equipping sets the active weapon from the selected
 * skill, plays its sound, saves player data and refreshes, which toggles the equip button and
 * equipped indicator. On enable it sends a menu event and user attributes through SWRVE; the
 * default selection is the equipped weapon, scrolled into view.
 */
using UnityEngine;

public class WeaponsPanelHandler : SkillsPanelHandler
{
	public DisableableButton EquipButton;
	public GameObject EqippedIndicator;
	public ScrollToObjectHandler ScrollToObject;
	public AudioClip[] WeaponEquipSounds;

	private AudioSource WeaponEquipAudioSource = null;

	protected override bool isSkillEquipped (Skill skill)
	{
		return (skill.AssociatedSpecsId == GameData.Instance.getActiveWeapon().id.ToString());
	}

	public void EquipButtonClicked()
	{
		// The selected skill's string specs id maps back to a weapon id, and saving right after
		// keeps the choice persisted.
		WeaponIds weapon = ListConfig<WeaponSpecs, WeaponIds>.getIdByStringId(selectedSkill.AssociatedSpecsId);

		GameData.Instance.setActiveWeapon(weapon);
		PlayWeaponEquipSound(weapon);
		GameData.Instance.savePlayerData();

		refresh();
	}

	private void PlayWeaponEquipSound(WeaponIds weaponId)
	{
		if (!GameData.Instance.isSoundEnabled())
			return;

		// The audio source is looked up once and cached; without one, equipping is silent.
		if (WeaponEquipAudioSource == null) WeaponEquipAudioSource = GetComponent<AudioSource>();
		if (WeaponEquipAudioSource != null)
		{
			// Each weapon id plays a fixed slot of WeaponEquipSounds, so the array order must
			// match these cases; unlisted ids play nothing.
			switch(weaponId)
			{
				case WeaponIds.WEAPON_PLAYER_DEFAULT:
					WeaponEquipAudioSource.PlayOneShot(WeaponEquipSounds[0]);
					break;
				case WeaponIds.WEAPON_PLAYER_SHOTGUN:
					WeaponEquipAudioSource.PlayOneShot(WeaponEquipSounds[1]);
					break;
				case WeaponIds.WEAPON_PLAYER_TESLA_GUN:
					WeaponEquipAudioSource.PlayOneShot(WeaponEquipSounds[2]);
					break;
				case WeaponIds.WEAPON_PLAYER_HAND_CANNON:
					WeaponEquipAudioSource.PlayOneShot(WeaponEquipSounds[3]);
					break;
				case WeaponIds.WEAPON_PLAYER_FLAMER:
					WeaponEquipAudioSource.PlayOneShot(WeaponEquipSounds[4]);
					break;
				case WeaponIds.WEAPON_PLAYER_LASER_GUN:
					WeaponEquipAudioSource.PlayOneShot(WeaponEquipSounds[5]);
					break;
				case WeaponIds.WEAPON_PLAYER_MACHINE_GUN:
					WeaponEquipAudioSource.PlayOneShot(WeaponEquipSounds[6]);
					break;
				case WeaponIds.WEAPON_PLAYER_PULSE_CARBINE:
					WeaponEquipAudioSource.PlayOneShot(WeaponEquipSounds[7]);
					break;
				case WeaponIds.WEAPON_PLAYER_PLASMA_EMITTER:
					WeaponEquipAudioSource.PlayOneShot(WeaponEquipSounds[8]);
					break;
				case WeaponIds.WEAPON_PLAYER_RAY_GUN:
					WeaponEquipAudioSource.PlayOneShot(WeaponEquipSounds[9]);
					break;
				case WeaponIds.WEAPON_PLAYER_ENERGY_SHOTGUN:
					WeaponEquipAudioSource.PlayOneShot(WeaponEquipSounds[10]);
					break;
			}
		}
	}

	public override void refresh()
	{
		base.refresh();

		bool locked = selectedSkill.IsLocked();

		if (isInitialized)
		{
			bool IsEquipped = isSkillEquipped(selectedSkill);
			EquipButton.gameObject.SetActive(!IsEquipped);
			EqippedIndicator.gameObject.SetActive(IsEquipped);
			// The button is shown only for an unequipped weapon and enabled only when that weapon
			// is also unlocked.
			EquipButton.SetState(!IsEquipped && !locked);
		}
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();
		
		/* SWRVE Event */
		SWRVE.SendEvent("menu.enterWeapons", null);
		
		/* SWRVE User Resource Update */
		SWRVE.SendUserAttributes(false);
		
	}

	protected override void selectDefaultSkill()
	{
		int DefaultIndex = -1;
		// The loop keeps the last matching index; with no equipped weapon, the first entry is
		// selected.
		for (int i = 0; i < skillButtonHandlers.Count; i++)
		{
			SkillButtonHandler tmpSkillButtonHandler = skillButtonHandlers[i];
			if (isSkillEquipped(tmpSkillButtonHandler.GetSkill()))
			{
				DefaultIndex = i;
			}
		}
		
		if (DefaultIndex == -1)
			DefaultIndex = 0;

		skillButtonHandlers[DefaultIndex].ForceSelect();
		scrollToIndex(DefaultIndex);
	}

	protected void scrollToIndex( int Idx)
	{
		if(ScrollToObject != null)
		{
			// Without a ScrollToObject handler the selection still happens, just with no scroll.
			ScrollToObject.ScrollHorizontally(skillButtonHandlers[Idx].gameObject.GetComponent<RectTransform>());
		}
	}
}
