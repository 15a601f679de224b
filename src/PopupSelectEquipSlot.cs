/*
 * Lets the player pick which active-skill slot a chosen skill goes into. SetSkill and
 * SetMainCanvasRaycaster must be called before the popup is enabled, because OnEnable reads the
 * skill's name and turns that raycaster off until OnDisable restores it. A slot click stores the
 * skill in that slot, closes the popup and raises SkillEquipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PopupSelectEquipSlot : MonoBehaviour
{
	public List<EquipSlotButton> EquipSlotButtons;
	public event System.Action SkillEquipped;

	public Text SelectSlotText;
	public Text GearTitle;

	private UnityEngine.UI.GraphicRaycaster mainCanvasGraphicRaycaster;

	private Skill skill;

	protected virtual void Awake()
	{
		for( int i=0; i<EquipSlotButtons.Count; ++i )
		{
			// Copied per iteration so each listener keeps its own slot index instead of sharing
			// the loop variable.
			int index = i;
			EquipSlotButtons[i].GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener( () =>
				{
					equipSkill( index );
				} );
		}
	}


	public void SetSkill( Skill skill )
	{
		this.skill = skill;
	}

	protected virtual void equipSkill( int slotId )
	{
		SkillIds skillId = ListConfig<SkillSpecs, SkillIds>.getIdByStringId( skill.AssociatedSpecsId );
		GameData.Instance.setActiveSkill( slotId, skillId );
		ClosePopup();

		if( SkillEquipped != null )
			SkillEquipped();
	}

	public void SetMainCanvasRaycaster( UnityEngine.UI.GraphicRaycaster mainCanvasGraphicRaycaster )
	{
		this.mainCanvasGraphicRaycaster = mainCanvasGraphicRaycaster;
	}

	protected virtual void OnEnable()
	{
		SkillIds[] activeSkills = GameData.Instance.getActiveSkills();
		// Button i shows slot i, so the active-skills array needs at least as many entries as
		// there are buttons.
		for( int i=0; i<EquipSlotButtons.Count; i++ )
		{
			Skill activeSkill = ListConfig<SkillSpecs, SkillIds>.getSpecs( activeSkills[i] ).skill;
			EquipSlotButtons[i].SetSkill( activeSkill );
		}
		GearTitle.text = skill.GetName();
		this.SelectSlotText.text = string.Format( "{0}", Localizer.Instance.getLocalizedText( "EQUIP_GEAR_DESCRIPTION" ) );
		GameData.Instance.setAndroidBackButtonAction( ClosePopup );

		this.mainCanvasGraphicRaycaster.enabled = false;
	}

	protected virtual void OnDisable()
	{
		this.mainCanvasGraphicRaycaster.enabled = true;
	}

	public void ClosePopup()
	{
		GameData.Instance.setAndroidBackButtonAction( null );
		this.gameObject.SetActive( false );
	}
}
