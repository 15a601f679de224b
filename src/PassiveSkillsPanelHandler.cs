/*
 * A skills panel in which every unlocked skill counts as equipped. Entering the panel sends an
 * analytics event and the user attributes.
 */
using UnityEngine;

public class PassiveSkillsPanelHandler : SkillsPanelHandler
{
    protected override bool isSkillEquipped(Skill skill)
    {
         return !skill.IsLocked();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SWRVE.SendEvent("menu.enterSkills");
        SWRVE.SendUserAttributes();
    }
}
