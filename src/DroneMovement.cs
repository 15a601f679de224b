/*
 * Drives a drone that wanders near its spawn point until its ObjectiveCaptureArea reports
 * completion, then flies in front of the main camera and deactivates itself. Update runs one of
 * two state machines. While the objective is open, it alternates timed flights, which arc at a
 * random yaw rate, with pauses that pick the next target and turn toward it. After completion, it
 * steps through FlyPhase values, and several of these can advance within one frame. Both modes
 * ramp the animator's "Forward" float toward 0 or 1, and each frame ends by fading the audio
 * volume according to whether the level is running.
 */
using System;
using UnityEngine;

public class DroneMovement : MonoBehaviour {

    /// <summary>
    /// Each wander target is chosen as an offset from this spawn position.
    /// </summary>
    private Vector3 _initialPosition;
    private Animator _animator;
    private Rigidbody _rigidbody;

    public float pauseTime;
    public float flyTime;
    public float sphereRadius;
    public float maxAnglePerTimeUnit;
    public float minAnglePerTimeUnit;

    private bool _pause;
    /// <summary>
    /// Start time of the current flight, or -1 when none has begun; the pause lasts until flyTime +
    /// pauseTime after it.
    /// </summary>
    private float _timeStamp = -1;
    private float _movementForward;
    private Vector3 _targetPosition;
    /// <summary>
    /// Distance to the chosen target, used as speed over flyTime so one flight covers it; it stays
    /// 0 until the first pause() call, so the first flight only turns in place.
    /// </summary>
    private float _movementDivider;
    private Vector3 _targetDir;
    private float _currentAngle;
    private float _currentTurn;
    private bool _objectiveEnded;
    /// <summary>
    /// Start time of the current post-objective phase; float.MaxValue means the REACH_TARGET exit
    /// timer has not started, which keeps _flyTimeExpired hugely negative.
    /// </summary>
    private float _endTimestamp;
    private float _flyTimeExpired;

    private FlyPhase _flyPhase;
    private enum FlyPhase {
        PAUSE,
        ROTATING_Y_TARGET,
        ROTATING_XZ_TARGET,
        FLYING_TO_TARGET,
        REACH_TARGET,
        REACH_TARGET_FLY
    }

    private ObjectiveCaptureArea objectiveComponent;
    private LevelController _levelController;

    private AudioSource _audioSource;

    /// <summary>
    /// Subscribed in Start; switches Update to the post-objective state machine at its PAUSE phase
    /// and starts its 0.2 s wind-down.
    /// </summary>
    private void onObjectiveComplete() {
        _objectiveEnded = true;
        _endTimestamp = Time.time;
        _flyPhase = FlyPhase.PAUSE;
    }

    private void Start() {
        _animator = GetComponentInChildren<Animator>();
        _rigidbody = GetComponentInChildren<Rigidbody>();

        objectiveComponent = GetComponent<ObjectiveCaptureArea>();
        // GetComponent finds only an ObjectiveCaptureArea on this same object; without one, this
        // line throws.
        objectiveComponent.onObjectiveCompleted += onObjectiveComplete;

        _objectiveEnded = false;

        _initialPosition = transform.position;

        // Each axis gets a magnitude in [0.3, 1] times 10, e.g. (-0.5, 0, 0.8) becomes (-5, 0, 8).
        Vector3 newPos = new Vector3(getRandomPos(), 0, getRandomPos()) * 10;
        newPos.y = transform.position.y;
        _targetPosition = _initialPosition + newPos;
        _targetDir = transform.position - _targetPosition;

        GameObject _levelControllerObject = GameObject.Find("LevelController");
        if (_levelControllerObject != null) {
            _levelController = _levelControllerObject.gameObject.GetComponent<LevelController>();
        }

        _audioSource = gameObject.GetComponentInChildren<AudioSource>();
    }

    /// <summary>
    /// Returns a value in [-1, -0.3] or [0.3, 1] with equal odds, so no axis offset lands near
    /// zero.
    /// </summary>
    private float getRandomPos() {
        if (UnityEngine.Random.value < 0.5) {
            return UnityEngine.Random.Range(-1.0f, -0.3f);
        }
        return UnityEngine.Random.Range(0.3f, 1.0f);
    }

    /// <summary>
    /// Rerolls until the target is at least sphereRadius from the current position; with per-axis
    /// offsets of 0.3 to 1 times sphereRadius, the target lies about 0.42 to 1.41 sphereRadius from
    /// the spawn point horizontally.
    /// </summary>
    private void pause() {
        _pause = true;
        Vector3 newPos;
        do {
            newPos = new Vector3(getRandomPos(), 0, getRandomPos()) * sphereRadius;
            _targetPosition = _initialPosition + newPos;
            _movementDivider = Vector3.Distance(transform.position, _targetPosition);
        }
        while (_movementDivider < sphereRadius);
        // Yaw rate in degrees per second for the next flight; _currentTurn chooses its sign.
        _currentAngle = UnityEngine.Random.Range(minAnglePerTimeUnit, maxAnglePerTimeUnit);
        if (UnityEngine.Random.value < 0.5) {
            _currentTurn = -1.0f;
        }
        else {
            _currentTurn = 1.0f;
        }

        _targetDir = _targetPosition - transform.position;
    }

    private void Update() {
        if (!_objectiveEnded) {
            if (_pause) {
                // Decays at 5 per second, e.g. from 1 to 0 in 0.2 s, then clamps the undershoot to
                // 0.
                if (_movementForward > 0) {
                    _movementForward -= Time.deltaTime * 5;
                }
                else if (_movementForward < 0) {
                    _movementForward = 0f;
                }
                _animator.SetFloat("Forward", _movementForward);
                // _timeStamp marks the flight's start, so the pause ends pauseTime after the
                // flight's nominal end; resetting it to -1 makes the next unpaused frame stamp a
                // fresh flight.
                if (Time.time - _timeStamp > flyTime + pauseTime) {
                    _pause = false;
                    _timeStamp = -1;
                }
                else {
                    // Turns at 3 / pauseTime radians per second, about 172 degrees over the whole
                    // pause.
                    _rigidbody.transform.rotation = Quaternion.LookRotation(Vector3.RotateTowards(_rigidbody.transform.forward, _targetDir, Time.deltaTime * (3 / pauseTime), 0.0f));
                }
            }
            else {
                if (_movementForward < 1) {
                    _movementForward += Time.deltaTime * 5;
                }
                else if (_movementForward > 1) {
                    _movementForward = 1;
                }
                _animator.SetFloat("Forward", _movementForward);
                // The first flying frame only stamps the time and does not move.
                if (_timeStamp == -1) {
                    _timeStamp = Time.time;
                }
                else if (Time.time - _timeStamp > flyTime) {
                    pause();
                }
                else if (Physics.Raycast(transform.position + Vector3.up * 2, _rigidbody.transform.forward, 1.0f)) {
                    // Shifts the stamp back so the elapsed time equals flyTime, keeping the full
                    // pause; e.g. with flyTime 4, a hit at elapsed 1 moves _timeStamp back 3 s.
                    _timeStamp -= flyTime - (Time.time - _timeStamp);
                    pause();
                }
                else {
                    // RotateAround takes degrees, so the heading arcs by _currentAngle degrees per
                    // second.
                    _rigidbody.transform.RotateAround(_rigidbody.transform.position, _rigidbody.transform.up * _currentTurn, Time.deltaTime * _currentAngle);

                    // Moves the root object along the child's forward at _movementDivider /
                    // flyTime units per second.
                    transform.position += _rigidbody.transform.forward * _movementDivider * Time.deltaTime / flyTime;
                }
            }
        }
        else {

            _flyTimeExpired = Time.time - _endTimestamp;
            // After 0.2 s the value snaps to 0 and rotating starts in the same frame, because the
            // phase blocks below are separate ifs.
            if (_flyTimeExpired < 0.2f && _flyPhase == FlyPhase.PAUSE) {
                if (_movementForward > 0) {
                    _movementForward -= Time.deltaTime;
                }
                if (_movementForward < 0) {
                    _movementForward = 0f;
                }
                _animator.SetFloat("Forward", _movementForward);
            }
            else if (_flyPhase == FlyPhase.PAUSE) {
                if (_movementForward > 0) {
                    _movementForward = 0;
                    _animator.SetFloat("Forward", _movementForward);
                }
                _flyPhase = FlyPhase.ROTATING_Y_TARGET;
            }

            if (_flyPhase == FlyPhase.ROTATING_Y_TARGET || _flyPhase == FlyPhase.ROTATING_XZ_TARGET) {
                // Aim point sits 15 units ahead of the main camera and 2 below it; flattening its
                // height makes ROTATING_Y_TARGET a pure yaw, and ROTATING_XZ_TARGET then adds the
                // pitch.
                _targetPosition = CameraMain.main.transform.position + CameraMain.main.transform.forward * 15 - new Vector3(0, 2, 0);
                if (_flyPhase == FlyPhase.ROTATING_Y_TARGET) {
                    _targetPosition.y = _rigidbody.position.y;
                }
                _targetDir = _targetPosition - _rigidbody.transform.position;
                _rigidbody.transform.rotation = Quaternion.LookRotation(Vector3.RotateTowards(_rigidbody.transform.forward, _targetDir, Time.deltaTime, 0.0f));
                // The angle must be within one frame's step, since RotateTowards reaches the
                // direction once the remaining angle is smaller than that step.
                if (Vector3.Angle(_rigidbody.transform.forward, _targetPosition - _rigidbody.transform.position) <= Time.deltaTime * Mathf.Rad2Deg) {
                    if (_flyPhase == FlyPhase.ROTATING_Y_TARGET) {
                        _flyPhase = FlyPhase.ROTATING_XZ_TARGET;
                    }
                    else {
                        _flyPhase = FlyPhase.FLYING_TO_TARGET;
                    }
                    // Restarts the phase timer, so FLYING_TO_TARGET waits 0.2 s before moving.
                    _endTimestamp = Time.time;
                    _flyTimeExpired = 0;
                }
            }

            if (_flyPhase == FlyPhase.FLYING_TO_TARGET) {
                if (_movementForward < 1) {
                    _movementForward += Time.deltaTime;
                }
                if (_movementForward > 1) {
                    _movementForward = 1;
                }
                _animator.SetFloat("Forward", _movementForward);

                // The target follows the camera each frame; MoveTowards lands exactly on it once
                // it is within one 10-unit-per-second step, so the equality check can succeed.
                if (_flyTimeExpired > 0.2f) {
                    _targetPosition = CameraMain.main.transform.position + CameraMain.main.transform.forward * 15 - new Vector3(0, 2, 0);
                    _targetDir = _targetPosition - _rigidbody.transform.position;
                    _rigidbody.transform.rotation = Quaternion.LookRotation(Vector3.RotateTowards(_rigidbody.transform.forward, _targetDir, Time.deltaTime, 0.0f));
                    _rigidbody.transform.position = Vector3.MoveTowards(_rigidbody.transform.position, _targetPosition, Time.deltaTime * 10);
                    if (Vector3.Distance(_rigidbody.transform.position, _targetPosition) == 0) {
                        _flyPhase = FlyPhase.REACH_TARGET;
                        _endTimestamp = float.MaxValue;
                        _flyTimeExpired = 0;
                    }
                }
            }
            if (_flyPhase == FlyPhase.REACH_TARGET) {
                if (_movementForward > 0) {
                    _movementForward -= Time.deltaTime;
                }
                if (_movementForward < 0) {
                    _movementForward = 0f;
                }
                _animator.SetFloat("Forward", _movementForward);

                _targetPosition = CameraMain.main.transform.position + CameraMain.main.transform.forward * 15 - new Vector3(0, 2, 0);
                // Faces a point 10 units below the camera while drifting at 3 units/s; the phase
                // ends 1.5 s after the 36-degree check first holds.
                _targetDir = CameraMain.main.transform.position - _rigidbody.transform.position - new Vector3(0, 10, 0);
                _rigidbody.transform.rotation = Quaternion.LookRotation(Vector3.RotateTowards(_rigidbody.transform.forward, _targetDir, Time.deltaTime, 0.0f));
                _rigidbody.transform.position = Vector3.MoveTowards(_rigidbody.transform.position, _targetPosition, Time.deltaTime * 3);
                if (Vector3.Angle(_rigidbody.transform.forward, CameraMain.main.transform.position - _rigidbody.transform.position) < 36 && _endTimestamp == float.MaxValue) {
                    _endTimestamp = Time.time;
                }
                if (_flyTimeExpired > 1.5f) {
                    _flyPhase = FlyPhase.REACH_TARGET_FLY;
                }
            }

            if (_flyPhase == FlyPhase.REACH_TARGET_FLY) {
                // Rises toward 15 units ahead of and 10 above the camera, and deactivating within
                // 0.2 units also stops Update.
                _targetPosition = CameraMain.main.transform.position + CameraMain.main.transform.forward * 15 + new Vector3(0, 10, 0);
                _rigidbody.transform.position = Vector3.MoveTowards(_rigidbody.transform.position, _targetPosition, Time.deltaTime * 5);
                if (Vector3.Distance(_rigidbody.transform.position, _targetPosition) < 0.2) {
                    gameObject.SetActive(false);
                }
            }
        }
        // _levelController stays null if no "LevelController" object exists; the game then
        // counts as running.
        if (_levelController != null && _levelController.gameRunning == false) {
            // This fade uses unscaledDeltaTime, which is independent of Time.timeScale; the
            // fade-in uses scaled time, and disabled sound forces the volume to 0 in both
            // branches.
            if (_audioSource) {
                if (GameData.Instance.isSoundEnabled()) {
                    if (_audioSource.volume > 0f) {
                        _audioSource.volume -= Time.unscaledDeltaTime * 2f;
                    }
                }
                else {
                    _audioSource.volume = 0f;
                }
            }
        }
        else {
            if (_audioSource) {
                if (GameData.Instance.isSoundEnabled()) {
                    if (_audioSource.volume < 1f) {
                        _audioSource.volume += (Time.deltaTime * 2f);
                    }
                }
                else {
                    _audioSource.volume = 0f;
                }
            }
        }
    }
}
