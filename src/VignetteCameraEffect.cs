/*
 * A camera image effect that sends the rendered frame through a custom vignette shader and tints
 * it with a pulsing color scaled by intensity. The material is built once in Awake and reused on
 * every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VignetteCameraEffect : MonoBehaviour
{
    public float intensity;
    public float maskSize = 0.0f;

    public Texture2D maskOfEffect;
    public Color colorOfTheScreen;

    Material material;

    void Awake()
    {
        // Mask size and texture are sent to the material only here, so later changes to maskSize
        // or maskOfEffect do not reach it.
        material = new Material(Shader.Find("Custom/VignetteShader"));
        material.SetFloat("_MaskSize", maskSize);
        material.SetTexture("_MaskTex", maskOfEffect);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // At zero intensity the image is passed through untinted.
        if (intensity == 0 || material == null)
        {
            Graphics.Blit(source, destination);
            return;
        }

        // The color is scaled by its own alpha, then by a sine pulse at 10 radians per second that
        // is floored at 0.7, then by intensity. With intensity 1 and an opaque white color, each
        // channel therefore varies between 0.7 and 1.
        Color screenColor = colorOfTheScreen * colorOfTheScreen.a * Mathf.Max(0.7f, Mathf.Sin(intensity + Time.time / 0.1f)) * intensity;

        material.SetColor("_ColorItensity", screenColor);

        Graphics.Blit(source, destination, material);
    }
}
