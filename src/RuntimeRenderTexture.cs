/*
 * Draws a camera into a screen-sized render texture made once in Awake, and shows that texture in
 * the UI through a RawImage.
 */
using UnityEngine;
using UnityEngine.UI;


public class RuntimeRenderTexture : MonoBehaviour
{

    public RenderTexture tempTexture;

    public Camera RenderCamera;
    public RawImage outPutImage;
    void Awake()
    {
        int w = Screen.width;
        int h = Screen.height;
        // The 16 is the depth-buffer bit count of the texture.
        tempTexture = new RenderTexture(w, h, 16, RenderTextureFormat.ARGB32);

        RenderCamera.targetTexture = tempTexture;

        outPutImage.texture = tempTexture;

    }

    void Update()
    {
    }
    private void OnDisable()
    {
    }
}
