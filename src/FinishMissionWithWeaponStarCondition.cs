/*
 * Star condition met by leaving the mission with a given weapon equipped at or above a set level.
 * setStarConditionValue reads a weapon skill name and an optional level, compares them with saved
 * data once, and raises failure immediately if they do not hold. update then grants success when
 * the player beacon starts leaving, unless failure was set.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenuAttribute(fileName = "StarConditions", menuName = "Config/StarConditions/FinishMissionWithWeapon")]
public class FinishMissionWithWeaponStarCondition : StarConditionScript
{    
    public WeaponIds requiredWeaponId;
    public int requiredWeaponLevel = 0;

    public FinishMissionWithWeaponStarCondition()
    {
    }

    public override void init(Image starIcon, Image progressFill, Text description)
    {
        base.init(starIcon, progressFill, description);
    }

    public override float getProgress()
    {
        return _failure == true ? 0 : 1;
    }

    public override string getDescription()
    {
        WeaponSpecs specs = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(requiredWeaponId);
        return string.Format(Localizer.text("SC_FINISH_MISSION_WEAPON"), specs.WeaponUpgradeSkills[0].GetName(), requiredWeaponLevel);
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
        // This starts true, so an unknown name skips the level test. Failure then depends only on
        // whether the active weapon matches requiredWeaponId as it currently stands.
        bool isConditionMet = true;
        string[] split = newValue.Split(' ');
        string weaponName = split[0].Trim().ToUpper();
        if (weaponName != string.Empty && GameData.Instance.getSkills().SkillsDictionary.ContainsKey(weaponName))
        {
            Skill curWeapon = GameData.Instance.getSkills().SkillsDictionary[weaponName];
            string associatedSpecsId = curWeapon.AssociatedSpecsId;
            requiredWeaponId = ListConfig<WeaponSpecs, WeaponIds>.getIdByStringId(associatedSpecsId);
            requiredWeaponLevel = 1;
            if (split.Length >= 2)
            {
                // A non-numeric second token makes TryParse set the required level to 0.
                int.TryParse(split[1], out requiredWeaponLevel);
            }
            // This uses the same level rule as the gear condition: a locked weapon gives 0,
            // otherwise the stored level plus one.
            int currentLevel = curWeapon.IsLocked() ? 0 : GameData.Instance.getSkillLevel(curWeapon.Id) + 1;
            isConditionMet = currentLevel >= requiredWeaponLevel;
        }

        if (GameData.Instance.getActiveWeapon().id != requiredWeaponId || isConditionMet == false)
        {
            _failure = true;
            // onFailure may have no subscribers, hence the null check.
            if (onFailure != null)
            {
                onFailure();
            }
        }
    }
}
