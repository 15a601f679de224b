using UnityEngine;

//helper for particles with customshaders which are being drawn before pauseUI is displayed. this shader send unscaled time to shader when need draw it before 
//menu is open (game pause doesn't affecting on effects)
public class UnscaledTimeShaderHelper : MonoBehaviour
{
    public Material[] materials;
    void Update ()
    {
        for (int i=0;i<materials.Length;i++)
        {
            // Follows the built-in _Time layout (t/20, t, 2t, 3t) but uses unscaled time, so
            // shaders keep animating during pause.
            materials[i].SetVector("_UnscaledTime", new Vector4(Time.unscaledTime * 0.05f, Time.unscaledTime, Time.unscaledTime * 2, Time.unscaledTime * 3));       // standard shader time works as Time.time
        }
    }
}
