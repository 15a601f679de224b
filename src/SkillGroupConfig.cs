/*
 * Declares the list config holding skill group specs keyed by SkillGroupIds.
 */
using UnityEngine;

public class SkillGroupConfig : ListConfig<SkillGroupSpecs, SkillGroupIds> {}
