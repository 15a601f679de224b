/*
 * Aims a tesla shot at a GameObject or a point. Start optionally locks onto the inspector target
 * and configures the main beam from the tesla gun specs and this object's BulletHandler damage.
 * setTarget with an object stores its collider centre as the point target. getDirectionVector then
 * follows the live collider centre while a collider is held, else the stored point. Time to target
 * is always 0.
 */
using UnityEngine;

public class TeslaMovementHandler : MovementHandler {
    [Tooltip("If true, even if setTarget() is called with a GameObject only the direction will be saved")]
    public bool preventTargetLock;
    public GameObject target;
    public GameObject mainBeam;
    protected Collider _targetCollider;

    protected Vector3 _direction;

    void Start() {
        if (target) {
            setTarget(target);
        }
        //set up beam params
        WeaponSpecs shotData = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(WeaponIds.WEAPON_PLAYER_TESLA_GUN);
        float beamRadius = shotData.radius; 
        float dmg = gameObject.GetComponent<BulletHandler>().damage;
        mainBeam.GetComponent<TeslaBeamHandler>().setBeamParams(dmg, beamRadius, 5);

    }

    public override Vector3 getDirectionVector() {
        if (_targetCollider != null) {
            Bounds bounds = _targetCollider.bounds;
            return ((bounds.center - transform.position).normalized);//getting the center of collider bounds
        } else if (movementVector != null) {
            return ((movementVector.Value - transform.position).normalized);
        }
        return Vector3.zero;
    }

    public override float getTimeToTarget() {
        return 0;
    }

    public override void setTarget(GameObject target) {
        this.target = target;
        if (target == null) {
            _targetCollider = null;
        } else {
            Vector3 targetPoint = target.transform.position;
            _targetCollider = target.GetComponent<Collider>();
            if (_targetCollider != null) {
                targetPoint = _targetCollider.bounds.center;
            }
            setTarget(targetPoint);
        }
        // With preventTargetLock, the point and _direction set above remain, so getDirectionVector
        // aims at that fixed point instead of following the object.
        if (preventTargetLock) {
            this.target = null;
            _targetCollider = null;
        }


    }

    public override void setTarget(Vector3 target) {
        movementVector = target;
        _direction = (movementVector.Value - transform.position).normalized;
    }

    public override bool hasTarget() {
        if (this.target != null || movementVector != null) {
            return true;
        } else {
            return false;
        }
    }

    public override bool hasReachedTarget() {
        //Always ignores
        return false;
    }
}
