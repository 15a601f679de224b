/*
 * Each SkillGroupIds entry lists the SkillIds in that group.
 */
using UnityEngine;

[System.Serializable]
public class SkillGroupSpecs : IListItem<SkillGroupIds>
{
    public SkillIds[] skills;
}
