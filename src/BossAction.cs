/*
 * Abstract base for boss attacks stored as ScriptableObject assets: a driver starts an action,
 * forwards animation events to it and may stop it, while subclasses signal completion by raising
 * ActionEnded through callActionEnded. Helpers fill a projectile pool and measure the signed yaw
 * from a parent's facing to a target.
 */
using UnityEngine;
using System;

public abstract class BossAction : ScriptableObject
{
    public event Action ActionEnded;

    public abstract void StartAction(GameObject parent, GameObject target = null);
    public abstract void StopAction();

    public abstract void AnimationEvent(string param);


    public virtual void Initialize() { }

    public virtual void Initialize(GameObject self)
    {
        Initialize();
    }

    protected void callActionEnded()
    {
        if (ActionEnded != null)
        {
            ActionEnded();
        }
    }

    protected void createPool(PoolIds ProjectileId)
    {
        PoolSpecs specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(ProjectileId);
        // The pool size is reset to its initial value before the pool is asked to add elements.
        specs.poolSize = specs.initialPoolSize;
        ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(specs);
    }

    protected float getParentTargetAngle(GameObject parent, GameObject target)
    {
        Vector3 fwd = parent.transform.forward;
        Vector3 targetDir = target.transform.position - parent.transform.position;
        float angle = angleDir(fwd, targetDir);
       return angle;
    }

    private float angleDir(Vector3 from, Vector3 to)
    {
        float angle = Quaternion.FromToRotation(from, to).eulerAngles.y;

        // The yaw arrives as 0 to 360 and is folded into -180 to 180, so 270 becomes -90.
        if (angle > 180)
            return angle - 360;
        return angle;
    }
}
