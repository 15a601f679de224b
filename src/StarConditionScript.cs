/*
 * Base asset for a star condition. It holds the success and failure actions, the row's UI
 * references, and the success, failure and evaluated flags that subclasses set. The defaults
 * report no progress, an empty description, no timer and no per-frame work.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class StarConditionScript : ScriptableObject
{
    public string SWRVE_ID;
    public Action onSuccess;
    public Action onFailure;
    public Image progressFillImage;
    public Text descriptionText;
    public Image starImage;
    protected bool _success = false;
    protected bool _failure = false;
    protected bool _successEvaluated = false;

    public StarConditionScript()
    {
    }

    /// <summary>
    /// Clears all three flags so that a reused asset starts each mission undecided.
    /// </summary>
    public virtual void init(Image starIcon, Image progressFill, Text description)
    {
        starImage = starIcon;
        progressFillImage = progressFill;
        descriptionText = description;
        _failure = false;
        _success = false;
        _successEvaluated = false;
    }

    public virtual float getProgress()
    {
        return 0;
    }

    public virtual string getDescription()
    {
        return string.Empty;
    }

    public virtual void update()
    {
    }

    public virtual bool getIsSuccess()
    {
        return _success;
    }

    public virtual bool getIsFailure()
    {
        return _failure;
    }

    public virtual void setStarConditionValue(string newValue)
    {
    }

    public virtual bool hasTimer()
    {
        return false;
    }
}
