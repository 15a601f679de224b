using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An arrow around its holder (the player) that turns on the ground plane toward a target objective
/// and keeps the distance to it. ShouldRemind is raised by ObjectiveIndicators for the nearest
/// far-away objective; it shows the reminder object while set.
/// </summary>
public class ObjectiveArrow : MonoBehaviour
{
    public Image ArrowImage;
    public GameObject ReminderObject;

    [HideInInspector]
    public bool ShouldRemind;

    private Transform _target;

    public float DistanceFromObjective { get; private set; }

    public Transform getTargetObjective()
    {
        return _target;
    }

    public void setTargetObjective(Transform target)
    {
        _target = target;
        updateArrow();
    }

    public void SetColor(Color color)
    {
        if (ArrowImage != null)
        {
            ArrowImage.color = color;
        }
    }

    void Update()
    {
        updateArrow();
        if (ReminderObject != null && ReminderObject.activeSelf != ShouldRemind)
        {
            ReminderObject.SetActive(ShouldRemind);
        }
    }

    private void updateArrow()
    {
        if (_target == null)
        {
            DistanceFromObjective = 0f;
            return;
        }
        Vector3 direction = _target.position - transform.position;
        direction.y = 0f;
        DistanceFromObjective = direction.magnitude;
        if (direction.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        }
    }
}
