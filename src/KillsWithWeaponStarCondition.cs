/*
 * Star condition met by defeating a set number of enemies while a given weapon is equipped at a
 * required level. init subscribes to the level's AI kill callback. setStarConditionValue resets
 * the count and validates the configured text, failing at once if any check fails. Each kill then
 * advances the progress bar until minimumKills is reached; at that point the condition
 * unsubscribes and success fires.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenuAttribute(fileName = "StarConditions", menuName = "Config/StarConditions/KillsWithWeaponStarCondition")]
public class KillsWithWeaponStarCondition : StarConditionScript
{    
    public WeaponIds requiredWeaponId;
    public int requiredWeaponLevel = 1;
    public int minimumKills = 1;
    private int _kills = 0;

    public KillsWithWeaponStarCondition()
    {
    }

    public override void init(Image starIcon, Image progressFill, Text description)
    {
        base.init(starIcon, progressFill, description);
        LevelController.Instance.AIKillCallback += addAIKill;
    }

    public override float getProgress()
    {
        // This is the ratio of kills to target, capped at 1: 3 of 5 gives 0.6, and 7 of 5 gives 1.
        return (float)_kills / (float)minimumKills < 1 ? (float)_kills / (float)minimumKills : 1;
    }

    public override string getDescription()
    {
        WeaponSpecs specs = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(requiredWeaponId);
        return string.Format(Localizer.text("STARS_DEFEAT_ENEMIES_WITH_WEAPON"), minimumKills, specs.WeaponUpgradeSkills[0].GetName(), requiredWeaponLevel);
    }

    private void addAIKill()
    {
        // After failure the subscription stays, so later kills still arrive here and are ignored.
        if (_failure || _success) {
            return;
        }
        _kills++;
        progressFillImage.fillAmount = getProgress();

        if (_kills >= minimumKills)
        {
            // Unsubscribing on success stops further kill callbacks from reaching this asset.
            LevelController.Instance.AIKillCallback -= addAIKill;
            _success = true;
            onSuccess();
        }
    }

    public override void setStarConditionValue(string newValue)
    {
        _kills = 0;
        if (!CheckStarConditionValues(newValue)) {
            _failure = true;
            if (onFailure != null) {
                onFailure();
            }
        }
    }

    private bool CheckStarConditionValues(string newValue) {
        string[] split = newValue.Split(' ');

        // The text needs three space-separated tokens: weapon name, required level and kill count.
        if (split.Length < 3) {
            return false;
        }
            
        string weaponName = split[0].Trim().ToUpper();
        if (weaponName == string.Empty || !GameData.Instance.getSkills().SkillsDictionary.ContainsKey(weaponName)) {
            Debug.LogWarning("KillsWithWeaponStarCondition weaponName set Wrong: " + weaponName);
            return false;
        }

        Skill curWeapon = GameData.Instance.getSkills().SkillsDictionary[weaponName];
        string associatedSpecsId = curWeapon.AssociatedSpecsId;
        requiredWeaponId = ListConfig<WeaponSpecs, WeaponIds>.getIdByStringId(associatedSpecsId);
        if (!int.TryParse(split[1], out requiredWeaponLevel)) {
            Debug.LogWarning("KillsWithWeaponStarCondition requiredWeaponLevel set Wrong: " + split[1]);
            return false;
        }
        if (!int.TryParse(split[2], out minimumKills)) {
            Debug.LogWarning("KillsWithWeaponStarCondition minimumKills set Wrong: " + split[2]);
            return false;
        }

        // A zero target is raised to 1 so that getProgress never divides by zero.
        if (minimumKills == 0) {
            minimumKills = 1;
        }

        if (GameData.Instance.getActiveWeapon().id != requiredWeaponId) {
            return false;
        }
        // A locked weapon counts as level 0, otherwise the stored level plus one.
        int currentLevel = curWeapon.IsLocked() ? 0 : GameData.Instance.getSkillLevel(curWeapon.Id) + 1;
        if (currentLevel < requiredWeaponLevel) {
            return false;
        }
        return true;
    }
}
