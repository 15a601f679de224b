/*
 * Keeps a static reference to the main camera, refreshed on every scene load except the named
 * transition scene, and keeps a single persistent CameraMain instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class CameraMain : MonoBehaviour
{
    public static Camera main
    {
        get;
        private set;
    }

    static UnityAction<Scene, LoadSceneMode> onLoad;

    /// <summary>
    /// Runs once, when the type is first used, so the handler is subscribed once.
    /// </summary>
    static CameraMain()
    {
        if (onLoad == null)
        {
            onLoad = SceneManager_sceneLoaded;
        }
        SceneManager.sceneLoaded += onLoad;
    }

    static void SceneManager_sceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        // if this is the EmptyTransitionScene do nothing, else set the camera main again
        if (scene.name != "EmptyTransitionScene")
        {
            main = Camera.main;
        }
    }

    public void Awake()
    {
        // A second instance destroys itself, so only the first one persists across loads.
        if (FindObjectsOfType<CameraMain>().Length > 1)
        {
            Destroy(gameObject);
            return;
        }

        main = Camera.main;
        DontDestroyOnLoad(gameObject);
    }
}
