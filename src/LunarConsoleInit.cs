using UnityEngine;

/// <summary>
/// This MonoBehavior removes Lunar Console from non-debug builds
/// </summary>
public class LunarConsoleInit : MonoBehaviour
{

    public GameObject lunarConsole;

    private void Awake()
    {
        // Keeps the console in development builds; the null check allows an unassigned reference.
        if (!Debug.isDebugBuild && lunarConsole)
        {
            Destroy(lunarConsole);
        }
    }

} // LunarConsoleInit class
