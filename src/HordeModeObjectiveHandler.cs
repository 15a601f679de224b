/*
 * Objective for horde mode that only stores a status text and a progress value; the horde
 * controller writes both, and they are read back through the objective interface. The status
 * starts as "HORDE" in Start. The objective never finishes, is always active, and has no spawn
 * position, capture area or experience.
 */
using UnityEngine;

public class HordeModeObjectiveHandler : MonoBehaviour, IObjectiveHandler
{
    private string _statusText;
    private float _progress;

    // Use this for initialization
    void Start()
    {
        _statusText = "HORDE";
    }

    public void setStatusText(string statusText)
    {
        _statusText = statusText;
    }

    public string GetName()
    {
        return "HORDE";
    }

    /// <summary>
    /// Returns the current status text rather than a translated name; the controller passes in
    /// texts it has already run through Localizer.
    /// </summary>
    public string GetLocalizedName()
    {
        return _statusText;
    }

    public void SetActive()
    {
    }

    public bool IsFinished()
    {
        return false;
    }

    public bool IsActive()
    {
        return true;
    }

    public void SetProgress(float progress)
    {
        _progress = progress;
    }

    public float GetProgress()
    {
        return _progress;
    }

    public bool IsTargetedByEnemies()
    {
        return false;
    }

    public bool HasSpawnPosition()
    {
        return false;
    }

    public Color GetColor()
    {
        return Color.red;
    }

    public void SetColor(Color color)
    {
    }

    public void DebugFinish()
    {
    }

    public bool ShowIndicatorArrow()
    {
        return false;
    }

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
        return true;
    }
}
