/*
 * Runs the quality settings calculation when this component wakes.
 */
using UnityEngine;

public class CameraSettings : MonoBehaviour
{
    void Awake()
    {
        QualityManager.CalculateQualitySettings();
    }
}
