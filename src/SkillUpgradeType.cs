/*
 * Upgrade type asset whose Id is derived from its asset name and serves as a localization key,
 * with a display format that can embed a localized fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text.RegularExpressions;

[CreateAssetMenu(fileName = "NewSkillUpgradeType", menuName = "Config/SkillUpgradeType")]
public class SkillUpgradeType : ScriptableObject
{
    public Sprite Icon;
    public string Id;
    public string ValueDisplayFormat;

    public Skill ModifyingSkill;

    public string GetShortDescription()
    {
        return Localizer.text(Id);
    }

    public string GetValueDisplayFormat()
    {
        string tag = "<lang>";
        int tagIndex = ValueDisplayFormat.IndexOf(tag);

        if(tagIndex >= 0)    // Tag found in format, need localization
        {
            string langTag = "</lang>";
            int langIndex = ValueDisplayFormat.IndexOf(langTag);

            string langString = ValueDisplayFormat.Substring(tagIndex + tag.Length, langIndex - tagIndex - tag.Length);
            // Text between <lang> and </lang> is localized and inserted where the tags were, e.g.
            // "+{0} <lang>SEC</lang>" becomes "+{0} " followed by the localized SEC.
            string formatString = ValueDisplayFormat.Remove(tagIndex, (langIndex - tagIndex + langTag.Length));

            return formatString.Insert(tagIndex, Localizer.text(langString));
        }
        else
            return ValueDisplayFormat;
    }

    protected virtual void OnValidate()
    {
        initialize();
    }

    protected virtual void Awake()
    {
        initialize();
    }

    private void initialize()
    {
        // Splits before every uppercase letter except the first, so an asset named SpeedBoost gets
        // the Id SPEED_BOOST; running on validate and on awake keeps Id in step with the asset
        // name.
        Id = string.Join("_", Regex.Split(name, @"(?<!^)(?=[A-Z])")).ToUpper();
    }
}
