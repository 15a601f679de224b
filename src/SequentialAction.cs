/*
 * Runs a list of boss actions one after another. Each child's ActionEnded is hooked to
 * startNextAction, which unhooks the finished child, then starts the next one or raises this
 * action's own ActionEnded after the last. Initialize must run before StartAction, because it
 * replaces each entry with its own copy.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/SequentialAction")]
public class SequentialAction : BossAction
{
    public List<BossAction> BossActionsSequence;

    int currentActionIndex;
    GameObject parent;
    GameObject target;

    public override void Initialize()
    {
        for (int i = 0; i < BossActionsSequence.Count; i++)
        {
            // Each entry is replaced by a copy, so the state of a running child is not shared with
            // the asset in the list.
            BossActionsSequence[i] = Instantiate(BossActionsSequence[i]);
            BossActionsSequence[i].Initialize();
        }
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        // -1 means no child is running, so the first startNextAction call skips the unhook step.
        currentActionIndex = -1;
        this.parent = parent;
        this.target = target;
        startNextAction();
    }

    private void startNextAction()
    {
        if (currentActionIndex != -1)
        {
            BossActionsSequence[currentActionIndex].ActionEnded -= startNextAction;
        }

        // Also true for an empty list, which ends at once.
        if (currentActionIndex >= BossActionsSequence.Count - 1)
        {
            callActionEnded();
            return;
        }

        currentActionIndex++;

        BossActionsSequence[currentActionIndex].ActionEnded += startNextAction;
        BossActionsSequence[currentActionIndex].StartAction(parent, target);
    }

    public override void AnimationEvent(string param)
    {
        BossActionsSequence[currentActionIndex].AnimationEvent(param);
    }

    public override void StopAction()
    {
        // Unhooked first, so stopping the child cannot advance the sequence.
        BossActionsSequence[currentActionIndex].ActionEnded -= startNextAction;
        BossActionsSequence[currentActionIndex].StopAction();
    }
}
