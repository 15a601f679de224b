/*
 * Scales the object relative to its scale at Awake, reapplying the last requested factor on enable
 * and restoring the original scale on disable.
 */
using UnityEngine;

public class ScaleableEffect : MonoBehaviour {
    private Vector3 _initialScale;

    private float _scale = 1f;

    void Awake() {
        _initialScale = transform.localScale;
    }

    void OnEnable() {
        setScale(_scale);
    }

    void OnDisable() {
        transform.localScale = _initialScale;
    }

    public void setScale(float scale) {
        _scale = scale;
        transform.localScale = _initialScale * _scale;
    }
}
