using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace UnityStandardAssets.Characters.ThirdPerson
{
	[RequireComponent(typeof(Rigidbody))]
	[RequireComponent(typeof(CapsuleCollider))]
	[RequireComponent(typeof(Animator))]
	public class ThirdPersonCharacter : MonoBehaviour
	{
		[Header("Things that work")]
		[SerializeField] private float walkSpeedMultiplier;

		[SerializeField] private float sprintSpeedMultiplier;
		private Rigidbody m_Rigidbody;
		public Animator m_Animator;
		private bool m_IsGrounded;
		private float m_OrigGroundCheckDistance;
		private const float k_Half = 0.5f;
		private float m_TurnAmount;
		private float m_ForwardAmount;
		
		private float passiveSkillMovementMultiplier;

		private float speed = 0;

		private bool m_Sprinting = false;
		private Vector3 movement;
		[HideInInspector] private Vector3? _lockedLookTarget;
		private bool isAiOn = false;

		public bool IsAiOn { get => isAiOn; }

		[Header("Old or probably somehow broken")]
		[SerializeField] private float m_MovingTurnSpeed = 360;
		[SerializeField] private float m_StationaryTurnSpeed = 180;
		[SerializeField] private float m_JumpPower = 12f;
		[Range(1f, 4f)][SerializeField] private float m_GravityMultiplier = 2f;
		[SerializeField] private float m_RunCycleLegOffset = 0.2f;
		public float m_AnimSpeedMultiplier = 1f;
		[SerializeField] private float m_GroundCheckDistance = 0.1f;

		private float m_MoveSpeedMultiplier = 1.0f;
		private float swrveSpeedMultiplier = 1f;

		void Start()
		{
			m_Animator = GetComponent<Animator>();
			m_Rigidbody = GetComponent<Rigidbody>();
			// Physics never rotates the body, so facing comes only from LookAt and Rotate;
			// vertical position is frozen as well.
			m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
			m_OrigGroundCheckDistance = m_GroundCheckDistance;

			PioneerSkills skill = GameData.Instance.getSkills();
			// When the skill is locked, the value of its first upgrade is used instead, so
			// GetSkillUpgrades() must not be empty here.
			if (!skill.PassiveFasterMovement.IsLocked()) {
				passiveSkillMovementMultiplier = GameData.Instance.getSkillValue(skill.PassiveFasterMovement.Id);
			} else {
				SkillUpgradeType upgradeType = skill.PassiveFasterMovement.GetSkillUpgrades()[0].UpgradeType;
				passiveSkillMovementMultiplier = skill.PassiveFasterMovement.GetSkillValue(upgradeType);
			}

			// This multiplier, like the passive skill one, only scales sprint speed (see Move).
			swrveSpeedMultiplier = SWRVE.GetResourceAttribute("Gameplay", "PioneerSpeedMultiplier", swrveSpeedMultiplier);

			// Console commands are registered only when no GhostMovementHandler is on this object.
			if (GetComponent<GhostMovementHandler>() == null) {
                ConsoleCommandManager.RegisterConsoleCommand("aitoggle1", aiToggle1, "Toggling player ai with ignoring bonus objectives.");
                ConsoleCommandManager.RegisterConsoleCommand("aitoggle2", aiToggle2, "Toggling player ai without ignoring bonus objectives");
            }
        }

		public void setLookTarget(GameObject target) {
			if (target == null) {
				_lockedLookTarget = null;
			}
			else {
				// The target is stored at this character's height so LookAt only turns about the
				// vertical axis.
				_lockedLookTarget = new Vector3(target.transform.position.x, transform.position.y, target.transform.position.z);
			}
		}

		public void Stop() {
			m_ForwardAmount = 0;
			m_TurnAmount = 0;
			m_Sprinting = false;
			m_Animator.SetFloat("Forward", m_ForwardAmount);
			m_Animator.SetFloat("Turn", m_TurnAmount);
			m_Animator.SetBool("OnGround", m_IsGrounded);
			UpdateAnimator(Vector3.zero);
			if (m_Rigidbody)
			{
				m_Rigidbody.velocity = Vector3.zero;
			}
			movement = Vector3.zero;
			if (_lockedLookTarget.HasValue) {
				transform.LookAt(_lockedLookTarget.Value);
			}
		}

		public void Move(Vector3 move, bool crouch, bool jump, bool sprint, float moveSpeedMultiplier = 1f) {
			m_Sprinting = sprint;
			Move(move, crouch, jump, moveSpeedMultiplier);
		}

		/// <summary>
		/// Returns the side targetDir lies on around up: fwd (0,0,1), targetDir (1,0,0) gives +1;
		/// parallel or opposite vectors give 0.
		/// </summary>
		public float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up) {
			Vector3 perp = Vector3.Cross(fwd, targetDir);
			float dir = Vector3.Dot(perp, up);

			if (dir > 0.0f) {
				return 1.0f;

			} else if (dir < 0.0f) {
				return -1.0f;
				
			} else {
				return 0.0f;
			}
		}

		public void Move(Vector3 move, bool crouch, bool jump, float moveSpeedMultiplier = 1f) {
			// Caps input length at 1 so diagonals aren't faster: (1,0,1) has length 1.41 and
			// becomes length 1.
			if (move.magnitude > 1f) move.Normalize();
			
			CheckGroundStatus();
			m_TurnAmount = 0;
			m_ForwardAmount = 0;

			ApplyExtraTurnRotation();
			// Measured against the facing from before the LookAt calls below.
			float dir = AngleDir(transform.forward, move, Vector3.up);

			// control and velocity handling is different when grounded and airborne:
			if (!m_Sprinting) {
				m_MoveSpeedMultiplier = walkSpeedMultiplier * moveSpeedMultiplier;
			} else {
				m_MoveSpeedMultiplier = sprintSpeedMultiplier * passiveSkillMovementMultiplier * moveSpeedMultiplier * swrveSpeedMultiplier;
			}
			if (_lockedLookTarget != null) { //not sprinting, backwards, plus on angle 45st lol
				this.transform.LookAt(_lockedLookTarget.Value);

				// With a locked target the character faces it and strafes, so forward and turn
				// come from the angle between facing and move.
				float angle = Vector3.Angle(this.transform.forward, move);
				float reverseMultiplier = 1f;
				if (angle > 90) {
					angle = 180f - angle;
					reverseMultiplier = -1f;
				}

				// Angles over 90 fold into a backward move: 30 degrees gives forward 0.33 and turn
				// 0.17*dir; 180 gives forward -0.5; 90 gives forward 0 and turn 0.5*dir.
				m_ForwardAmount = ((90 - angle) * reverseMultiplier / 90) * .5f;
				m_TurnAmount = (angle / 90) * .5f * dir * reverseMultiplier;

				m_AnimSpeedMultiplier = 1;
			} else {
				this.transform.LookAt(new Vector3(transform.position.x + move.x, transform.position.y, transform.position.z + move.z));

				if (!m_Sprinting) {
					m_ForwardAmount = .5f;
					m_AnimSpeedMultiplier = 1;
				} else {
					m_ForwardAmount = 1;
				}
			}
			// OnAnimatorMove turns this into velocity.
			this.movement = move;
			if (m_IsGrounded)
			{
				HandleGroundedMovement(crouch, jump);
			}
			else
			{
				HandleAirborneMovement();
			}

			ScaleCapsuleForCrouching(crouch);
			PreventStandingInLowHeadroom();

			// send input and other state parameters to the animator
			UpdateAnimator(move);
		}

		void ScaleCapsuleForCrouching(bool crouch)
		{
		}

		void PreventStandingInLowHeadroom()
		{
		}

		void UpdateAnimator(Vector3 move)
		{
			// update the animator parameters
			m_Animator.SetFloat("Forward", m_ForwardAmount, .1f, Time.deltaTime);
			m_Animator.SetFloat("Turn", m_TurnAmount, .1f, Time.deltaTime);
			m_Animator.SetBool("OnGround", m_IsGrounded);
			if (!m_IsGrounded && m_Rigidbody)
			{
				m_Animator.SetFloat("Jump", m_Rigidbody.velocity.y);
			}

			// calculate which leg is behind, so as to leave that leg trailing in the jump animation
			// (This code is reliant on the specific run cycle offset in our animations,
			// and assumes one leg passes the other at the normalized clip times of 0.0 and 0.5)

			AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
			
			float runCycle = Mathf.Repeat(stateInfo.normalizedTime + m_RunCycleLegOffset, 1);
			// The sign picks the trailing leg and m_ForwardAmount scales it, so standing still
			// gives 0.
			float jumpLeg = (runCycle < k_Half ? 1 : -1) * m_ForwardAmount;
			if (m_IsGrounded)
			{
				m_Animator.SetFloat("JumpLeg", jumpLeg);
			}

			// the anim speed multiplier allows the overall speed of walking/running to be tweaked in the inspector,
			// which affects the movement speed because of the root motion.
			if (m_IsGrounded && move.magnitude > 0)
			{
				m_Animator.speed = m_AnimSpeedMultiplier;
			}
			else
			{
				// don't use that while airborne
				m_Animator.speed = 1;
			}
		}

		void HandleAirborneMovement()
		{
			// apply extra gravity from multiplier:
			Vector3 extraGravityForce = (Physics.gravity * m_GravityMultiplier) - Physics.gravity;
			m_Rigidbody.AddForce(extraGravityForce);

			// While rising the check shrinks to 0.01 so the takeoff isn't read as landing; falling
			// restores the original distance.
			m_GroundCheckDistance = m_Rigidbody.velocity.y < 0 ? m_OrigGroundCheckDistance : 0.01f;
		}

		void HandleGroundedMovement(bool crouch, bool jump)
		{
			// check whether conditions are right to allow a jump:
			if (jump && !crouch && m_Animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded"))
			{
				// jump!
				m_Rigidbody.velocity = new Vector3(m_Rigidbody.velocity.x, m_JumpPower, m_Rigidbody.velocity.z);
				m_IsGrounded = false;
				m_Animator.applyRootMotion = false;
				m_GroundCheckDistance = 0.1f;
			}
		}

		void ApplyExtraTurnRotation() {
			// help the character turn faster (this is in addition to root rotation in the animation)
			float turnSpeed = Mathf.Lerp(m_StationaryTurnSpeed, m_MovingTurnSpeed, m_ForwardAmount);
			transform.Rotate(0, m_TurnAmount * turnSpeed * Time.deltaTime, 0);
		}

		public void OnAnimatorMove() {
			// we implement this function to override the default root motion.
			// this allows us to modify the positional speed before it's applied.
			if (m_IsGrounded && Time.deltaTime > 0) {
				// Dividing by deltaTime makes each frame's displacement
				// movement*m_MoveSpeedMultiplier: length 1, multiplier 0.1, deltaTime 0.02 gives 5
				// units/s.
				Vector3 v = (movement * m_MoveSpeedMultiplier) / Time.deltaTime;

				// we preserve the existing y part of the current velocity.
				speed = v.magnitude;
				// speed was taken before this, so it counts only the input-driven part.
				v.y = m_Rigidbody.velocity.y;
				m_Rigidbody.velocity = v;
			}
		}

		public Vector3 getPosition() {
			return m_Animator.bodyPosition;
		}

		void CheckGroundStatus()
		{
			RaycastHit hitInfo;
			// 0.1f is a small offset to start the ray from inside the character
			// it is also good to note that the transform position in the sample assets is at the base of the character
			if (Physics.Raycast(transform.position + (Vector3.up * 0.1f), Vector3.down, out hitInfo, m_GroundCheckDistance))
			{
				m_IsGrounded = true;
				m_Animator.applyRootMotion = true;
			}
			else
			{
				m_IsGrounded = false;
				m_Animator.applyRootMotion = false;
			}
		}

        public float GetSpeed() {
			return speed;
        }

		public float GetForwardAmount() {
			return m_ForwardAmount;
		}

		public Vector3 getMovementVector() {
			return this.movement;
		}
		
		public void SetSpeed(float speed) {
			this.speed = speed;
		}

        /// <summary>
        /// Stopping ends every coroutine on this behaviour; isAiOn becomes true only once the
        /// coroutine starts.
        /// </summary>
        private void aiToggle1() {
            if (isAiOn) {
                StopAllCoroutines();
                this.isAiOn = false;
			} else {
				StartCoroutine(moveToObjective(1));
			}
        }

        private void aiToggle2() {
            if (isAiOn) {
                StopAllCoroutines();
                this.isAiOn = false;
            }
            else {
                StartCoroutine(moveToObjective(2));
            }
        }

		private bool isPathBlocked(Vector3 origin, Vector3 dir, float maxDistance) {
			dir.Normalize();
			dir = new Vector3(dir.x, 0, dir.z);

			RaycastHit hit = new RaycastHit();

			// A sphere of radius 1 is swept at 1.1 above the origin; only the first hit is
			// checked, and a collider carrying HealthHandler there does not count as blocking.
			bool result = Physics.SphereCast(origin + Vector3.up * 1.1f, 1.0f, dir, out hit, maxDistance);
			if (result && hit.collider && hit.collider.GetComponent<HealthHandler>()) {
				result = false;
			}

			return result;
		}

        private IEnumerator moveToObjective(int type) {
			this.isAiOn = true;

            List<Vector3> path = new List<Vector3>();

			GameObject targetGameObject = null;

			Vector3 moveOrigin = this.transform.position;
			float moveOriginTime = Time.time;

			while (true) {
				GameObject mainTarget = null;
				if (type == 1) {
					mainTarget = MissionController.Instance.getCurrentObjectiveGameObject();
				} else if (type == 2) {
					mainTarget = MissionController.Instance.getCurrentObjectiveGameObjectIncludeOptionals();
				}

				// With no objective, or a type other than 1 or 2, this waits a frame and retries
				// indefinitely.
				if (mainTarget == null) {
					yield return null;
					continue;
				}

				IObjectiveHandler mainObjective = mainTarget.GetComponent<IObjectiveHandler>();

				Vector3 currentMoveDirection = Vector3.zero;
				Vector3 mainTargetPosition = mainObjective.GetCapturePosition();
				float mainMinDistance = mainObjective.GetCaptureRange();

				float pathRecalculate = 0;

				// In horde sessions the nearest hostile replaces the objective and is kept until
				// it is inactive or dead.
				if (GameData.Instance.isHordeSession()) {
					
					// Re-evaluate target
					if(targetGameObject == null || !targetGameObject.activeSelf || targetGameObject.GetComponent<HealthHandler>().isDead()) {
						targetGameObject = LevelInfo.Instance.findClosestPriorityAdjusted(this.transform.position, HealthType.TYPE_HOSTILE);
					}

					if (targetGameObject) {
						mainTargetPosition = targetGameObject.transform.position;
						mainMinDistance = 1f;
					}
				}

				// Follow line of sight first until it is blocked
				Vector3 lossDir = (mainTargetPosition - this.transform.position).normalized;
				float losDist = (mainTargetPosition - this.transform.position).magnitude;
				// Each chosen direction is followed for 0.5 s before being re-evaluated.
				pathRecalculate = Time.time + 0.5f;

				// The cast stops short by the capture range, so obstacles inside that range don't
				// force pathfinding.
				if (!isPathBlocked(this.transform.position, lossDir, losDist - mainMinDistance)) {
					currentMoveDirection = lossDir;
				} else {
					// Otherwise refresh path if needed and follow it
					path = Pathfinder.Instance.findPath(this.transform.position, mainTargetPosition);

					// If the bot has been stuck at the same place for over 2 seconds use a random nearby place as a starting point
					if (Time.time - moveOriginTime > 2) {
						// Checked every 2 s: under 2 units of travel counts as stuck. The integer
						// Random.Range excludes its max, so offsets are -2 to 1.
						if (Vector3.Distance(this.transform.position, moveOrigin) < 2) {
							path = Pathfinder.Instance.findPath(this.transform.position, this.transform.position + new Vector3(UnityEngine.Random.Range(-2, 2), 0, UnityEngine.Random.Range(-2,2)));
							pathRecalculate = Time.time + 1;
						}
						moveOriginTime = Time.time;
						moveOrigin = this.transform.position;
					}

					// Clean path until distance to node is enough
					while (path.Count > 0) {
						Vector3 deltaTarget = path[0] - this.transform.position;

						// 2.25 is 1.5 squared, so nodes within 1.5 units are dropped.
						if (deltaTarget.sqrMagnitude < 2.25f) {
							path.RemoveAt(0);
						} else {
							break;
						}
					}

					// Follow path
					if (path.Count > 0) {
						Pathfinder.Instance.drawPath(path);
						currentMoveDirection = (path[0] - this.transform.position).normalized;
					} else {
						currentMoveDirection = lossDir;
					}

					// If direction is blocked try rotating it in 15 degree steps
					// or keep the current direction
					for (float i = 0; i < 360; i += 15) {
						Vector3 rotatedDir = Quaternion.AngleAxis(i, Vector3.up) * new Vector3(currentMoveDirection.x, 0, currentMoveDirection.z);

						RaycastHit hitInfo = new RaycastHit();
						if (!Physics.SphereCast(this.transform.position + Vector3.up * 1.1f, 1.0f, rotatedDir, out hitInfo, 2.0f)) {
							currentMoveDirection = rotatedDir.normalized;
							break;
						}
					}

				}

				//stop if there are no target positions left
				if (currentMoveDirection == Vector3.zero || losDist < mainMinDistance - 0.5f) {
					Stop();
					yield return new WaitForEndOfFrame();
					continue;
				}

				// Pass 2 per second to generate new path if needed yield return null is down
				while (Time.time < pathRecalculate) {
					// The float overload leaves m_Sprinting as last set; Stop clears it.
					Move(currentMoveDirection, false, false, 2);
					yield return new WaitForEndOfFrame();
				}

				yield return new WaitForEndOfFrame();
			}

        }
    }
}
