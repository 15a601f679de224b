/*
 * A name and value pair that TrophiesManager matches against the conditions sent with progress.
 */
using System;
using UnityEngine;

[Serializable]
public class TrophyCondition {

    public string ConditionName;
    public string ConditionValue;

}
