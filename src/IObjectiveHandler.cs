using UnityEngine;

/// <summary>
/// The behaviour of a mission objective, as the mission controller, trackers, ghosts and indicators
/// read it.
/// </summary>
public interface IObjectiveHandler
{
    string GetName();
    string GetLocalizedName();
    void SetActive();
    bool IsActive();
    bool IsFinished();
    float GetProgress();
    bool IsTargetedByEnemies();
    bool HasSpawnPosition();
    Color GetColor();
    void SetColor(Color color);
    void DebugFinish();
    bool ShowIndicatorArrow();
    int GetObjectiveExp();
    float GetCaptureRange();
    Vector3 GetCapturePosition();
}
