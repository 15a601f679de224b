/*
 * Steers a unit each frame toward a chased GameObject or a fixed point, turning at a capped rate
 * and moving through its Rigidbody when it has one. Update first drops an inactive target, lets an
 * optional defend anchor switch between the attack target and the anchor, and prunes the
 * pathfinder route. It then asks getMovementVector for a heading. That method decides whether to
 * move at all and can probe for line of sight. It sphere-casts ahead to retarget onto a hostile,
 * request a path around a static obstacle, or swing the heading aside. getTargetPosition leads
 * moving targets, and hasReachedTarget decides when to stop.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class TargetChaseHandler : MovementHandler {
    [Tooltip("If time to reach target is lower than this no compensation is used. Used to prevent the compensation vector turning away from player if player is moving directly towards the enemy. Use a high value to disable compensation altogether.")]
    public float timeCompensationLimit;
    [Tooltip("What is the maximum time used to compensate for movement. This value should be based on target speed. A very slow target can compensate more while a very fast target will very easily start moving parallel to the target.")]
    public float maxTimeCompensation;
    [Tooltip("How much can we turn in a second")]
    public float maxAngleDelta;
    [Tooltip("This can be used to prevent animation stuttering if the target moves slower than the follower.")]
    public float minMovementTime;
    [Tooltip("If != -1, attemps to reach this distance from the target")]
    public float maxDistance = -1;
    [Tooltip("If != -1, attempts to move away from the target if it gets closer than this")]
    public float minDistance = -1;
    [Tooltip("If true, we'll attempt to get to a position where we can see our target instead of just distance. Only for enemies!")]
    public bool requireLineOfSight;

    /// <summary>
    /// Both setTarget overloads keep this and movementVector mutually exclusive, but the line of
    /// sight probe in getMovementVector can set movementVector while this stays set, and
    /// getTargetPosition then prefers the point.
    /// </summary>
    private GameObject _movementTarget;
    private Collider _targetCollider;

    private Collider _collider;
    private Rigidbody _rigidBody;
    private float _lookStamp;
    private Vector3 _localMovement;
    private float _sphereCastThickness;
    private float _sphereCastLength;
    /// <summary>
    /// True after the heading was rotated around an obstacle; getMovementVector then keeps that
    /// heading for up to half a second before recomputing it.
    /// </summary>
    private bool _avoidingCollision;
    private HealthType _typeToTarget;
    private AttackHandler _attackHandler;
    private List<Vector3> _path;
    private float _pathCheckTimestamp;
    /// <summary>
    /// Set to -1 by getMovementVector whenever it returns zero, and restarted the next time
    /// movement begins; minMovementTime is measured from here.
    /// </summary>
    private float _movementStartStamp;
    private float _losCheckStamp;
    private int _losCheckMask;
    private MovementHandler _targetMovementHandler;

    /// <summary>
    /// setDefendPosition and setDefendObject each clear the other, so at most one anchor is set.
    /// </summary>
    private GameObject _defendObject;
    private Vector3? _defendPosition;

    void Awake() {
        _collider = GetComponent<Collider>();
        _rigidBody = GetComponent<Rigidbody>();
        if (_collider != null) {
            // Example: bounds width 2 and scale 1 give a cast radius of 0.5, and bounds extents.x
            // of 1 give a cast length of 2.
            _sphereCastThickness = 0.25f * _collider.bounds.size.x * transform.localScale.x;
            _sphereCastLength = _collider.bounds.extents.x + 1;
        } else {
            _sphereCastThickness = 1;
            _sphereCastLength = 1;
        }

        _lookStamp = 0;

        HealthHandler healthHandler = GetComponent<HealthHandler>();
        // Other units compare hits against TYPE_NONE in getMovementVector's retarget check.
        if (healthHandler != null && healthHandler.type == HealthType.TYPE_HOSTILE) {
            _typeToTarget = HealthType.TYPE_FRIENDLY;
        } else {
            _typeToTarget = HealthType.TYPE_NONE;
        }
        _attackHandler = GetComponent<AttackHandler>();
        _losCheckMask = 1 << LayerMask.NameToLayer("Enemy");
        // Both the Enemy layer bit and bit value 16 are excluded once the mask is inverted.
        _losCheckMask |= 16;
        _losCheckMask = ~_losCheckMask;//ignore enemy layer when doing a line of sight check
    }

    public override Vector3 getDirectionVector() {
        return _localMovement;
    }

    public override float getTimeToTarget() {
        if (_movementTarget == null)
            return -1;

        // Example: 10 units away at speed 5 gives 2 seconds.
        return ((_movementTarget.transform.position - transform.position).magnitude) / speed;
    }

    /// <summary>
    /// Casts between collider centres where they exist; the direction is left unnormalized, and
    /// with no target an upward ray from the origin is returned.
    /// </summary>
    private Ray getRayToTarget() {
        if (_movementTarget == null)
            return new Ray(Vector3.zero, Vector3.up);

        Vector3 thisPosition = transform.position;
        if (_collider) {
            thisPosition = _collider.bounds.center;
        }

        Vector3 targetPos = _movementTarget.transform.position;
        if (_targetCollider) {
            targetPos = _targetCollider.bounds.center;
        }
        targetPos -= thisPosition;

        return new Ray(thisPosition, targetPos);
    }

    private void Update() {
        if (_movementTarget && !_movementTarget.activeSelf) {
            setTarget((GameObject)null);
        }

        // Within 5 units of the anchor the unit holds. Beyond that it chases the attack target
        // while it is in range; otherwise, once its current target point is over 20 units away, it
        // heads back to the anchor and drops the attack target.
        if (_defendObject || _defendPosition != null) {
            Vector3 position = _defendPosition == null ? _defendObject.transform.position : _defendPosition.Value;
            float distance = Vector3.Distance(transform.position, position);

            if (distance > 5) {//too far
                if (_attackHandler.getTarget() != null && _attackHandler.isInAttackRange()) {
                    if (_movementTarget != _attackHandler.getTarget()) {
                        setTarget(_attackHandler.getTarget());
                    }
                } else if (getTargetDistance() > 20) {
                    if (_defendObject) {
                        if (_defendObject.activeSelf) {
                            if (_movementTarget != _defendObject) {
                                setTarget(_defendObject);
                            }
                        } else {//defending object died, stop defending
                            _defendObject = null;
                        }
                    } else {
                        // Skips the call when already heading there, since setTarget clears the
                        // path and would restart it every frame.
                        if (movementVector != _defendPosition) {
                            setTarget(_defendPosition.Value);
                        }
                    }
                    _attackHandler.setTarget(null);
                }
            } else if (getTargetPosition() == position) {//back to defend pos, stop moving
                setTarget((GameObject)null);
                _movementStartStamp = Time.time;//set start stamp so we won't get revived until we actually move
            }
        }

        if (_movementTarget && _path != null && _path.Count > 0) {
            if (Time.time - _pathCheckTimestamp > 1) {//check path once per second
                _pathCheckTimestamp = Time.time;
                RaycastHit hit = new RaycastHit();
                if (Physics.SphereCast(getRayToTarget(), _sphereCastThickness, out hit, Mathf.Infinity, _losCheckMask) &&
                    hit.collider.gameObject == _movementTarget) {
                    //we can reach the target in a straight line now, don't need path
                    _path = null;
                }

                if (_path != null && _path.Count >= 2) {
                    // Compares the route via the first waypoint with the route skipping it.
                    // Example: from (0,0,0) with waypoints (5,0,0), (5,0,5) and target (5,0,10),
                    // the current route is 5 + 10 = 15 and the next is about 7.07 + 5 = 12.07, so
                    // the first waypoint is dropped.
                    float distanceAlongCurrent = (transform.position - _path[0]).magnitude + (_path[0] - _movementTarget.transform.position).magnitude;
                    float distanceAlongNext = (transform.position - _path[1]).magnitude + (_path[1] - _movementTarget.transform.position).magnitude;

                    if (distanceAlongCurrent > distanceAlongNext) {
                        _path.RemoveAt(0);
                    }
                }
            }
        }

        Vector3 movement = getMovementVector();
        if (movement != Vector3.zero && !hasReachedTarget()) {
            // Example: 180 degrees per second at 60 frames per second gives about 0.052 radians,
            // roughly 3 degrees per frame.
            float angleDelta = Mathf.Deg2Rad * maxAngleDelta * Time.deltaTime;
            Vector3 direction = Vector3.RotateTowards(transform.forward, movement, angleDelta, 0);
            // Waypoints are faced at once, without the turn limit.
            if (_path != null && _path.Count > 0) {
                direction = movement;
            }
            direction.y = 0;
            transform.forward = direction;

            if (_rigidBody) {
                _rigidBody.MovePosition(transform.position + transform.forward * speed * Time.deltaTime);
            } else {
                transform.position = transform.position + transform.forward * speed * Time.deltaTime;
            }
        }

        // With a collider, a waypoint counts as reached inside bounds grown by 1.25 in size (0.625
        // per side). Without one, the unit must come within 0.5 units, since sqrMagnitude is
        // compared against 0.25.
        if (_path != null && _path.Count > 0) {
            Debug.DrawRay(_path[0] + Vector3.up * 5, Vector3.down * 5, Color.yellow, 0.1f);
            // The collider centre is drawn only when a Collider is present.
            if (_collider) {
                Debug.DrawRay(_collider.bounds.center + Vector3.up * 5, Vector3.down * 5, Color.green, 0.1f);
                Bounds expanded = _collider.bounds;
                expanded.Expand(1.25f);
                if (expanded.Contains(_path[0])) {
                    _path.RemoveAt(0);
                }
            } else if ((transform.position - _path[0]).sqrMagnitude < 0.25f) {
                _path.RemoveAt(0);
            }
        } else if (hasReachedTarget()) {
            // Only the point target is cleared here; a GameObject target stays set.
            movementVector = null;
        }
    }

    /// <summary>
    /// Clears movementVector and the path so getTargetPosition follows the object. A non-null
    /// target's MovementHandler and Collider are cached for leading and line of sight casts.
    /// </summary>
    public override void setTarget(GameObject target) {
        _movementTarget = target;

        if (target != null) {
            _targetMovementHandler = target.GetComponent<MovementHandler>();
            _targetCollider = target.GetComponent<Collider>();
        }

        movementVector = null;

        _path = null;
    }

    public override void setTarget(Vector3 target) {
        movementVector = target;
        _movementTarget = null;
        _targetCollider = null;
        _targetMovementHandler = null;
        _path = null;
    }

    private float getTargetDistance() {
        return Vector3.Distance(transform.position, getTargetPosition());
    }

    public override bool hasTarget() {
        return _movementTarget != null || movementVector != null;
    }

    /// <summary>
    /// Never reports reached while minMovementTime since the start stamp has not passed. A point
    /// target counts as reached only within minDistance, so at -1 it never does. An object counts
    /// inside the band: with minDistance 3 and maxDistance 10, any distance from 3 to 10.
    /// </summary>
    public override bool hasReachedTarget() {
        if (Time.time - _movementStartStamp < minMovementTime) {
            return false;
        }

        float distance = getTargetDistance();

        if (movementVector != null) {//to move towards or away from a position
            if (distance <= minDistance) {
                return true;
            }
        } else {
            if (maxDistance == -1 || distance <= maxDistance) {
                if (minDistance == -1 || distance >= minDistance) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Priority: point target, then the object, led when it moves, then one unit ahead of this
    /// unit.
    /// </summary>
    private Vector3 getTargetPosition() {
        if (movementVector != null) {
            return movementVector.Value;
        }

        if (_movementTarget != null) {
            float time = getTimeToTarget();
            if (_targetMovementHandler == null || time < timeCompensationLimit || !_targetMovementHandler.isMoving()) {
                return _movementTarget.transform.position;//if the target moves towards or away from us, a direct line is the fastest way
            } else {//otherwise we need to compensate for the targets movement to get close as fast as possible
                // Example: a time to target of 3 clamped to a maxTimeCompensation of 1.5, with
                // target speed 4 along (1,0,0), gives a lead of (6,0,0). This is dropped on x if
                // this unit faces negative x. Mathf.Sign returns 1 for zero, and z is never
                // checked.
                time = Mathf.Min(time, maxTimeCompensation);
                // Offset is the target's travel over the clamped time. Each axis is dropped when its sign
                // disagrees with this unit's forward, so the lead never points behind the current
                // heading.
                Vector3 compensate = _targetMovementHandler.speed * _targetMovementHandler.getDirectionVector() * time;
                Vector3 thisForward = transform.forward;
                if (Mathf.Sign(thisForward.x) != Mathf.Sign(compensate.x)) {
                    compensate.x = 0;
                }
                if (Mathf.Sign(transform.forward.y) != Mathf.Sign(compensate.y)) {
                    compensate.y = 0;
                }
                return _movementTarget.transform.position + compensate;
            }
        }

        return transform.position + transform.forward;//follow own forward if there's no set movement target
    }

    public Vector3 getMovementVector() {
        float distance = getTargetDistance();

        if (_movementTarget && requireLineOfSight) {
            // At most every half second, and only within maxDistance, it samples positions on a
            // circle around the target at this unit's distance, rotated by up to 110 degrees each
            // way. The first with clear sight becomes a flattened point target. Clear sight from
            // the current spot leaves movementVector unchanged.
            if (Time.time - _losCheckStamp > 0.5f && distance < maxDistance) {
                _losCheckStamp = Time.time;
                Vector3 thisPosition = transform.position;
                if (_collider)
                    thisPosition = _collider.bounds.center;
                Vector3 targetPos = _movementTarget.transform.position;
                if (_targetCollider)
                    targetPos = _targetCollider.bounds.center;
                bool result = false;
                for (int i = 0; i < 6; i++) {//double-cone around a number of vertical planes, sweep through them until one has clear LOS
                    RaycastHit hit = new RaycastHit();
                    Vector3 right = Quaternion.AngleAxis(i * 22, Vector3.up) * (thisPosition - targetPos) + targetPos;//22 = 180 / 8 planes
                    Vector3 left = Quaternion.AngleAxis(-i * 22, Vector3.up) * (thisPosition - targetPos) + targetPos;
                    Ray rayForward = new Ray(right, targetPos - right);
                    Debug.DrawRay(rayForward.origin, rayForward.direction * 20, Color.blue, 0.5f);
                    if (Physics.SphereCast(rayForward, 0.2f, out hit, 20, _losCheckMask)) {
                        if (_movementTarget == hit.collider.gameObject) {
                            result = true;
                            if (i != 0) {
                                right.y = 0;
                                movementVector = right;
                            }
                            break;
                        }
                    }
                    if (i != 0) {//don't double check plane 1
                        Ray rayBackwards = new Ray(left, targetPos - left);
                        Debug.DrawRay(rayBackwards.origin, rayBackwards.direction * 20, Color.blue, 0.5f);
                        if (Physics.SphereCast(rayBackwards, 0.2f, out hit, 20, _losCheckMask)) {
                            if (_movementTarget == hit.collider.gameObject) {
                                result = true;
                                left.y = 0;
                                movementVector = left;
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Moves when the object is outside the distance band, when a point target exists, or while
        // minMovementTime is still running.
        if ((_movementTarget && (distance > maxDistance || distance < minDistance)) || movementVector != null || Time.time - _movementStartStamp < minMovementTime) {
            if (_movementStartStamp < 0)
                _movementStartStamp = Time.time;

            // Heads for the first waypoint if a path exists, otherwise for the target point. When
            // closer than minDistance, the heading is reversed to back away.
            if (Time.time - _lookStamp > 0.5f || !_avoidingCollision) {
                _avoidingCollision = false;

                if (_path != null && _path.Count > 0) {
                    _localMovement = _path[0] - transform.position;
                } else {
                    _localMovement = getTargetPosition() - transform.position;
                }

                _localMovement.y = 0;
                _localMovement.Normalize();

                if (distance < minDistance) {
                    _localMovement = new Vector3(-_localMovement.x, -_localMovement.y, -_localMovement.z);
                }

                _lookStamp = Time.time;

                bool movementDirectionClear = false;

                float offset = 0;
                // The loop repeats only after rotating past an obstacle. Offsets run -20, 40, -60,
                // 80 and so on, each applied to the already rotated heading, so the net headings
                // alternate -20, +20, -40, +40. It gives up once the offset exceeds 360.
                do {
                    RaycastHit hit = new RaycastHit();
                    Vector3 position = transform.position;
                    if (_collider) {
                        position = _collider.bounds.center;
                    }
                    Debug.DrawRay(position, _localMovement * _sphereCastLength, Color.red, 1);
                    if (Physics.SphereCast(position, _sphereCastThickness, _localMovement, out hit, _sphereCastLength)) {
                        if (hit.collider.gameObject != _movementTarget) {
                            HealthHandler healthHandler = hit.collider.gameObject.GetComponent<HealthHandler>();
                            // A living unit of the targeted type becomes both the attack and
                            // movement target, but only when an AttackHandler exists.
                            if (healthHandler && !healthHandler.isDead() && healthHandler.type == _typeToTarget) {
                                movementDirectionClear = false;
                                if (_attackHandler) {
                                    _attackHandler.setTarget(hit.collider.gameObject);
                                    setTarget(hit.collider.gameObject);
                                }
                            } else {
                                if (_path == null || _path.Count == 0) {//only set a path if we don't already have one
                                    // Requests a route only for objects without HealthHandler or
                                    // neutral ones; the continue jumps to the loop test, which is
                                    // false, so the loop ends.
                                    if (healthHandler == null || healthHandler.type == HealthType.TYPE_NEUTRAL) {
                                        movementDirectionClear = false;//reached a static obsticle, try to navigate around it
                                        _path = Pathfinder.Instance.findPath(transform.position, getTargetPosition());
                                        Pathfinder.Instance.drawPath(_path);
                                        continue;
                                    }
                                }
                                movementDirectionClear = true;

                                offset = (Mathf.Abs(offset) + 20) * Mathf.Sign(offset) * -1;//rotate the vector around until a clear path is found
                                _localMovement = Quaternion.AngleAxis(offset, Vector3.up) * _localMovement;
                                _avoidingCollision = true;
                            }
                        } else {
                            // Hitting the target itself, or hitting nothing, keeps the current
                            // heading.
                            movementDirectionClear = false;
                        }
                    } else {
                        movementDirectionClear = false;
                    }
                    if (Mathf.Abs(offset) > 360) {
                        break;
                    }
                } while (movementDirectionClear);
            }

            return _localMovement;
        }

        // Marks the unit idle so the next movement restarts the start stamp.
        _movementStartStamp = -1;
        return Vector3.zero;
    }

    public void setDefendPosition(Vector3 target) {
        _defendPosition = target;
        _defendObject = null;
    }

    public void setDefendObject(GameObject target) {
        _defendObject = target;
        _defendPosition = null;
    }
}
