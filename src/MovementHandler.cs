/*
 * Abstract mover: subclasses supply target checks, direction and time to target. The setTarget
 * overloads do nothing and isMoving returns true unless overridden.
 */
using UnityEngine;


public abstract class MovementHandler : MonoBehaviour
{
    public float speed;

    public abstract bool hasReachedTarget();
    public abstract bool hasTarget();
    public abstract Vector3 getDirectionVector();
    public Vector3? movementVector;
    public virtual void setTarget(GameObject target) { }
    public virtual void setTarget(Vector3 target) { }
    public virtual bool isMoving() { return true; }
    public abstract float getTimeToTarget();
}
