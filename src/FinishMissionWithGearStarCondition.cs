/*
 * Star condition met by leaving the mission with a named gear skill active at or above a set
 * level. setStarConditionValue checks the requirement once against saved game data and marks
 * failure at once if it is not met. After that, update grants success when the player beacon
 * starts leaving, unless failure was set.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "StarConditions", menuName = "Config/StarConditions/FinishMissionWithGear")]
public class FinishMissionWithGearStarCondition : StarConditionScript
{
    public SkillIds gearID;
    public int gearLevel = 0;

    public FinishMissionWithGearStarCondition()
    {
    }

    public override void init(Image starIcon, Image progressFill, Text description)
    {
        base.init(starIcon, progressFill, description);
    }

    public override float getProgress()
    {
        // Progress is all or nothing: it stays full until failure is recorded.
        return _failure == true ? 0 : 1;
    }

    public override string getDescription()
    {
        Skill skill = ListConfig<SkillSpecs, SkillIds>.getSpecs(gearID).skill;
        return string.Format(Localizer.text("SC_FINISH_MISSION_WEAPON"), skill.GetName(), gearLevel);
    }
    
    public override void update()
    {
        if (_failure == false && LevelController.Instance.playerBeacon.isLeaving() && _success == false)
        {
            _success = true;
            onSuccess();
        }
    }

    public override void setStarConditionValue(string newValue)
    {
        bool isConditionMet = false;
        string[] split = newValue.Split(' ');
        // The expected text is a skill name, then an optional level, separated by one space. The
        // name is upper-cased before lookup.
        string gearName = split[0].Trim().ToUpper();
        gearID = SkillIds.PLAYER_SKILL_NONE;

        if (gearName != string.Empty && GameData.Instance.getSkills().SkillsDictionary.ContainsKey(gearName))
        {
            Skill skill = GameData.Instance.getSkills().SkillsDictionary[gearName];
            gearID = ListConfig<SkillSpecs, SkillIds>.getIdByStringId(skill.AssociatedSpecsId);
            gearLevel = 1;
            if (split.Length >= 2)
            {
                // When the second token is not a number, TryParse leaves the level at 0, which any
                // current level meets.
                int.TryParse(split[1], out gearLevel);
            }
            // A locked skill counts as level 0 and an unlocked one as its stored level plus one,
            // so stored level 2 meets a required 3.
            int currentLevel = skill.IsLocked() ? 0 : GameData.Instance.getSkillLevel(skill.Id) + 1;
            isConditionMet = currentLevel >= gearLevel;
        }

        if (gearID == SkillIds.PLAYER_SKILL_NONE || 
            GameData.Instance.isSkillActive(gearID) == -1 || 
            isConditionMet == false)
        {
            _failure = true;
            if (onFailure != null)
            {
                onFailure();
            }
        }
    }
}
