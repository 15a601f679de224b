using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/* Class used to define a tutorial step. It stores the associated action for the step,
 * which is run when Execute() is called. SetEndButton hooks an action to a button
 * that is removed again after the first click.
 */
public class TutorialStep 
{	
    /// <summary>
    /// Only one action is kept, and it must be set before Execute, which calls it without a null
    /// check.
    /// </summary>
    private Action onExecuteAction;

    public void Execute()
    {
        onExecuteAction();
    }

    public void AddOnExecuteAction(Action action)
    {
        // This replaces any previous action rather than adding to it.
        onExecuteAction = action;
    }

    public void SetEndButton(Button button, UnityAction onClickAction)
    {
        button.onClick.AddListener(onClickAction);
        // The extra listener removes onClickAction on the first click, so the step's action runs
        // once per SetEndButton call.
        button.onClick.AddListener(() => {
            button.onClick.RemoveListener(onClickAction);
        });
    }
}
