/*
 * An in-game debug console drawn with immediate-mode GUILayout. A log handler keeps rolling lists
 * of messages and exceptions, and panels list scene objects, dump their fields through reflection
 * and invoke their parameterless methods. Showing the console disables the scene's EventSystem so
 * taps do not reach the game underneath, and hiding it turns the EventSystem back on. The panel
 * methods emit GUILayout calls and so must run inside an OnGUI pass. Browsing state such as the
 * current object, the detail target and the scroll offset lives in fields so it persists between
 * frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class VGConsole : MonoBehaviour
{
    /// <summary>
    /// These lists are static, so the log history is shared by all instances; the log handler caps
    /// each list at 500 entries.
    /// </summary>
    static List<string> exceptions = new List<string>();
    static List<string> messages = new List<string>();
    static string currentMessage = string.Empty;
    static int scoreCheatLevel = 0;
    private static VGConsole instance;
    private bool showConsole;
    private string adsStatus = string.Empty;
    private string logFilter = string.Empty;
    /// <summary>
    /// Used as a divisor of Screen.width to size the "@" detail buttons: a 1080-pixel screen gives
    /// 1080 / 10 = 108 pixels in integer division.
    /// </summary>
    private const int tabsHeightPercentage = 10;
    private const int tabsColumns = 3;
    static string CurrentMenu;
    static string BackMenu;
    private Vector2 lScroll;
    private bool isCameraDetached;
    private Camera detachedCamera;

    // ********** Object Browser ***************
    private UnityEngine.Object[] foundObjs = new UnityEngine.Object[] { };
    private UnityEngine.GameObject browsingGameObject;
    private UnityEngine.GameObject detailGameObject;
    private UnityEngine.Object browsingObject;
    private UnityEngine.Object detailObject;
    private string objToSearch;
    private string consoleCommand = string.Empty;
    private string currentDeeplink = string.Empty;
    //**** Animation Scratcher 
    System.Reflection.MethodInfo[] availableCharts;
    static System.Reflection.MethodInfo selectedChart;
    private static List<float> chartPoints;
    static float selectedChartCurrentValue;
    //**** Resolution test
    string resw = "1080";
    string resh = "1920";



    private VGConsole() { }

    public static VGConsole Instance
    {
        get
        {
            // Caches whatever WakeUp returns; a null result is not stored, so WakeUp runs again on
            // the next access.
            return instance ?? (instance = WakeUp());
        }
    }
    public static VGConsole WakeUp()
    {
        return null;
    }

    void OnDisable()
    {
    }

    void OnEnable()
    {
    }

    /// <summary>
    /// Matches Unity's log callback signature. Each entry gets a millisecond timestamp, and "Log:"
    /// is removed so plain logs show only time and text: "12:00:01.250: Log:hello" becomes
    /// "12:00:01.250: hello".
    /// </summary>
    void ApplicationOnLogMessageReceived(string condition, string stackTrace, LogType type)
    {

        string timeDate = System.DateTime.Now.ToString("HH:mm:ss.fff");
        messages.Add(string.Format("{0}: {1}:{2}", timeDate, type, condition).Replace("Log:", string.Empty));

        if (type == LogType.Exception)
        {
            // The message and the stack trace are joined by a "#@#" marker so that a single string
            // holds both.
            exceptions.Add(timeDate + ": " + condition + "#@#" + stackTrace);
        }

        // Drops the oldest entry once the count passes 500. One removal per call is enough because
        // each call adds at most one entry to each list.
        if (messages.Count > 500)
            messages.RemoveAt(0);

        if (exceptions.Count > 500)
            exceptions.RemoveAt(0);
    }

    void AddCheatScore(int coinsAmount)
    {
        GameData.Instance.addCoins(coinsAmount, "debug", true);
    }

    public void ShowConsole()
    {
        showConsole = true;
        // FindObjectOfType returns a single object, so only one EventSystem is toggled here.
        var eventSystem = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
        if (eventSystem != null)
            eventSystem.enabled = false;
    }

    IEnumerator TestDeeplink(string deeplink)
    {
        // Waits 3 seconds of unscaled time, so the delay still runs out while Time.timeScale is 0,
        // and then hands the link to Deeplink.
        yield return new WaitForSecondsRealtime(3);
        Deeplink.Instance.execute(deeplink, false);
    }

    void ViewProfile()
    {
        GUILayout.Label("Profile Timestamp: " + GameData.Instance.getProfileCreationTimestamp(), new GUILayoutOption[] { });
        // The size shown is the length of the base64 profile string divided by 1024, so 2048
        // characters shows 2.000 kB. This is the encoded length, about a third larger than the raw
        // bytes.
        GUILayout.Label("Profile Size: " + (GameData.Instance.getPlayerDataAsBase64().Length / 1024.0).ToString("N3") + " kB", new GUILayoutOption[] { });
    }

    void ObjectFinder()
    {
        // A null search text is drawn as an empty string because TextField needs a string.
        objToSearch = GUILayout.TextField(objToSearch ?? string.Empty, new GUILayoutOption[] { });
        if (GUILayout.Button("Search"))
        {
            try
            {
                // Type.GetType needs a namespace-qualified name, plus an assembly name for types
                // outside the calling assembly. If the lookup or the search throws, the catch
                // leaves the previous results and detail selection in place.
                foundObjs = FindObjectsOfType(System.Type.GetType(objToSearch));
                detailObject = null;
            }
            catch (Exception)
            {
            }
        }


        if (foundObjs == null)
            return;

        // The scroll position is kept in lScroll, which GameBrowser also uses, so both panels
        // share one offset.
        lScroll = GUILayout.BeginScrollView(lScroll, new GUILayoutOption[] { });

        foreach (var sceneObject in foundObjs)
        {
            GUILayout.BeginHorizontal(new GUILayoutOption[] { });

            // The name button only records browsingObject; the "@" button chooses which object's
            // fields are listed below.
            if (GUILayout.Button(sceneObject.name))
                browsingObject = sceneObject;
            if (GUILayout.Button("@", GUILayout.Width(Screen.width / tabsHeightPercentage)))
                detailObject = sceneObject;

            GUILayout.EndHorizontal();
        }

        if (detailObject != null)
        {
            string properties = detailObject.GetType().Name + "\n";
            // Reads the public and non-public instance fields of the object's type. If the type
            // has a public static Instance property, the fields of that property's type are added
            // as well.
            var fieldInfos = detailObject.GetType().GetFields(System.Reflection.BindingFlags.Public |
                                                             System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).ToList();
            var instanceProperty = detailObject.GetType().GetProperty("Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            if (instanceProperty != null)
                fieldInfos.AddRange(instanceProperty.PropertyType.GetFields(System.Reflection.BindingFlags.Public |
                                                              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));

            // Each value is shown with its ToString text, and a null value is shown as "null".
            fieldInfos.ToList().ForEach(x => properties += x.Name + " : " + (x.GetValue(detailObject) ?? "null") + "\n");
            GUILayout.Label(properties, new GUILayoutOption[] { });
        }

        GUILayout.EndScrollView();

    }

    void GameBrowser()
    {

        // Rows come from the top level of every loaded scene when nothing is selected, and
        // otherwise from the selected object's direct children.
        var rootObjs = new List<GameObject>();

        if (browsingGameObject == null)
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
                rootObjs.AddRange(SceneManager.GetSceneAt(i).GetRootGameObjects());

            // A temporary object moved into DontDestroyOnLoad makes that hidden scene reachable,
            // so its roots can be added. The temporary object is itself in the list at this point
            // and is destroyed straight away.
            var go = new GameObject();
            DontDestroyOnLoad(go);
            rootObjs.AddRange(go.scene.GetRootGameObjects());
            DestroyImmediate(go);
        }
        else
        {
            foreach (Transform child in browsingGameObject.transform)
                rootObjs.Add(child.gameObject);
        }

        // Unity's overloaded null check treats destroyed objects as null, so this removes them,
        // including the temporary object above.
        rootObjs = rootObjs.Where(x => x != null).ToList();

        lScroll = GUILayout.BeginScrollView(lScroll, new GUILayoutOption[] { });

        if (browsingGameObject != null)
        {
            // The ".." row goes up one level; from a root object it goes back to the list of all
            // scenes.
            if (GUILayout.Button(".." + " (" + browsingGameObject.name + ")"))
            {
                if (browsingGameObject.transform.parent != null)
                    browsingGameObject = browsingGameObject.transform.parent.gameObject;
                else
                    browsingGameObject = null;
            }
        }

        foreach (var sceneObject in rootObjs)
        {
            GUILayout.BeginHorizontal(new GUILayoutOption[] { });

            // Objects whose activeSelf is false are drawn gray.
            GUI.contentColor = sceneObject.activeSelf ? Color.white : Color.gray;

            // The label shows the child count, for example "Player [3]", and a click descends into
            // that object.
            if (GUILayout.Button(sceneObject.name + " [" + sceneObject.transform.childCount + "]"))
                browsingGameObject = sceneObject;
            if (GUILayout.Button("@", GUILayout.Width(Screen.width / tabsHeightPercentage)))
                detailGameObject = sceneObject;


            GUILayout.EndHorizontal();
        }

        if (detailGameObject != null)
        {
            var components = detailGameObject.GetComponents<Component>();

            foreach (Component component in components)
            {
                // GetComponents can return null entries for components whose script is missing, so
                // those are skipped.
                if (component == null)
                    continue;

                string properties = component.GetType().Name + "\n";
                // Private fields declared on base classes are not returned by GetFields, even with
                // NonPublic set.
                var fieldInfos = component.GetType().GetFields(System.Reflection.BindingFlags.Public |
                                                              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy).ToList();
                var instanceProperty = component.GetType().GetProperty("Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
                if (instanceProperty != null)
                    fieldInfos.AddRange(instanceProperty.PropertyType.GetFields(System.Reflection.BindingFlags.Public |
                                                                  System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy));

                fieldInfos.ForEach(x => properties += x.Name + " : " + (x.GetValue(component) ?? "null") + "\n");
                GUILayout.Label(properties, new GUILayoutOption[] { });


                // isActiveAndEnabled is also false when the object or one of its parents is
                // inactive, so it can differ from enabled.
                if (component as MonoBehaviour != null)
                {
                    GUILayout.Label("Enabled: " + ((MonoBehaviour)component).enabled, new GUILayoutOption[] { });
                    GUILayout.Label("Active + Enabled: " + ((MonoBehaviour)component).isActiveAndEnabled, new GUILayoutOption[] { });
                }

                var reflectionMethods = component.GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // Only parameterless methods get a button, sorted by name, so Invoke can take an
                // empty argument array. Non-public methods are included.
                var methods = reflectionMethods.Where(x => x.GetParameters().Length == 0).OrderBy(x => x.Name);

                foreach (var method in methods)
                {
                    // A click runs the method straight away during the GUI pass, and its return
                    // value is discarded.
                    if (GUILayout.Button(method.Name, GUILayout.Width(Screen.width / 4)))
                        method.Invoke(component, new object[] { });


                }
            }
        }

        GUILayout.EndScrollView();




    }


    string Trim(string s)
    {
        // A string longer than 50 characters is cut to its first 50, so a 60-character name keeps
        // characters 0–49; shorter strings are returned unchanged.
        if (s.Length > 50)
            return s.Substring(0, 50);

        return s;
    }

    public void HideConsole()
    {
        // Clears the menu selection and turns back on the EventSystem that ShowConsole disabled.
        CurrentMenu = string.Empty;
        showConsole = false;
        var eventSystem = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
        if (eventSystem != null)
            eventSystem.enabled = true;
    }

    void MenuAction(string caption, System.Action action)
    {
        // GUILayout.Button returns true only on the event in which it is clicked, so the action
        // runs once per click.
        if (GUILayout.Button(caption, new GUILayoutOption[] { }))
        {
            action.Invoke();
        }
    }

}
