/*
 * Skills panel variant for equipping gear: it shows an equip button or an equipped marker for the
 * selected skill, and refreshes when the slot popup reports a skill was equipped.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EquipmentPanelHandler : SkillsPanelHandler
{
    public DisableableButton EquipButton;
    public PopupSelectEquipSlot PopupSelectEquipSlot;
    public GameObject EqippedIndicator;

    protected override void Awake()
    {
        base.Awake();

        PopupSelectEquipSlot.SetMainCanvasRaycaster(GetComponentInParent<GraphicRaycaster>());
        PopupSelectEquipSlot.SkillEquipped += refresh;
    }

    protected override bool isSkillEquipped(Skill skill)
    {
        // Compares the active skill IDs as strings with the skill's AssociatedSpecsId.
        return GameData.Instance.getActiveSkills().Select(x => x.ToString()).Contains(skill.AssociatedSpecsId);
    }

    public override void refresh()
    {
        base.refresh();

        if (!this.isInitialized) return;

        bool isSelectedSkillEquipped = isSkillEquipped(selectedSkill);
        EquipButton.gameObject.SetActive(!isSelectedSkillEquipped);
        EqippedIndicator.gameObject.SetActive(isSelectedSkillEquipped);
        // The button is shown only for unequipped skills and is enabled only if the skill is also
        // unlocked.
        EquipButton.SetState(!isSelectedSkillEquipped && !selectedSkill.IsLocked());
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        SWRVE.SendEvent("menu.enterGear", null);
        SWRVE.SendUserAttributes(false);
    }

    public void EquipButtonClicked()
    {
        // The skill is handed to the popup before it is shown.
        PopupSelectEquipSlot.SetSkill(selectedSkill);
        PopupSelectEquipSlot.gameObject.SetActive(true);
    }
}
