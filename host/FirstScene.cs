/*
 * Sets up the loading scene for the host. Register pairs the scene name with Build and files a
 * prefab under a Resources path, and Program calls it before loading that scene. Build makes each
 * persistent manager as its own object, then the loading screen with its popup and robot. Create
 * fills every component from a JSON file named after its type, and Child and Set then wire the
 * object references a scene file would hold.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The game's first scene as the engine would load it: the loading screen and the persistent
/// managers that start with it. Only what the loading path reads is set up.
/// </summary>
public static class FirstScene
{
    public const string Name = "Loading";

    public static void Register()
    {
        // Build is only registered here, and nothing is created until the scene is loaded by name.
        SceneManager.RegisterScene(Name, Build);
        // The prefab is made at registration, ahead of any scene load, so a Resources load of this
        // path can find it.
        Resources.Register("Prefabs/Managers/SocialSDK", SocialSdkPrefab());
    }

    static void Build()
    {
        // All these components share one object, yet each reads its own file, for example
        // Scenes/Loading/WeaponConfig for WeaponConfig.
        Create("GameData", typeof(GameData), typeof(DifficultyManager), typeof(WeaponConfig), typeof(EnemyConfig),
            typeof(SkillConfig), typeof(SkillGroupConfig), typeof(LevelConfig), typeof(PriceListConfig), typeof(PoolConfig),
            typeof(SoundConfig), typeof(ColorConfig), typeof(SwrveComponent));
        Create("Localizer", typeof(Localizer));
        Create("ConsoleManager", typeof(ConsoleManager));
        Create("InternetConnectionManager", typeof(InternetConnectionManager));
        Create("DeviceMemoryVerification", typeof(DeviceMemoryVerification));
        Create("SWIMManager", typeof(SWIMManager));
        Create("SocialManager", typeof(SocialManager));
        Create("AudioManager", typeof(AudioManager));
        var transition = Create("TransitionManager", typeof(TransitionManager));
        // These two assignments run after Create, so they replace whatever the TransitionManager
        // JSON held for these fields.
        transition.GetComponent<TransitionManager>().fadeImage = Child<Image>(transition, "Fade");
        transition.GetComponent<TransitionManager>().transitionTime = 0.5f;
        Create("AdvertisementManager", typeof(AdvertisementManager));
        Create("ShopOffersManager", typeof(ShopOffersManager));
        Create("LiveEventsController", typeof(LiveEventsController));
        Create("ShopManager", typeof(ShopVerificationOnSWIM), typeof(ShopPurchaser));
        Create("ChestsConfig", typeof(ChestsConfig));
        Create("PushNotificationsManager", typeof(PushNotificationsManager));
        Create("AndroidBackButtonManager", typeof(AndroidBackButtonManager));
        Create("AppsFlyerIntegration", typeof(SelroVex.AppsFlyerIntegration));

        var loading = Create("LoadingScreen", typeof(LoadSceneChange));
        // Written by reflection rather than by member access, so a non-public field can be
        // reached; the popup becomes a child of the loading screen.
        Set(loading.GetComponent<LoadSceneChange>(), "popupHandler", Popup<PopupHandler>(loading.transform));
        Robot(loading.transform);
    }

    /// <summary>The loading screen's robot: its looping clip and the typewriter child that shows its tips.</summary>
    static void Robot(Transform parent)
    {
        var go = Create("LoadingScreenRobot", typeof(LoadingScreenRobot), typeof(Animation));
        go.transform.SetParent(parent);
        var robot = go.GetComponent<LoadingScreenRobot>();
        // The clip is created empty in code, and the same instance goes to both the robot and its
        // Animation.
        robot.LoadingAnimation = new AnimationClip { name = "LoadingRobot", wrapMode = WrapMode.Loop };
        go.GetComponent<Animation>().clip = robot.LoadingAnimation;
        robot.Typewriter = Child<Typewriter>(go, "Comment");
        robot.Typewriter.targetText = robot.Typewriter.gameObject.AddComponent<Text>();
    }

    /// <summary>The loading screen's popup: hidden until a connection error shows it.</summary>
    public static T Popup<T>(Transform parent) where T : PopupHandler
    {
        // Create also loads JSON by T's type name, so the popup subtype the caller picks decides
        // which file fills it.
        var go = Create("Popup", typeof(T), typeof(ErrorReporting));
        go.transform.SetParent(parent);
        var popup = go.GetComponent<T>();
        popup.BackButton = Child<Button>(go, "BackButton");
        popup.OkButton = Child<Button>(go, "OkButton");
        popup.AdditionalButton = Child<Button>(go, "AdditionalButton");
        popup.BackButtonText = Child<Text>(go, "BackButtonText");
        popup.OkButtonText = Child<Text>(go, "OkButtonText");
        popup.AdditionalButtonText = Child<Text>(go, "AdditionalButtonText");
        // The images go onto the existing button objects instead of new children, so each of those
        // objects holds both a Button and an Image.
        popup.OkButtonImage = popup.OkButton.gameObject.AddComponent<Image>();
        popup.BackButtonImage = popup.BackButton.gameObject.AddComponent<Image>();
        popup.AdditionalButtonImage = popup.AdditionalButton.gameObject.AddComponent<Image>();
        popup.BackgroundImage = go.AddComponent<Image>();
        popup.HeaderText = Child<Text>(go, "HeaderText");
        popup.PopupText = Child<Text>(go, "PopupText");
        popup.CloseButton = new GameObject("CloseButton");
        popup.CloseButton.transform.SetParent(go.transform);
        go.SetActive(false);
        return popup;
    }

    static GameObject SocialSdkPrefab()
    {
        var prefab = EngineLoop.CreatePrefab("SocialSDK");
        prefab.AddComponent<Swim.Social.SocialSDK>();
        return prefab;
    }

    /// <summary>
    /// An object of the scene with its components' serialized values, kept as the plainest scene
    /// data: src/Resources/Scenes/Loading/TypeName.json (asset references by Resources path).
    /// </summary>
    static GameObject Create(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        foreach (var type in components)
        {
            // A missing file leaves the component as it was created, while a present one
            // overwrites only the fields it names.
            var data = Resources.Load<TextAsset>("Scenes/" + Name + "/" + type.Name);
            if (data != null) JsonUtility.FromJsonOverwrite(data.text, go.GetComponent(type));
        }
        return go;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(T));
        go.transform.SetParent(parent.transform);
        return go.GetComponent<T>();
    }

    /// <summary>Sets a serialized field as the engine does when it loads a scene.</summary>
    static void Set(object target, string field, object value)
    {
        // Walks up through the base types because GetField with NonPublic does not return private
        // fields declared on a base class.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) { f.SetValue(target, value); return; }
        }
        // Reached only when no type in the chain declares the field, and the exception names the
        // runtime type.
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
