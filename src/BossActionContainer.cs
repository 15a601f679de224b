using System.Collections.Generic;
using UnityEngine;

// This class is a wrapper for BossAction that adds additional parameters that control
// when the BossAction should be invoked and how often it should be done

[System.Serializable]
public class BossActionContainer
{
    public BossAction BossAction;
    public float Frequency = 1f; // Higher value = more likely that this action will be chosen
    public List<ActionCondition> ActionConditions = new List<ActionCondition>(); // This list contains conditions that have to be fulfilled in order to let the boss use this attack

    //Initialize BossActionContainer
    public void Initialize(GameObject self)
    {
        // Called once per boss from BossBehaviour.Start after the action was cloned.
        BossAction.Initialize(self);
        initConditions(self);
    }

    // Creates copies of conditions and initializes them
    private void initConditions(GameObject self)
    {
        //Initialize conditions
        for (int i = 0; i < ActionConditions.Count; ++i)
        {
            //Make clones so the original values are left unchanged
            ActionConditions[i] = (ActionCondition)Object.Instantiate(ActionConditions[i]);
            ActionConditions[i].Init(self);
        }
    }


    // Notify conditions that they action was used
    public void NotifyConditions()
    {
        for (int i = 0; i < ActionConditions.Count; ++i)
        {
            // Called right after StartAction.
            ActionConditions[i].ActionUsed();
        }
    }


    // Returns true if all of the conditions return true, false otherwise
    public bool AreAllConditionsMet(GameObject self)
    {
        // An empty condition list is always met.
        for (int i = 0; i < ActionConditions.Count; ++i)
        {
            if (ActionConditions[i].IsConditionMet(self) == false)
            {
                return false;
            }
        }

        return true;
    }
}
