/*
 * Asset-based predicate on a GameObject, with optional setup and after-use hooks.
 */
using UnityEngine;

public abstract class ActionCondition : ScriptableObject {
    public abstract bool IsConditionMet(GameObject self);
    public virtual void Init(GameObject self) {}
    public virtual void ActionUsed() {}
}
