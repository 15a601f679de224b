using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class SkillUpgrade
{
    public SkillUpgradeType UpgradeType;
    public List<float> Values;

    public float GetUpgradeValue(int level)
    {
        // Levels beyond either end use the first or last entry. An empty list leaves no valid
        // index.
        int index = Mathf.Clamp(level, 0, Values.Count - 1);

        var value = Values[index];

        // If UpgradeType has ModifyingSkill assigned, then modify value with Skill value
        if(UpgradeType.ModifyingSkill != null)
        {
            var modifyingUpgradeType = UpgradeType.ModifyingSkill.SkillUpgrades.First().Key; // Always take first from upgrades collection

            float baseModifyingValue = UpgradeType.ModifyingSkill.GetSkillValue(modifyingUpgradeType);

            // The modifying skill's value works as a percentage reduction. For example, 25 turns a
            // value of 8 into 0.75 × 8 = 6.
            float modifyingValue = (1 - (baseModifyingValue / 100f));

            return modifyingValue * value;
        }
        else // If no ModifyingSkill is assigned, then just return upgrade value
            return value;
    }
}
