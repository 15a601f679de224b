/*
 * Shows a popup about the player's base. While the popup is enabled, a coroutine refreshes it
 * about every quarter second. Each pass shows either the building under construction or a randomly
 * picked showcase building, instantiated under a 3D scene root and rendered by that scene's camera
 * into a render texture shown in raw images. It also shows pending crystals against storage
 * capacity, toggles the claim button, and blocks play below the unlock level. Disabling tears down
 * the texture, model, flags and coroutines, so each enable starts fresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;
using Image = UnityEngine.UI.Image;

public class BaseDetailsPopupHandler : MonoBehaviour
{
    public GameObject PopupRoot;

    public RawImage BaseModePreviewRawImage;
    public RawImage BaseBuildingRawImage;

    public Button EnterBaseButton;

    public GameObject RandomBuildingWrapper;
    public RawImage RandomBuildingRawImage;
    public Text RandomBuildingNameText;
    public Text RandomBuildingDescriptionText;

    public GameObject BuildingWrapper;
    public RawImage BuildingRawImage;
    public Text BuildingNameText;
    public Text BuildingLevelText;
    public Text BuildingDescriptionText;
    public Text BuildingTimerText;

    public string RandomBuildingsPrefabPath;
    public List<BaseDetails3dRandomBuilding> RandomBuildings;
    public GameObject RandomBuilding3dSceneWrapper;
    public GameObject RandomBuilding3dSceneRoot;
    public Material BuildingObjectOverrideMaterial;

    public GameObject BuildingInProgressWrapper;
    public Text BuildingInProgressName;
    public Text BuildingInProgressLevel;
    public Text BuildingInProgressTimeLeft;

    public GameObject ResourcesWrapper;
    public Text ResourceAmountToClaim;
    public DelayedButton ClaimButton;
    public Image ClaimButtonBackgroundImage;
    public Image ClaimButtonTopImage;
    public Color ClaimButtonActiveBackgroundColor;
    public Color ClaimButtonActiveTopColor;
    public Color ClaimButtonDisabledBackgroundColor;
    public Color ClaimButtonDisabledTopColor;

    public GameObject PlayButtonWrapper;
    public Button PlayButton;
    public GameObject PlayButtonSprite;
    public GameObject LockIcon;

    public GameObject HintWrapper;
    public Text HintText;

    public CheckInternetConnection checkInternetConnection;

    private bool BaseIsLocked = false;

    public BaseController BaseControllerRef;

    /// <summary>
    /// Set once a model has been spawned, so the refresh loop does not rebuild it on every pass;
    /// both flags are cleared only in OnDisable.
    /// </summary>
    private bool BuildingPresent = false;
    private bool RandomBuildingPresent = false;
    private GameObject Building;
    private GameObject CurrentRandomBuilding;
    private RenderTexture RT;
    /// <summary>
    /// Cached yield instruction, reused by every refresh pass instead of allocating a new one.
    /// </summary>
    private WaitForSeconds WFS = new WaitForSeconds(0.25f);

    private float BuildingInProgressWrapperTopYPosition = 85;
    private float BuildingInProgressWrapperCenterYPosition = -85;
    private bool IsBuildingInProgressWrapperCenterPosition = false;
    private bool IsMoving = false;
    /// <summary>
    /// Previously shown showcase index, used to avoid repeating the same building; -1 means none
    /// has been shown yet.
    /// </summary>
    private int LastRandomBuildingIndex = -1;
    /// <summary>
    /// Guards the first-pass work (opening the popup, the button tween, the notification clear, the
    /// analytics event and the lock check) so it runs once per enable.
    /// </summary>
    private bool oneTimeProcessingIsDone = false;

    private void Start()
    {
        // The popup root starts hidden; the refresh coroutine activates it on its first pass,
        // after end of frame.
        PopupRoot.SetActive(false);
    }

    private void OnEnable()
    {
        // The back button is routed to CloseClicked while the popup is enabled; OnDisable clears
        // it again.
        GameData.Instance.setAndroidBackButtonAction(CloseClicked);
        StartCoroutine(UpdateBuildingInfo());
    }

    private void OnDisable()
    {
        oneTimeProcessingIsDone = false;
        // The texture is released and the reference dropped; the next show creates a new one.
        if (RT != null)
        {
            RT.Release();
            Destroy(RT);
        }
        RT = null;
        DestroyCurrentBuilding();

        if (RandomBuildingWrapper != null)
        {
            RandomBuildingWrapper.SetActive(false);
        }

        if (BaseBuildingRawImage != null)
        {
            BaseBuildingRawImage.gameObject.SetActive(false);
        }

        if (BuildingRawImage != null)
        {
            BuildingRawImage.gameObject.SetActive(false);
        }

        if (RandomBuilding3dSceneWrapper != null)
        {
            RandomBuilding3dSceneWrapper.SetActive(false);
        }

        RandomBuildingPresent = false;
        BuildingPresent = false;

        if (GameData.Instance != null)
        {
            GameData.Instance.setAndroidBackButtonAction(null);
        }

        // Stops the endless UpdateBuildingInfo loop and any pending connection retry.
        StopAllCoroutines();

        clearNotifications();
    }

    private void DestroyCurrentBuilding()
    {
        // The reference is not cleared; later calls rely on Unity's destroyed-object null check or
        // replace the reference.
        if (CurrentRandomBuilding != null)
        {
            Destroy(CurrentRandomBuilding);
        }
    }

    private void ShowBuildingBeingBuilt(BuildingBeingBuilt buildInfo)
    {
        if (!BuildingPresent)
        {
            // If no enabled config entry matches the type, the default-constructed BuildingConfig
            // is used below.
            var building = new BuildingConfig();
            foreach (var cachedBuilding in BaseBuildingConfig.Instance.BuildingsConfiguration.Where(cachedBuilding => cachedBuilding.Enabled))
            {
                if (buildInfo.BuildingType == cachedBuilding.Type)
                {
                    building = cachedBuilding;
                    break;
                }
            }

            RandomBuilding3dSceneWrapper.SetActive(true);

            DestroyCurrentBuilding();

            // The prefab is picked by zero-based level, e.g. Level 1 loads BuildingPrefabsPaths[1]
            // and is displayed as level 2.
            CurrentRandomBuilding = Instantiate(Resources.Load<GameObject>(building.BuildingPrefabsPaths[buildInfo.Level]), RandomBuilding3dSceneRoot.transform);

            var buildingSettings = new BaseDetails3dRandomBuilding();

            // There is no break, so the last entry whose type matches supplies the placement.
            for (var i = 0; i < RandomBuildings.Count; i++)
            {
                if (RandomBuildings[i].BuildingType == buildInfo.BuildingType)
                {
                    buildingSettings = RandomBuildings[i];
                }
            }

            // The construction preview sits 1.5 units below the stored placement, e.g. a stored y
            // of 0.5 becomes -1.0.
            buildingSettings.Position.y = buildingSettings.Position.y - 1.5f;

            CurrentRandomBuilding.transform.localPosition = buildingSettings.Position;
            CurrentRandomBuilding.transform.eulerAngles = buildingSettings.Rotation;
            CurrentRandomBuilding.transform.localScale = buildingSettings.Scale;

            BuildingNameText.text = Localizer.text(building.Name);
            BuildingDescriptionText.text = Localizer.text(building.Description);
            BuildingLevelText.text = Localizer.text("LEVEL_PREFIX") + " " + (buildInfo.Level + 1);

            // Passing a material override also skips the bobbing motion that showcase buildings
            // get.
            DoMaterialTextureAndOtherStuff(building.BuildingInProgressMaterial);

            BuildingPresent = true;

            BuildingRawImage.gameObject.SetActive(true);
            RandomBuildingWrapper.SetActive(false);
            BuildingWrapper.SetActive(true);
        }
    }

    private void ShowRandomBuilding()
    {
        if (!RandomBuildingPresent)
        {
            BaseBuildingRawImage.gameObject.SetActive(true);

            RandomBuilding3dSceneWrapper.SetActive(true);
            RandomBuildingWrapper.SetActive(true);
            BuildingWrapper.SetActive(false);

            RandomBuildingPresent = true;

            DestroyCurrentBuilding();

            var randomBuildingIndex = -1;
            // Rerolls until the index differs from the last one shown; with a single entry, that
            // entry is accepted at once.
            do
            {
                randomBuildingIndex = UnityEngine.Random.Range(0, RandomBuildings.Count);
            } while (LastRandomBuildingIndex == randomBuildingIndex && RandomBuildings.Count > 1);

            LastRandomBuildingIndex = randomBuildingIndex;

            var currentRandomBuilding = RandomBuildings[randomBuildingIndex];
            // The resource path is RandomBuildingsPrefabPath with the entry's PrefabPath appended.
            CurrentRandomBuilding = Instantiate(Resources.Load<GameObject>(RandomBuildingsPrefabPath + currentRandomBuilding.PrefabPath), RandomBuilding3dSceneRoot.transform);

            CurrentRandomBuilding.transform.localPosition = currentRandomBuilding.Position;
            CurrentRandomBuilding.transform.eulerAngles = currentRandomBuilding.Rotation;
            CurrentRandomBuilding.transform.localScale = currentRandomBuilding.Scale;

            // Name and description come from the config entry of the same type; without a break,
            // the last match wins.
            foreach (var cachedBuilding in BaseBuildingConfig.Instance.BuildingsConfiguration)
            {
                if (cachedBuilding.Type == currentRandomBuilding.BuildingType)
                {
                    RandomBuildingNameText.text = Localizer.text(cachedBuilding.Name);
                    RandomBuildingDescriptionText.text = Localizer.text(cachedBuilding.Description);
                }
            }

            DoMaterialTextureAndOtherStuff();
        }
    }

    private void DoMaterialTextureAndOtherStuff(Material MaterialOverride = null)
    {
        // The spawned model needs a SkinnedMeshRenderer among its children and an Animator on its
        // root.
        var skMesh = CurrentRandomBuilding.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();

        if (MaterialOverride != null)
        {
            skMesh.material = MaterialOverride;
        }
        else
        {
            skMesh.material = BuildingObjectOverrideMaterial;
        }

        var animator = CurrentRandomBuilding.GetComponent<Animator>();
        animator.SetInteger("state", 2);
        
        // The 16-bit ARGB1555 format is preferred when the device supports it; otherwise ARGB32 is
        // used.
        var format = RenderTextureFormat.ARGB1555;
        if (!SystemInfo.SupportsRenderTextureFormat(format))
        {
            format = RenderTextureFormat.ARGB32;
        }

        // The texture is 512x512, or 256x256 at low quality, with a 16-bit depth buffer and 2x
        // antialiasing.
        var size = 512;

        if (QualityManager.GetSelectedQuality() == QualityLevel.LOW)
        {
            size = 256;
        }

        // A new texture is made on every show and the old one is released once replaced.
        var oldRT = RT;
        RT = new RenderTexture(size, size, 16, format) { antiAliasing = 2 };
        RT.Create();

        var cam = RandomBuilding3dSceneWrapper.GetComponentInChildren<Camera>();
        // Both raw images share the new texture, so whichever one is active shows the model.
        cam.targetTexture = RT;

        BaseBuildingRawImage.texture = RT;
        BuildingRawImage.texture = RT;

        // The old texture is destroyed only after the camera and both images point at the new one.
        if (oldRT != null)
        {
            oldRT.Release();
            Destroy(oldRT);
        }

        // An explicit render fills the new texture immediately instead of waiting for the camera's
        // next frame.
        cam.Render();

        // Only showcase buildings get SineMovement, with a 0.25 y offset and SinePeroid 5.
        if (MaterialOverride == null)
        {
            var rotating = CurrentRandomBuilding.gameObject.AddComponent<SineMovement>();
            rotating.MaxPositionOffset = new Vector3(0f, 0.25f, 0f);
            rotating.SinePeroid = 5f;
            rotating.TimeOffset = 0f;
        }
    }

    IEnumerator UpdateBuildingInfo()
    {
        while (true)
        {
            // Waiting for end of frame and then WFS makes a pass run roughly every 0.25 s while
            // the popup is enabled.
            yield return new WaitForEndOfFrame();

            if (!oneTimeProcessingIsDone)
            {
                PopupRoot.SetActive(true);
                // The play button sprite ping-pongs between its scale and 0.95 every 0.4 s.
                iTween.ScaleTo(PlayButtonSprite, new Hashtable
                {
                    {"scale", new Vector3(0.95f, 0.95f, 0.95f)},
                    {"time", 0.4f},
                    {"islocal", true},
                    {"easetype", iTween.EaseType.easeInOutCubic},
                    {"looptype", iTween.LoopType.pingPong}
                });

                clearNotifications();
                sendSWRVEEvent();

                // The lock is evaluated once per enable, so a level-up while the popup is open
                // shows only after reopening.
                BaseIsLocked = GameData.Instance.getPlayerLevel() < BaseBuildingConfig.Instance.BaseBuildingUnlockLevel;

                oneTimeProcessingIsDone = true;
            }

            var ResourceAmountTemp = BaseControllerRef.GetGrindedOffline(BuildingResourceType.RESOURCE_CRYSTAL);
            var ResourceAmountMaxTemp = BaseControllerRef.GetMaximumStorageCapacity(BuildingResourceType.RESOURCE_CRYSTAL);

            if (!BaseIsLocked)
            {
                PlayButtonWrapper.SetActive(true);
                BuildingInProgressWrapper.SetActive(false);
                
                var buildInfo = BaseControllerRef.GetBuildingBeingBuilt();

                // BUILDING_NONE means nothing is under construction; otherwise the timer text is
                // updated every pass even though the model is spawned once.
                if (buildInfo.BuildingType != BaseBuildingType.BUILDING_NONE)
                {
                    BuildingTimerText.text = string.Format(Localizer.text("BASE_BUILDING_TIME_LEFT"), Utils.timeInSecondsToDHMS(buildInfo.TimeLeft, 3, false));
                    BaseBuildingRawImage.gameObject.SetActive(false);
                    RandomBuildingWrapper.SetActive(false);
                    ShowBuildingBeingBuilt(buildInfo);
                    RandomBuildingWrapper.SetActive(false);
                    BuildingWrapper.SetActive(true);
                }
                else
                {
                    RandomBuildingWrapper.SetActive(true);
                    BuildingWrapper.SetActive(false);
                    ShowRandomBuilding();
                }

                LockIcon.SetActive(false);
                HintWrapper.SetActive(false);
            }
            else
            {
                PlayButtonWrapper.SetActive(false);
                IsBuildingInProgressWrapperCenterPosition = true;

                ShowRandomBuilding();

                LockIcon.SetActive(true);
                HintWrapper.SetActive(true);
                // The {0} placeholder is replaced with the unlock level, e.g. 10.
                HintText.text = Localizer.text("UNLOCKED_AT_LEVEL_X").Replace("{0}", BaseBuildingConfig.Instance.BaseBuildingUnlockLevel.ToString());

                BuildingInProgressWrapper.SetActive(false);
                RandomBuildingWrapper.SetActive(true);
                BuildingWrapper.SetActive(false);
            }

            ResourcesWrapper.SetActive(true);
            // Pending crystals are clamped to capacity for display, e.g. 1200 pending with
            // capacity 1000 shows "1000 / 1000".
            ResourceAmountToClaim.text = Mathf.Min(ResourceAmountTemp, ResourceAmountMaxTemp) + " / " + ResourceAmountMaxTemp;

            // The claim button is interactable only while some crystals are pending, and its
            // colors switch to match.
            if (BaseControllerRef.GetGrindedOffline(BuildingResourceType.RESOURCE_CRYSTAL) > 0)
            {
                ClaimButton.interactable = true;
                ClaimButtonBackgroundImage.color = ClaimButtonActiveBackgroundColor;
                ClaimButtonTopImage.color = ClaimButtonActiveTopColor;
            }
            else
            {
                ClaimButton.interactable = false;
                ClaimButtonBackgroundImage.color = ClaimButtonDisabledBackgroundColor;
                ClaimButtonTopImage.color = ClaimButtonDisabledTopColor;
            }

            yield return WFS;
        }
    }

    public void EnterBaseClicked()
    {
        startBaseBuildingMode();
    }

    public void CloseClicked()
    {
        PopupRoot.SetActive(false);
        // Deactivating this object triggers OnDisable, which performs all the teardown.
        gameObject.SetActive(false);
    }

    public void startBaseBuildingMode()
    {
        // Ignored during a scene transition, so repeated taps do not start another one.
        if (TransitionManager.Instance.isTransitioning())
        {
            return;
        }

        // Connectivity is checked only after the tutorial. If showPopup returns true, the
        // transition waits for RetryCheckConnection; otherwise it proceeds without a connection.
        if (!InternetConnectionManager.Instance.isConnected() && GameData.Instance.isTutorialCompleted())
        {
            if (checkInternetConnection.showPopup(RetryCheckConnection))
            {
                return;
            }
        }

        SWRVE.SendEvent("menu.enterSpaceBase", null);

        TransitionManager.Instance.transitionTo("BaseBuilding");
    }

    private void RetryCheckConnection()
    {
        StartCoroutine(RetryCheckConnectionRoutine());
    }

    IEnumerator RetryCheckConnectionRoutine()
    {
        // The retry waits 0.1 s of unscaled time, so it still runs when timeScale is 0, then
        // repeats the full check.
        yield return new WaitForSecondsRealtime(0.1f);
        startBaseBuildingMode();
    }

    private void clearNotifications()
    {
        // -1 marks that no completed-building notification is pending; data is saved only when
        // that value actually changes.
        if (GameData.Instance && GameData.Instance.GetBaseBuilderData().BuildingCompletedSlotIdForNotification >= 0)
        {
            GameData.Instance.GetBaseBuilderData().BuildingCompletedSlotIdForNotification = -1;
            GameData.Instance.savePlayerData();
        }

        // Hides the menu hint and lets the controller recompute its notification state.
        BaseControllerRef.MenuSpaceBaseNotificationHint.SetActive(false);
        BaseControllerRef.UpdateMenuNotification();
    }

    public void sendSWRVEEvent()
    {
        SWRVE.SendEvent("menu.clickSpaceBase", null);
    }

    public void ClaimResourcesClicked()
    {
        // Claims only when crystals are pending; the next refresh pass updates the display.
        if (BaseControllerRef.GetGrindedOffline(BuildingResourceType.RESOURCE_CRYSTAL) > 0)
        {
            BaseControllerRef.ClaimCurrentlyGrindedCrystals();
        }
    }
}
