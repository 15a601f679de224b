/*
 * Skill tuning. SkillSpecs gives the instance limit and a cooldown, and SkillConfig lists the
 * specs by SkillIds.
 */
using UnityEngine;

[System.Serializable]
public class SkillSpecs : IListItem<SkillIds>
{
    public float duration;
    public float activationTime;
    public SoundIds useSound;
    public Skill skill;
    [Tooltip("How many items of this type can be placed on the map")]
    public int baseInstanceCount;
    [Tooltip("Basic skill cooldown")]
    public float baseCooldown;

    public int getMaxInstanceCount()
    {
        return baseInstanceCount;
    }

    public float getCooldown()
    {
        // While the console cooldown cheat is on, every skill's cooldown becomes a flat 1.
        if (ConsoleManager.Instance && ConsoleManager.Instance.cooldownCheat == true)
        {
            return 1;
        }
        else
        {
            SkillUpgradeType skillCooldownUpgradeLevel = GameData.Instance.getSkills().CooldownUpgrade;
            // Otherwise the player's cooldown upgrade level is passed to the Skill, which returns
            // the value.
            return skill.GetSkillValue(skillCooldownUpgradeLevel);
        }
    }
}

public class SkillConfig : ListConfig<SkillSpecs, SkillIds>
{

}
