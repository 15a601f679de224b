/*
 * Persistent singleton that swaps scenes behind a full-screen fade. transitionTo picks the target
 * scene, starts profile syncs, and then runs Transition_Coroutine. That coroutine fades the image
 * in and the audio out, passes through an empty intermediate scene, collects garbage, loads the
 * target scene, and then starts TransitionOut_Coroutine to fade back. Both coroutines and
 * setBlackScreen share color, transitionProgressTime and _blackScreen. Handlers on
 * ActionsToPerformAfterNextSceneLoad run once the new scene is active.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections;

public class TransitionManager : MonoBehaviour
{
    public const string SCENE_NAME = "EmptyTransitionScene";

    /// <summary>
    /// Only the first instance to wake is kept, and it survives scene loads, so its fields persist
    /// across transitions.
    /// </summary>
    private static TransitionManager _instance;
    public static TransitionManager Instance { get { return _instance; } }

    public float transitionTime;
    public Image fadeImage;

    /// <summary>
    /// Cleared after each invocation, so handlers must be re-added for every transition.
    /// </summary>
    public event Action ActionsToPerformAfterNextSceneLoad;

    private Color color = Color.black;

    private string nextScene;
    private string activeScene = string.Empty;
    /// <summary>
    /// Set at the start of Transition_Coroutine and cleared before the fade back in finishes;
    /// transitionTo ignores calls while it is true.
    /// </summary>
    private bool transitionInProgress;

    /// <summary>
    /// When true, the fade-out is skipped and the fade back in only restores audio, leaving the
    /// image as setBlackScreen set it.
    /// </summary>
    private bool _blackScreen;

    private float transitionProgressTime;

    void Awake()
    {
        if (!_instance)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
            Destroy(gameObject);
    }

    void Start()
    {
        activeScene = SceneManager.GetActiveScene().name;
    }

    public bool isTransitioning()
    {
        return transitionInProgress;
    }

    IEnumerator Transition_Coroutine()
    {
        transitionInProgress = true;

        yield return null;

        if (!_blackScreen)
        {
            transitionProgressTime = 0;
            fadeImage.gameObject.SetActive(true);
            color.a = 0;
            // Uses unscaled time so the fade runs even when Time.timeScale is 0; a transitionTime
            // of 0 skips the loop entirely.
            while (transitionProgressTime < transitionTime)
            {
                transitionProgressTime += Time.unscaledDeltaTime;
                color.a = transitionProgressTime / transitionTime;
                // Volume mirrors alpha, so at alpha 0.25 it is |-1 + 0.25| = 0.75, falling toward
                // 0 as the screen fills.
                AudioListener.volume = Mathf.Abs(-1.0f + color.a);
                fadeImage.color = color;
                yield return null;
            }
        }

        // Loading the empty scene first keeps a scene loaded while the previous one is unloaded,
        // because Unity cannot unload the only loaded scene. It also lets the old scene's memory
        // be freed before the next one loads.
        AsyncOperation nextSceneLoadingOp = SceneManager.LoadSceneAsync(SCENE_NAME, LoadSceneMode.Additive);
        yield return nextSceneLoadingOp;

        Scene lastScene = SceneManager.GetSceneByName(activeScene);
        if (lastScene.isLoaded)
        {
            AsyncOperation lastSceneUnloadingOp = SceneManager.UnloadSceneAsync(lastScene);
            yield return lastSceneUnloadingOp;
        }


        //Try to collect garbage twice: once unused objects from Unity and another for forced GC in the Android system
        System.GC.Collect();
        Resources.UnloadUnusedAssets();

        // On Android it also asks the Java runtime to collect garbage.
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass system = new AndroidJavaClass("java.lang.System"))
            {
                system.CallStatic("gc");
            }
        }

        nextSceneLoadingOp = SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Additive);
        yield return nextSceneLoadingOp;

        // Making the new scene active lets later GetActiveScene calls, including the next
        // transitionTo, treat it as the scene to leave.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(nextScene));
        activeScene = nextScene;

        nextSceneLoadingOp = SceneManager.UnloadSceneAsync(SCENE_NAME);
        yield return nextSceneLoadingOp;

        transitionInProgress = false;

        // Starting from alpha 1 and progress 0, the fade back in takes another transitionTime.
        color.a = 1;
        transitionProgressTime = 0;
        StartCoroutine(TransitionOut_Coroutine());

        yield return null;

        if (ActionsToPerformAfterNextSceneLoad != null)
        {
            ActionsToPerformAfterNextSceneLoad();
            ActionsToPerformAfterNextSceneLoad = null;
        }
    }

    IEnumerator TransitionOut_Coroutine()
    {
        float t = 0;

        while (transitionProgressTime < transitionTime)
        {
            transitionProgressTime += Time.unscaledDeltaTime;
            t = transitionProgressTime / transitionTime;
            AudioListener.volume = t;
            if (!_blackScreen)
            {
                color.a = 1 - t;
                fadeImage.color = color;
            }
            yield return null;
        }

        fadeImage.gameObject.SetActive(_blackScreen);
    }

    public void transitionTo(string scene)
    {
        if (transitionInProgress)
            return;

        // The scene the loading screen opened was loaded without a transition, so the name kept in
        // Start may be stale; the scene to leave is the active one.
        activeScene = SceneManager.GetActiveScene().name;

        if (scene == "MainMenu")
        {
            scene = GameData.Instance.getStartingSceneName();
        }

        if (activeScene == "Game" || activeScene == "BaseBuilding") // Going from game to MainMenu or BaseBuilding so check for interstitial banner
        {
            if (scene == "MainMenu") // Only leaving game goes back to main menu
            {
                BackFromGameplayInterstitial.RequestShow = true;

                // Sync profile get friends etc
                if (SWIMManager.Instance != null && FBManager.IsLoggedIn)
                {
                    SWIMManager.Instance.SyncProfile();
                }
            }
        }

        // Entering gameplay from the main menu syncs the profile, but only when the manager exists
        // and the player is logged in.
        if (scene == "Game" || scene == "BaseBuilding")
        {
            // Sync profile add missions etc
            if (activeScene == "MainMenu" && SWIMManager.Instance != null && FBManager.IsLoggedIn)
            {
                SWIMManager.Instance.SyncProfile();
            }
        }

        nextScene = scene;
        StartCoroutine(Transition_Coroutine());
    }

    public void setBlackScreen(bool enabled)
    {
        _blackScreen = enabled;

        // Sets the image at once with no fade, opaque when enabled and transparent when not.
        color.a = !enabled ? 0 : 1;
        fadeImage.color = color;

        fadeImage.gameObject.SetActive(enabled);
    }
}
