/*
 * Drives a boss by polling every 0.1 seconds. While the boss is alive, not frozen and the player
 * object is active, it picks one action whose conditions all hold, weighted by Frequency, and
 * starts it against the player. It then waits until that action's ActionEnded clears the current
 * slot. Death or freezing stops the running action. Start copies the config and each action so
 * per-boss state stays off the shared assets, and it registers a bossinfo console command that
 * logs the actions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Linq;

public class BossBehaviour : MonoBehaviour
{
    public BossFightConfig BossFightConfig;

    private BossActionContainer currentBossAction;
    private HealthHandler healthHandler;

    protected virtual void Start()
    {
        ConsoleCommandManager.RegisterConsoleCommand("bossinfo", getBossActionsDescription, "Showing boss' actions info. Syntax: bossinfo [detailed]. If detailed argument is specified additional info about actions and conditions parameters is shown.");
        // The config is copied so that replacing each container's BossAction below leaves the
        // shared asset untouched.
        BossFightConfig = Instantiate(BossFightConfig);
        //Instantiate every boss action and condition cuz ScriptableObjects has common data when theres no instantiate
        for(int i = 0; i<BossFightConfig.ActionContainers.Count; ++i)
        {
            BossFightConfig.ActionContainers[i].BossAction = Instantiate(BossFightConfig.ActionContainers[i].BossAction);
            // This must follow the copy on the previous line so that Initialize and the condition
            // clones are set up on this boss's own action instance.
            BossFightConfig.ActionContainers[i].Initialize(gameObject);
        }
        healthHandler = GetComponent<HealthHandler>();

        // Stops the running action at the moment of death; the selection loop also clears the slot
        // on a later tick.
        healthHandler.addOnDeathCallback(stopCurrentAction);

        StartCoroutine(actionSelectionCoroutine());
    }

    void OnDisable()
    {
        // Start runs only once, so re-enabling the component does not restart the selection loop.
        StopAllCoroutines();
    }


    IEnumerator actionSelectionCoroutine()
    {
        StatusEffectHandler statusEffectHandler = GetComponent<StatusEffectHandler>();
        WaitForSeconds delay = new WaitForSeconds(0.1f);

        while (true)
        {
            if (healthHandler.isDead())
            {
                if (null != currentBossAction)
                {
                    currentBossAction.BossAction.StopAction();
                    currentBossAction = null;
                }
            }
            else
            {
                // Freezing cancels the current action instead of pausing it, and a new one is
                // chosen after the effect ends.
                if (statusEffectHandler && statusEffectHandler.isEffectActive(StatusEffectIds.STATUS_FROZEN))
                {
                    if (null != currentBossAction)
                    {
                        currentBossAction.BossAction.StopAction();
                        currentBossAction = null;
                    }

                }
                else if (currentBossAction == null && LevelController.Instance.player.activeSelf)
                {
                    // A new action is picked only when none is running; the ActionEnded handler
                    // added below sets currentBossAction back to null so the next tick can pick
                    // again.
                    BossActionContainer newAction = chooseBossAction();
                    if (newAction != null)
                    {
                        currentBossAction = newAction;
                        newAction.BossAction.ActionEnded += () => { currentBossAction = null; };
                        newAction.BossAction.StartAction(gameObject, LevelController.Instance.player);
                        // Conditions are notified after StartAction so each can record this use.
                        newAction.NotifyConditions();
                    }
                }
            }
            yield return delay;
        }
    }

    private BossActionContainer chooseBossAction()
    {
        //Get list of actions that can be performed at the time
        List<BossActionContainer> availableActions = new List<BossActionContainer>();

        for (int i = 0; i < BossFightConfig.ActionContainers.Count; ++i)
        {
            if (BossFightConfig.ActionContainers[i].AreAllConditionsMet(gameObject))
            {
                availableActions.Add(BossFightConfig.ActionContainers[i]);
            }
        }

        // If no container passes its conditions, null is returned and the loop tries again on the
        // next tick.
        if (availableActions.Count > 0)
        {
            int actionIndex = pickRandomActionIndex(availableActions);
            return availableActions[actionIndex];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Weighted roulette choice. With frequencies 1 and 3 and a random value of 2.5, the running
    /// sums are 1 then 4, so index 1 is picked; each action's chance is its Frequency over the
    /// total.
    /// </summary>
    private int pickRandomActionIndex(List<BossActionContainer> bossActions)
    {
        //Calculate sum of action weights
        float sumFrequency = 0.0f;
        for (int i = 0; i < bossActions.Count; ++i)
        {
            sumFrequency += bossActions[i].Frequency;
        }

        //Pick the number from a range
        float rand = Random.Range(0.0f, sumFrequency);

        //Find the matching action
        float currSum = 0.0f;
        // Falls back to the first action when no running sum reaches the random value.
        int chosenIndex = 0;

        for (int i = 0; i < bossActions.Count; ++i)
        {
            currSum += bossActions[i].Frequency;

            //n-th action has been chosen
            if (currSum >= rand)
            {
                chosenIndex = i;
                break;
            }
        }

        return chosenIndex;
    }


    //Print information about Boss's actions and conditions
    private void getBossActionsDescription(string detailedInfo)
    {
        StringBuilder debugOut = new StringBuilder();
        debugOut.AppendLine("===========BOSS INFO===========");
        debugOut.AppendLine();

        for (int i = 0; i < BossFightConfig.ActionContainers.Count; ++i)
        {
            BossActionContainer bossAction = BossFightConfig.ActionContainers[i];
            debugOut.Append("Action name: ");
            debugOut.AppendLine(bossAction.BossAction.ToString());

            // Only the exact argument "detailed" adds each public field of the action with its
            // value.
            if (detailedInfo.Equals("detailed"))
            {
                FieldInfo[] fields = bossAction.BossAction.GetType().GetFields().Where(f => f.IsPublic == true).ToArray();
                foreach (FieldInfo field in fields)
                {
                    debugOut.Append(field.Name).Append(": ");
                    debugOut.AppendLine(field.GetValue(bossAction.BossAction).ToString());
                }
            }

            for (int j = 0; j < bossAction.ActionConditions.Count; ++j)
            {
                ActionCondition condition = bossAction.ActionConditions[j];
                debugOut.Append(string.Format("Condition {0}: ", j));
                debugOut.AppendLine(condition.ToString());
            }
            debugOut.AppendLine();
        }
        Debug.Log(debugOut.ToString());
    }

    /// <summary>
    /// This leaves currentBossAction set; the slot is cleared in the selection loop.
    /// </summary>
    private void stopCurrentAction()
    {
        if (currentBossAction != null)
        {
            currentBossAction.BossAction.StopAction();
        }
    }

    //Throws event to the current boss action
    public void AnimationEvent(string param)
    {
        // Events are forwarded only while an action is running; events that arrive between actions
        // are dropped.
        if (currentBossAction != null && currentBossAction.BossAction != null)
        {
            currentBossAction.BossAction.AnimationEvent(param);
        }
    }


}
