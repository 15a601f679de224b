/*
 * Counts kills made after activation by taking the difference in the session kill total from one
 * frame to the next, and reports completion once the count reaches killCount.
 */
using UnityEngine;

public class ObjectiveKillCount : MonoBehaviour, IObjectiveHandler {
    public int killCount;
    public int objectiveExp;
    public AnimationCurve expCurve;

    private Color _indicatorColor;
    private bool _finishedOverride;
    private bool _isActive;
    /// <summary>
    /// Keeps ObjectiveCompleted from being reported more than once.
    /// </summary>
    private bool _finishConfirmed;

    private int currentKillCount;
    private int previousFrameKillCount;

    private void Update() {
        if (_isActive && !_finishConfirmed) {
            // Kills since the previous frame: a total that goes from 12 to 15 adds 3.
            int killsgained = GameData.Instance.getSessionKillCount() - previousFrameKillCount;
            currentKillCount += killsgained;

            if (IsFinished()) {
                _finishConfirmed = true;
                MissionController.Instance.ObjectiveCompleted(this, true);
            }
        }
        // Recorded every frame, including before activation, so kills made earlier never reach the
        // count.
        previousFrameKillCount = GameData.Instance.getSessionKillCount();
    }

    public string GetName() {
        return "OBJECTIVE_KILL_X_ENEMIES";
    }

    public string GetLocalizedName() {
        string name = Localizer.text("OBJECTIVE_KILL_X_ENEMIES");
        // Fills the "<X>" placeholder with the required kill count.
        return name.Replace("<X>", killCount.ToString());
    }

    public void SetActive() {
        _isActive = true;
    }

    public bool IsFinished() {
        // Finished either through DebugFinish or by reaching the count.
        return _finishedOverride || currentKillCount >= killCount;
    }

    public bool IsActive() {
        return _isActive;
    }

    public float GetProgress() {
        // Capped at 1: 2 of 5 kills gives 0.4, and 7 of 5 gives 1.
        return Mathf.Min((float)currentKillCount / (float)killCount, 1f);
    }

    public bool IsTargetedByEnemies() {
        return false;
    }

    public bool HasSpawnPosition() {
        return false;
    }

    public Color GetColor() {
        return _indicatorColor;
    }

    public void SetColor(Color color) {
        _indicatorColor = color;
    }

    public void DebugFinish() {
        _finishedOverride = true;
        MissionController.Instance.ObjectiveCompleted(this, false);
    }

    public bool ShowIndicatorArrow() {
        return false;
    }

    public int GetObjectiveExp() {
        return objectiveExp + Mathf.RoundToInt(expCurve.Evaluate(GameData.Instance.getPlayerLevel()));
    }

    public float GetCaptureRange() {
        return 0;
    }

    public Vector3 GetCapturePosition() {
        return Vector3.zero;
    }
}
