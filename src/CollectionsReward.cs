using System;

/// <summary>
/// A trophy-room collection reward: collecting amount trophies of the tier unlocks the skill.
/// </summary>
[Serializable]
public struct CollectionsReward
{
    public TrophyTier tier;
    public int amount;
    public Skill skill;
}
