/*
 * Turns screen touches (or the left mouse button where touch is not supported) into movement for a
 * third-person character. Taps on hostile or neutral objects set an attack target, and taps on
 * touchable items turn the character toward them. Taps or drags on the terrain layer store a
 * ground point in movementVector. Each Update rebuilds a per-frame touch table, follows one
 * dragging finger by id, decides sprinting from drag time or a double tap, then moves and turns
 * the character. In the other control mode a joystick drives movement instead, the body turns
 * toward the closest target, and LateUpdate eases a head bone toward it.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityStandardAssets.Characters.ThirdPerson;

public class TapToMove : MovementHandler
{
	public float doubleTapTimeThreshold;
	public float doubleTapDeltaThreshold;
	public Camera cam;
	public int maxTrackedTouches;
	public float moveSoundChance;
	public float attackSoundChance;
	[Tooltip("Optional indicator to show where player tapped")]
	public GameObject movementIndicatorPrefab;
	protected GameObject _movementIndicator;
	[Tooltip("How long the player needs to drag until sprint starts")]
	public float sprintDragDelay;
	public bool sprintRequiresDoubleTap;
	public bool sprintDisabled;
	public bool controlDisabled;
	public GameObject joystick;

	[Tooltip("How the shooting will affect the speed of player movement")]
	public float shootingMovementModifier;

	protected float _draggingTime;
	/// <summary>
	/// -1 means no finger is driving movement; only touches with this id can set ground targets.
	/// </summary>
	private int _dragFingerId = -1;
	private bool _sprinting;
	private float _movementSpeedModifier = 1.0f;

	private int _terrainMask;
	private float _lastTap;
	private Vector3 _lastTapLocation;

	protected ThirdPersonCharacter _controller;
	protected LevelController _levelController;
	protected AttackHandler _attackHandler;
	private HealthHandler _healthHandler;
	private Rigidbody _rigidBody;
	private JoystickHandler _joystickHandler;

	protected Vector3 _facingDirection;
	private GameObject _headObject;
	private float _headAngle;
	private Quaternion _headRotation;
	private bool _shouldLookAtTarget;

	private bool _enabled;
	/// <summary>
	/// Sized to maxTrackedTouches in Start, so Start must run before Update; slot i holds the i-th
	/// touch of the current frame.
	/// </summary>
	private TouchInfo[] _touches;

	protected virtual void Start()
	{
		_controller = GetComponent<UnityStandardAssets.Characters.ThirdPerson.ThirdPersonCharacter>();
		_attackHandler = GetComponent<AttackHandler>();
		_healthHandler = GetComponent<HealthHandler>();
		_rigidBody = GetComponent<Rigidbody>();
		// Bit mask that limits the ground raycast to the TerrainPlane layer.
		_terrainMask = 1 << LayerMask.NameToLayer("TerrainPlane");

		if (joystick)
			_joystickHandler = joystick.GetComponent<JoystickHandler>();

		GameObject levelController = GameObject.Find("LevelController");
		if (levelController != null)
			_levelController = levelController.GetComponent<LevelController>();

		if (movementIndicatorPrefab)
		{
			_movementIndicator = Instantiate(movementIndicatorPrefab);
			_movementIndicator.SetActive(false);
		}

		// Time.time is never negative, so starting at -1 puts the previous tap at least one second
		// in the past.
		_lastTap = -1;
		_sprinting = false;
		_enabled = true;
		_touches = new TouchInfo[maxTrackedTouches];
	}

	public void callUpdate()
	{
		Update();
	}

	/// <summary>
	/// Reports only the sprint flag, not whether a movement target exists.
	/// </summary>
	public override bool isMoving()
	{
		return _sprinting;
	}

	protected virtual void Update()
	{
		// While the level is not running, the component is disabled or the character is dead,
		// nothing is processed and any stored target is kept.
		if(_levelController != null && !_levelController.gameRunning)
			return;

		if (!_enabled || _healthHandler.isDead())
			return;

		// Clearing the flags keeps touches from earlier frames, or touches now over the UI, from
		// being handled again.
		for (int i = 0; i < maxTrackedTouches; ++i)
			_touches[i].updated = false;

		for (int i = 0; i < Input.touchCount && i < maxTrackedTouches; ++i)
		{
			Touch t = Input.GetTouch(i);
			if (EventSystem.current.IsPointerOverGameObject(t.fingerId))
				continue;
			_touches[i] = new TouchInfo(t.position, t.fingerId, t.phase);
		}

		// for testing purposes
		if (!Input.touchSupported && !EventSystem.current.IsPointerOverGameObject())
		{
			if (Input.GetMouseButton(0)) _touches[0] = new TouchInfo(Input.mousePosition, 0, TouchPhase.Moved);
			if (Input.GetMouseButtonDown(0)) _touches[0] = new TouchInfo(Input.mousePosition, 0, TouchPhase.Began);
			if (Input.GetMouseButtonUp(0)) _touches[0] = new TouchInfo(Input.mousePosition, 0, TouchPhase.Ended);
		}

		// With controlDisabled no touch is handled, but target arrival, movement and turning below
		// still run.
		for (int i = 0; i < _touches.Length && !controlDisabled; ++i)
		{
			if (!_touches[i].updated)
				continue;

			if (_touches[i].phase == TouchPhase.Began || _touches[i].phase == TouchPhase.Moved || _touches[i].phase == TouchPhase.Stationary)
			{
				Ray ray = cam.ScreenPointToRay(_touches[i].position);
				bool handle = true;

				if (_touches[i].phase == TouchPhase.Began)
				{
					// Sphere of radius 0.5 cast up to 100 units against all layers; hits are
					// examined until one of them consumes the tap.
					RaycastHit[] hitAllObjects = Physics.SphereCastAll(ray, 0.5f, 100);
					for (int hitObject = 0; hitObject < hitAllObjects.Length && handle != false;
					++hitObject)
					{
						RaycastHit hit = hitAllObjects[hitObject];

						HealthHandler health = hit.collider.gameObject.GetComponent<HealthHandler>();
						if (health != null)
						{
							if (health.type == HealthType.TYPE_HOSTILE || health.type == HealthType.TYPE_NEUTRAL)
							{
								if (_attackHandler)
								{
									_attackHandler.setTarget(hit.collider.gameObject);
									// In tap-to-move mode the attack target is kept at any range;
									// in other modes it is kept only when already in range.
									if (_attackHandler.isInAttackRange() || GameData.Instance.getControlsType() == ControlsType.CONTROLS_TAP_TO_MOVE)
									{
										if (Random.value < attackSoundChance)
										{
										}
									}
									else
									{
										_attackHandler.setTarget(null);
									}
								}

								// A target in range consumes the tap as an attack, so no ground
								// target is set from it.
								if (_attackHandler.isInAttackRange())
								{
									handle = false;
								}
							}
						}

						ITouchableItem touchedItem = hit.collider.gameObject.GetComponent<ITouchableItem>();
						// An item whose touched() returns true consumes the tap; its centre is
						// flattened to the character's height so the turn stays horizontal.
						if (touchedItem != null && touchedItem.touched())
						{
							Vector3 lookAtPoint = hit.collider.bounds.center;
							lookAtPoint.y = transform.position.y;
							transform.LookAt(lookAtPoint);
							handle = false;
						}
					}

					// An unconsumed tap claims the drag finger only if none is held; a consumed
					// tap cancels sprinting and resets the drag time.
					if (GameData.Instance.getControlsType() == ControlsType.CONTROLS_TAP_TO_MOVE)
					{
						if (handle)
						{
							if (_dragFingerId == -1)
							{
								_draggingTime = 0;
								_dragFingerId = _touches[i].id;
								if (Random.value < moveSoundChance)
								{
								}
							}
						}
						else
						{
							_sprinting = false;
							_draggingTime = 0;
						}
					}
				}
				else
				{
					// For the held drag finger, handle is cleared so the ground target is only
					// re-aimed after the drag time passes sprintDragDelay.
					if (_touches[i].id == _dragFingerId)
					{
						handle = false;
						_draggingTime += Time.deltaTime;
					}
				}

				if (GameData.Instance.getControlsType() == ControlsType.CONTROLS_TAP_TO_MOVE)
				{
					RaycastHit hit = new RaycastHit();
					if (_touches[i].id == _dragFingerId)
					{
						bool targetSet = false;
						if (handle || (_draggingTime > sprintDragDelay))
						{
							if (Physics.Raycast(ray, out hit, 100, _terrainMask))
							{
								if (_touches[i].phase == TouchPhase.Began)
								{
									// Counts as a double tap when it comes within
									// doubleTapTimeThreshold seconds and both offsets, divided by
									// screen width, stay under doubleTapDeltaThreshold. On a 1000
									// px wide screen with a threshold of 0.05, that allows up to
									// 50 px on each axis.
									if (((Time.time - _lastTap) < doubleTapTimeThreshold) &&
										(Mathf.Abs((_lastTapLocation.x - _touches[i].position.x) / Screen.width) < doubleTapDeltaThreshold) &&
										(Mathf.Abs((_lastTapLocation.y - _touches[i].position.y) / Screen.width) < doubleTapDeltaThreshold))
									{
										if (!sprintDisabled)
											_sprinting = true;
										// Pushes the drag time far past the delay. At Time.time 10
										// with a delay of 0.5 it becomes 8.5, so later drag frames
										// keep re-aiming the ground target.
										_draggingTime = Time.time - sprintDragDelay - 1;
									}
								}

								setTarget(hit.point);
								targetSet = true;
							}
						}
						// Sprinting stops on any frame where the drag finger set no terrain
						// target, including frames before the drag delay passes.
						if (!targetSet)
							_sprinting = false;

						// Refreshed on every held frame, so a double tap is timed from the last
						// frame the previous touch was held, not from when it began.
						_lastTap = Time.time;
						_lastTapLocation = _touches[i].position;
					}
				}
			}
			else if (_dragFingerId != -1 && _dragFingerId == _touches[i].id)
			{
				// Lifting or cancelling the drag finger frees it and stops sprinting.
				_dragFingerId = -1;
				_sprinting = false;

				// on early cancellation of long tap-drag, reset double tap timer
				if (_draggingTime > sprintDragDelay)
					_lastTap = -1;

				_draggingTime = -1;
			}
		}

		// Arrival means within about 0.316 units horizontally (squared distance under 0.1); the
		// target is then cleared.
		if (hasReachedTarget())
		{
			movementVector = null;
			_sprinting = false;
		}

		// When sprinting does not need a double tap, holding a drag past the delay starts a
		// sprint.
		if (_draggingTime > sprintDragDelay && !sprintRequiresDoubleTap && !sprintDisabled)
			_sprinting = true;

		_attackHandler.preventAttacks = false;

		moveTowardsTarget();
		lookAtTheNearestTarget();
	}

	protected virtual void moveTowardsTarget()
	{
		// Only the horizontal offset to the target is used. The indicator sits 0.1 units above the
		// target point.
		if (GameData.Instance.getControlsType() == ControlsType.CONTROLS_TAP_TO_MOVE && movementVector.HasValue)
		{
			Vector3 direction = new Vector3();
			direction.x = movementVector.Value.x - _controller.gameObject.transform.position.x;
			direction.z = movementVector.Value.z - _controller.gameObject.transform.position.z;

			if (_movementIndicator)
			{
				_movementIndicator.SetActive(true);
				_movementIndicator.transform.position = movementVector.Value + Vector3.up * 0.1f;
			}

			Move(direction, _sprinting);
		}
		else
		{
			// Also runs with a centred stick while the controller's AI is on. The stick is rotated
			// -45 degrees and its y axis mapped to world z. The target is placed one stick-length
			// ahead, and movement always passes the sprint flag.
			if (_joystickHandler && (_joystickHandler.stickDirection != Vector2.zero || _controller.IsAiOn))
			{
				Vector3 dir = (Quaternion.Euler(0, 0, -45) * _joystickHandler.stickDirection);
				dir = new Vector3(dir.x, 0, dir.y);
				setTarget(transform.position + dir);
				Move(dir, true);
			}
			else
			{
				if (_movementIndicator)
				{
					_movementIndicator.SetActive(false);
				}

				// With no input the character stops, the drag time resets, the current forward
				// becomes the reference facing and the target is cleared.
				_controller.Stop();
				_draggingTime = 0;

				_facingDirection = transform.forward;
				movementVector = null;
			}
		}
	}

	protected void lookAtTheNearestTarget()
	{
		_shouldLookAtTarget = false;
		// Auto-facing applies only outside tap-to-move, when targeting is allowed, no attack
		// target is set and the character is not firing.
		if (GameData.Instance.getControlsType() != ControlsType.CONTROLS_TAP_TO_MOVE && _attackHandler.isTargetingAllowed() && _attackHandler.getTarget() == null && !_attackHandler.isFiring())
		{
			GameObject closestTarget = _attackHandler.getClosestTarget();
			if (closestTarget)
			{
				if (!_headObject)
					_headObject = Utils.findGameObjectRecursively(transform, "Biped_Shadow:Head");

				_headRotation = _headObject.transform.rotation;

				transform.LookAt(closestTarget.transform);
				// Signed horizontal angle from the stored facing to the direction of the target;
				// the sign comes from the y component of their cross product.
				float angle = Vector3.Angle(_facingDirection, transform.forward) * Mathf.Sign(Vector3.Cross(_facingDirection, transform.forward).y);
				// At 105 degrees or more the body keeps its facing, and the head is left to ease
				// back to neutral.
				if (Mathf.Abs(angle) >= 105.0f)
				{
					transform.forward = _facingDirection;
				}
				else
				{
					// Distance is clamped to 0 to 6, giving a weight from 3 down to 0; progress
					// falls from 1 straight ahead to 0 at 105 degrees. A target 2 units away at 35
					// degrees gives 2 × 0.667 ≈ 1.33, so the new forward is the facing plus 1.33
					// times the direction to the target, normalized.
					float distNormalized = Mathf.Clamp(Vector3.Distance(transform.position, closestTarget.transform.position), 0, 6);
					float distDiminisher = (6 - distNormalized) / 2;
					float progress = (105 - Mathf.Abs(angle)) / 105;

					Vector3 direction = _facingDirection + (transform.forward * (progress * distDiminisher));
					transform.forward = direction.normalized;

					// The head takes 75% of the signed angle, applied in LateUpdate.
					_headAngle = angle * 0.75f;
					_shouldLookAtTarget = true;
				}
			}
		}
	}

	protected virtual void LateUpdate()
	{
		// Runs after the frame's animation update, so the head rotation set here is not
		// overwritten by the animator in the same frame.
		updateHeadRotation();
	}

	private void updateHeadRotation()
	{
		// When not looking at a target, the head angle eases back toward zero at 120 degrees per
		// second; the clamp keeps it from overshooting. The angle is applied on top of the
		// rotation captured when a target was last found.
		if (_headAngle != 0.0f)
		{
			if (!_shouldLookAtTarget)
			{
				if (_headAngle > 0)
					_headAngle = Mathf.Clamp(_headAngle - Time.deltaTime * 120, 0, _headAngle);
				else
					_headAngle = Mathf.Clamp(_headAngle + Time.deltaTime * 120, _headAngle, 0);
			}

			if (_headObject)
				_headObject.transform.rotation = _headRotation * Quaternion.Euler(-_headAngle, 0, 0);
		}
	}

	public override bool hasTarget()
	{
		return movementVector.HasValue;
	}

	// adds support for not removing target, useful when player wants to leave already moving player without cancelling all commands
	public void stop(bool removeTarget = true)
	{
		if (removeTarget)
			setTarget((GameObject)null);
		_controller.Stop();
	}

	public override float getTimeToTarget()
	{
		// Returns -1 without a target; otherwise straight-line distance divided by the speed last
		// measured in Move.
		if (!movementVector.HasValue) return -1;
		return (transform.position - (Vector3)movementVector).magnitude / speed;
	}

	public override Vector3 getDirectionVector()
	{
		if (!movementVector.HasValue) return new Vector3();
		return ((Vector3)movementVector - transform.position).normalized;
	}

	public override bool hasReachedTarget()
	{
		if (movementVector.HasValue)
		{
			float dx = transform.position.x - movementVector.Value.x;
			float dz = transform.position.z - movementVector.Value.z;
			return (dx * dx + dz * dz) < 0.1f;
		}
		return true;
	}

	public void switchControls()
	{
		// Toggles whether a double tap is needed before sprinting.
		sprintRequiresDoubleTap = !sprintRequiresDoubleTap;
	}

	public override void setTarget(Vector3 target)
	{
		movementVector = target;
	}

	public override void setTarget(GameObject target)
	{
		// Passing null clears the movement target.
		if (target != null)
			setTarget(target.transform.position);
		else
			movementVector = null;
	}

	public void setMovementSpeedModifier(float value)
	{
		_movementSpeedModifier = value;
	}

	public float getMovementSpeedModifier()
	{
		return _movementSpeedModifier;
	}

	public void Move(Vector3 move, bool sprint)
	{
		_sprinting = sprint;
		_attackHandler.preventAttacks = false;

		// While firing, speed is scaled by shootingMovementModifier and the external modifier; 0.5
		// and 0.8 give 0.4 of normal speed.
		float modifier = _attackHandler.isFiring() ? shootingMovementModifier : 1;
		_controller.Move(move.normalized, false, false, _sprinting, modifier * _movementSpeedModifier);
		_facingDirection = transform.forward;
		// speed is taken from the rigidbody's velocity and is what getTimeToTarget divides by.
		speed = _rigidBody.velocity.magnitude;
	}


	public void setEnabled(bool enabled)
	{
		_enabled = enabled;
	}
}
