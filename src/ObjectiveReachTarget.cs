/*
 * Completes when the player comes within half a unit of the level's player beacon, once activated.
 * Start caches the beacon and player transforms from LevelController. Update then checks the
 * distance every frame and reports to MissionController once, guarded by _isFinished. Activating
 * the objective also allows the beacon to be left.
 */
using UnityEngine;

public class ObjectiveReachTarget : MonoBehaviour, IObjectiveHandler {
    public int objectiveExp;
    public AnimationCurve expCurve;
    private Color _objectiveColor;
    private bool _isActive;
    private Transform _targetTransform;
    private bool _isFinished;
    private Transform _playerTransform;
    private float _completionDistance;

    protected virtual void Start() {
        _targetTransform = LevelController.Instance.playerBeacon.transform;
        _playerTransform = LevelController.Instance.player.transform;
        _completionDistance = 0.5f;
    }

    protected virtual void Update() {
        // The distance test is strict, so the player must be closer than 0.5 units.
        if (_isActive && !_isFinished && (Vector3.Distance(_playerTransform.position, _targetTransform.position) < _completionDistance)) {
            _isFinished = true;
            MissionController.Instance.ObjectiveCompleted(this, false);
        }
    }

    public string GetName() {
        return "OBJECTIVE_RETURN_TO_BEACON";
    }

    public string GetLocalizedName() {
        return Localizer.text("OBJECTIVE_RETURN_TO_BEACON");
    }

    public void SetActive() {
        // Permission to leave through the beacon is granted only when this objective becomes
        // active.
        LevelController.Instance.playerBeacon.setAllowLeaving(true);
        _isActive = true;
    }

    public bool IsFinished() {
        return _isFinished;
    }

    public bool IsActive() {
        return _isActive;
    }

    /// <summary>
    /// Progress stays at 0 because completion is a single distance check with no partial state.
    /// </summary>
    public float GetProgress() {
        return 0f;
    }

    public bool IsTargetedByEnemies() {
        return false;
    }

    public bool HasSpawnPosition() {
        return false;
    }

    public Color GetColor() {
        return _objectiveColor;
    }

    public void SetColor(Color color) {
        _objectiveColor = color;
    }

    public void DebugFinish() {
        // Sets the beacon to leaving directly instead of waiting for the player to arrive.
        LevelController.Instance.playerBeacon.setLeaving(true);
        _isFinished = true;
        MissionController.Instance.ObjectiveCompleted(this, false);
    }

    public bool ShowIndicatorArrow() {
        return true;
    }

    public int GetObjectiveExp() {
        return objectiveExp + Mathf.RoundToInt(expCurve.Evaluate(GameData.Instance.getPlayerLevel()));
    }

    public float GetCaptureRange() {
        return 1;
    }

    public Vector3 GetCapturePosition() {
        // Returns this object's own position, not the beacon position that Update measures
        // against.
        return transform.position;
    }
}
