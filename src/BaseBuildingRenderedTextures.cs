/*
 * Renders an icon for each active building type into RenderTextures at runtime and hands them out
 * by type and level. Start collects the enabled building types from BaseBuildingConfig. Loading
 * the "Game" scene releases and drops the textures; loading any other scene asks for generation.
 * Update keeps retrying GenerateIcons until a camera object named "BuildingsRenderToTexture"
 * exists. For each prefab, its two levels are instantiated under that camera with an override
 * material, their health bar and combat components are removed or disabled, and each is rendered
 * once into a new texture and then destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Resources paths for two visual levels of one building. An override left at Vector3.zero means
/// the shared RenderObjectPosition value is used instead.
/// </summary>
[Serializable]
public class BuildingPrefab
{
	public BaseBuildingType BuildingType;
	public string BuildingPrefabLevel1Path;
	public Vector3 BuildingPrefabLevel1PositionOverride = Vector3.zero;
	public Vector3 BuildingPrefabLevel1RotationOverride = Vector3.zero;
	public Vector3 BuildingPrefabLevel1ScaleOverride = Vector3.zero;
	public string BuildingPrefabLevel2Path;
	public Vector3 BuildingPrefabLevel2PositionOverride = Vector3.zero;
	public Vector3 BuildingPrefabLevel2RotationOverride = Vector3.zero;
	public Vector3 BuildingPrefabLevel2ScaleOverride = Vector3.zero;
}

[Serializable]
public struct BuildingRenderedTexture
{
	/// <summary>
	/// An icon stays null when the matching prefab path is empty.
	/// </summary>
	public BaseBuildingType BuildingType;
	public RenderTexture BuildingIconLevel1;
	public RenderTexture BuildingIconLevel2;
}

public class BaseBuildingRenderedTextures : MonoBehaviour
{
	private static BaseBuildingRenderedTextures instance;
	private bool GenerateWhenPossible;
	public List<BuildingRenderedTexture> BuildingsIconTextures = new List<BuildingRenderedTexture>();
	private GameObject RenderCamera;
	public PositionRotationAndScale RenderCameraPosition;
	public PositionRotationAndScale RenderObjectPosition;
	public Material ObjectOverrideMaterial;
	public BuildingPrefab[] ListOfPrefabsToGenerateIconsFrom;
	public List<BaseBuildingType> ActiveBuildingTypes;

    public static BaseBuildingRenderedTextures Instance => instance;

    private void Awake()
    {
        // A duplicate instance destroys its whole GameObject and the first instance stays.
        if (instance != null && instance != this)
        {
            UnityEngine.Object.Destroy(this.gameObject);
        }
        else
        {
            instance = this;
        }
    }

	void Start()
	{
		// The list is rebuilt with distinct types, skipping disabled entries and INVALID.
		// GenerateIcons only renders prefabs whose type appears here.
		ActiveBuildingTypes.Clear();
		foreach(BuildingConfig BuildingInstance in BaseBuildingConfig.Instance.BuildingsConfiguration)
		{
			if(BuildingInstance.Enabled && BuildingInstance.Type != BaseBuildingType.INVALID && !ActiveBuildingTypes.Contains(BuildingInstance.Type))
			{
				ActiveBuildingTypes.Add(BuildingInstance.Type);
			}
		}
    }

	private void OnEnable()
	{
		// The subscription is made in OnEnable and removed only at application quit.
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	private void OnApplicationQuit()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	void OnSceneLoaded(Scene CurrentScene, LoadSceneMode mode)
	{
		// Clearing the list here is what allows regeneration, because GenerateIcons does nothing
		// while the list holds entries.
		if (CurrentScene.name.Equals("Game", StringComparison.CurrentCultureIgnoreCase))
		{
			foreach (BuildingRenderedTexture OldTexture in BuildingsIconTextures)
			{
				if (OldTexture.BuildingIconLevel1 != null)
				{
					OldTexture.BuildingIconLevel1.Release();
				}

				if (OldTexture.BuildingIconLevel2 != null)
				{
					OldTexture.BuildingIconLevel2.Release();
				}
			}

			BuildingsIconTextures = new List<BuildingRenderedTexture>();
		}
		else
		{
			GenerateWhenPossible = true;
		}
	}

	void Update()
	{
		if (GenerateWhenPossible)
		{
			GenerateIcons();
		}
	}

	void GenerateIcons()
	{
		// The flag stays set while the camera is missing, so the next frame retries. It is cleared
		// before rendering so the icons are built in a single pass.
		if (BuildingsIconTextures.Count == 0 && ListOfPrefabsToGenerateIconsFrom.Length > 0 && GenerateWhenPossible)
		{
			if (RenderCamera == null)
			{
				RenderCamera = GameObject.Find("BuildingsRenderToTexture");
			}

			if (RenderCamera == null)
			{
				return;
			}

			GenerateWhenPossible = false;
			// The camera is disabled so it only renders on the explicit Render call below.
			RenderCamera.GetComponent<Camera>().enabled = false;
			RenderCamera.transform.position = RenderCameraPosition.Position;
			RenderCamera.transform.localEulerAngles = RenderCameraPosition.Rotation;
			RenderCamera.transform.localScale = RenderCameraPosition.Scale;

			foreach (BuildingPrefab BuildingInstance in ListOfPrefabsToGenerateIconsFrom)
			{
				if (ActiveBuildingTypes.Contains(BuildingInstance.BuildingType))
				{
					BuildingRenderedTexture TextureToAdd = new BuildingRenderedTexture();
					TextureToAdd.BuildingType = BuildingInstance.BuildingType;

					string PrefabToUse = null;
					Vector3 PositionOverride = Vector3.zero;
					Vector3 RotationOverride = Vector3.zero;
					Vector3 ScaleOverride = Vector3.zero;

					// Pass 0 handles level 1 and pass 1 handles level 2. An empty path skips that
					// level.
					for (int Index = 0; Index < 2; Index++)
					{
						if (Index == 0)
						{
							PrefabToUse = BuildingInstance.BuildingPrefabLevel1Path;
							PositionOverride = BuildingInstance.BuildingPrefabLevel1PositionOverride;
							RotationOverride = BuildingInstance.BuildingPrefabLevel1RotationOverride;
							ScaleOverride = BuildingInstance.BuildingPrefabLevel1ScaleOverride;
						}

						if (Index == 1)
						{
							PrefabToUse = BuildingInstance.BuildingPrefabLevel2Path;
							PositionOverride = BuildingInstance.BuildingPrefabLevel2PositionOverride;
							RotationOverride = BuildingInstance.BuildingPrefabLevel2RotationOverride;
							ScaleOverride = BuildingInstance.BuildingPrefabLevel2ScaleOverride;
						}

						if (!string.IsNullOrEmpty(PrefabToUse))
						{
							GameObject BuildingTemplate = (GameObject)Instantiate(Resources.Load(PrefabToUse));
							BuildingTemplate.gameObject.transform.SetParent(RenderCamera.transform);
							BuildingTemplate.gameObject.transform.localPosition = RenderObjectPosition.Position;

							if (PositionOverride != Vector3.zero)
							{
								BuildingTemplate.gameObject.transform.localPosition = PositionOverride;
							}

							BuildingTemplate.gameObject.transform.localEulerAngles = RenderObjectPosition.Rotation;

							if (RotationOverride != Vector3.zero)
							{
								BuildingTemplate.gameObject.transform.localEulerAngles = RotationOverride;
							}

							BuildingTemplate.gameObject.transform.localScale = RenderObjectPosition.Scale;

							if (ScaleOverride != Vector3.zero)
							{
								BuildingTemplate.gameObject.transform.localScale = ScaleOverride;
							}

							MeshRenderer ObjectRenderer = null;
							SkinnedMeshRenderer SkinnedObjectRenderer = null;

							// Drones use the MeshRenderer on the root; every other type uses the
							// first SkinnedMeshRenderer found among its children.
							if (BuildingInstance.BuildingType == BaseBuildingType.BUILDING_DRONE)
							{
								ObjectRenderer = BuildingTemplate.gameObject.GetComponent<MeshRenderer>();
								ObjectRenderer.material = ObjectOverrideMaterial;
							}
							else
							{
								SkinnedObjectRenderer = BuildingTemplate.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
								SkinnedObjectRenderer.material = ObjectOverrideMaterial;
							}

							HealthHandler InstanceHealthHandler = BuildingTemplate.gameObject.GetComponentInChildren<HealthHandler>();
							if (InstanceHealthHandler != null)
							{
								InstanceHealthHandler.enabled = false;
							}

							if (BuildingInstance.BuildingType == BaseBuildingType.BUILDING_DEFENCE_A)
							{
								TurretShootingHandler TurretHandler = BuildingTemplate.gameObject.GetComponentInChildren<TurretShootingHandler>();
								TurretAI TurretAIHanlder = BuildingTemplate.gameObject.GetComponentInChildren<TurretAI>();

								if (TurretHandler != null && TurretAIHanlder != null)
								{
									TurretHandler.enabled = false;
									TurretAIHanlder.enabled = false;
								}
							}

							// DestroyImmediate removes the health bar before the Render call in
							// this same frame; Destroy would only take effect after the frame
							// ends.
							foreach (Transform child in BuildingTemplate.gameObject.transform)
							{
								if (child.gameObject.name.Equals("EnemyHealthBarPrefab"))
								{
									DestroyImmediate(child.gameObject);
								}
							}

							// Quality level 0 uses 256×256 icons; other levels use 512×512.
							int TargetTextureResolution = 512;

							if (QualityManager.GetSelectedQuality() == 0)
							{
								TargetTextureResolution = 256;
							}

							// ARGB32 is used when the device cannot render to ARGB1555.
							RenderTextureFormat format = RenderTextureFormat.ARGB1555;

							if (!SystemInfo.SupportsRenderTextureFormat(format))
							{
								format = RenderTextureFormat.ARGB32;
							}

							// The texture has a 16-bit depth buffer and 2x MSAA. It is rendered
							// once and kept as the icon; the camera's targetTexture still points
							// at the last one.
							RenderTexture TemporalRenderTexture = new RenderTexture(TargetTextureResolution, TargetTextureResolution, 16, format);
							TemporalRenderTexture.antiAliasing = 2;
							TemporalRenderTexture.Create();
							RenderCamera.GetComponent<Camera>().targetTexture = TemporalRenderTexture;
							RenderCamera.GetComponent<Camera>().Render();

							if (Index == 0)
							{
								TextureToAdd.BuildingIconLevel1 = TemporalRenderTexture;
							}

							if (Index == 1)
							{
								TextureToAdd.BuildingIconLevel2 = TemporalRenderTexture;
							}

							// The template is removed at once so the next level's template renders
							// alone under the camera.
							DestroyImmediate(BuildingTemplate.gameObject);
						}
					}

					BuildingsIconTextures.Add(TextureToAdd);
				}
			}
		}
	}

	/// <summary>
	/// Returns the first entry matching the type. Levels 1–3 map to the level-1 icon and 4–6 to the
	/// level-2 icon, so level 5 returns BuildingIconLevel2. The result is null when no icons exist,
	/// the type is absent, or the level falls outside 1–6.
	/// </summary>
	public RenderTexture GetBuildingIconTexture(BaseBuildingType BuildingType, int Level)
	{
		if (BuildingsIconTextures.Count == 0)
		{
			return null;
		}

		RenderTexture OutTexture = null;

		foreach (BuildingRenderedTexture BuildingRenderedTextureInstance in BuildingsIconTextures)
		{
			if (BuildingRenderedTextureInstance.BuildingType == BuildingType)
			{
				switch (Level)
				{
					case 1:
					case 2:
					case 3:
						OutTexture = BuildingRenderedTextureInstance.BuildingIconLevel1;
						break;
					case 4:
					case 5:
					case 6:
						OutTexture = BuildingRenderedTextureInstance.BuildingIconLevel2;
						break;
				}
				return OutTexture;
			}
		}
		return OutTexture;
	}
}
