using System;

/// <summary>
/// A star of a mission: the condition asset that judges it and this mission's value for it (a time
/// limit, a weapon name, ...), handed to the condition by setStarConditionValue.
/// </summary>
[Serializable]
public class StarCondition
{
    public StarConditionScript starConditionScript;
    public string value;

    public void setStarConditionValue()
    {
        starConditionScript.setStarConditionValue(value);
    }
}
