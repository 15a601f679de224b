/*
 * Keeps a camera's render texture attached only while this component is enabled, and restores the
 * remembered texture on re-enable.
 */
using UnityEngine;

public class ClearTargetTextureOnLoad : MonoBehaviour
{
    RenderTexture _renderTexture;
    Camera _Camera;

    void OnEnable()
    {
        if (_Camera == null)
            _Camera = GetComponent<Camera>();

        if (_renderTexture == null)
        {
            // The first enable records whatever texture the camera starts with.
            _renderTexture = _Camera.targetTexture;
        }
        else
        {
            // Reattaches the texture only if nothing else gave the camera one while it was
            // disabled.
            if (_Camera.targetTexture == null)
                _Camera.targetTexture = _renderTexture;
        }
    }

    void OnDisable()
    {
        if (_Camera != null)
        {
            if (_Camera.targetTexture != null)
            {
                _Camera.targetTexture = null;
            }
        }
    }
}
