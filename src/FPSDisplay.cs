using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds a text field for frame rate but never writes to it.
/// </summary>
public class FPSDisplay : MonoBehaviour {

    public Text fpstext;

    // Update is called once per frame
    void Update()
    {
    }
}
