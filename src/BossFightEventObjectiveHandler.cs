using UnityEngine;

/// <summary>
/// Objective handler for the boss fight; it never finishes by itself, and the controller pushes
/// progress into it every frame.
/// </summary>
public class BossFightEventObjectiveHandler : MonoBehaviour, IObjectiveHandler
{
    private string _statusText;
    private float _progress;

    private void Start()
    { 
        // This default is set in Start and replaces anything setStatusText stored before Start
        // ran.
        _statusText = "BOSS FIGHT";
    }

    public void setStatusText(string statusText)
    {
        _statusText = statusText;
    }

    public string GetName()
    {
        return "BOSSFIGHT";
    }

    public string GetLocalizedName()
    {
        return _statusText;
    }

    public void SetActive() { }

    public bool IsFinished()
    {
        // Always false, so the end of the fight is decided only by the controller, not by the
        // objective tracker.
        return false;
    }

    /// <summary>
    /// Determines whether an objective is active
    /// </summary>
    /// <returns></returns>
    public bool IsActive() { return true; }

    /// <summary>
    /// Sets objective progress (Value between 0 and 1)
    /// </summary>
    /// <param name="progress">Progress from 0 to 1.</param>
    public void SetProgress(float progress)
    {
        _progress = progress;
    }

    /// <summary>
    /// Returns objective progress (Value between 0 and 1)
    /// </summary>
    /// <returns></returns>
    public float GetProgress() { return _progress; }

    public bool IsTargetedByEnemies() { return false; }

    public bool HasSpawnPosition() { return false; }

    public Color GetColor() { return Color.red; }

    public void SetColor(Color color) { }

    public void DebugFinish() { }

    /// <summary>
    /// No arrow is shown, since the boss is spawned near the player.
    /// </summary>
    public bool ShowIndicatorArrow() { return false; }

    public int GetObjectiveExp()
    {
        return 0;
    }

    public float GetCaptureRange()
    {
        return 0;
    }

    public Vector3 GetCapturePosition()
    {
        return Vector3.zero;
    }

    public bool CanBeCreated()
    {
        return true; // Always created for boss fight.
    }
}
