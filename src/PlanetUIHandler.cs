/*
 * Sets up one planet on the map for a mission: its mesh and material, number text, boss icons,
 * glow, stars, spin, size and depth, plus events when it is tapped. Both materials are loaded once
 * into static fields shared by every instance. Random values are seeded from the mission number,
 * so a planet gets the same spin and size each time SetMission runs. PlanetButtonPressed uses the
 * mission cached by SetMission and raises PlanetSelected for available levels, or
 * UnavailablePlanetSelected for locked ones in the player's current chapter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlanetUIHandler : MonoBehaviour
{
	public Text PlanetNumberText;

	public List<PlanetMesh> PlanetMeshes;

	public GameObject PlanetMeshContainer;

	public GameObject IconBoss;

	public GameObject IconXeldar;

	public GameObject AvailableGlow;

	public GameObject StarsContainer;

	public List<MissionStarUIHandler> MissionStars;

	public CFX2_AutoRotate PlanetRotator;

	public Button PlanetSelectButton;

	private Mission currentMission;

	private int currentMissionNumber;

	private BossFightConfig currentBossFightConfig;

	/// <summary>
	/// Static and shared; the first Awake loads both materials, and only the gray one is checked
	/// for null.
	/// </summary>
	private static Material grayedOutMaterial;

	private static Material colorMaterial;

	public event Action<Mission, int, BossFightConfig> PlanetSelected;

	public event Action UnavailablePlanetSelected;

	protected virtual void Awake()
	{
		if (PlanetUIHandler.grayedOutMaterial == null)
		{
			PlanetUIHandler.grayedOutMaterial = (Resources.Load("Materials/GrayMaterialForUI") as Material);
			PlanetUIHandler.colorMaterial = (Resources.Load("Materials/PlayerMaterialForUI") as Material);
		}
	}

	public void SetMission(Mission mission, int missionNumber, BossFightConfig bossFightConfig)
	{
		this.currentMission = mission;
		this.currentMissionNumber = missionNumber;
		this.currentBossFightConfig = bossFightConfig;
        GalaxyCampaign campaign = GameData.Instance.getCampaign();
		bool discovered = campaign.IsMissionDiscovered(missionNumber);
		bool available = this.isMissionAvailable();
		// Seeding with missionNumber × 12345 (mission 3 gives 37035) makes the draws below
		// repeatable per mission; it also resets Unity's global random state for any later caller.
		UnityEngine.Random.InitState(missionNumber * 12345);
		for (int i = 0; i < this.PlanetMeshes.Count; i++)
		{
			PlanetMesh planetMesh = this.PlanetMeshes[i];
			bool isMatchingType = planetMesh.PlanetType == mission.PlanetType;
			this.PlanetMeshes[i].Mesh.gameObject.SetActive(isMatchingType);
			if (isMatchingType)
			{
				PlanetMesh selectedMesh = this.PlanetMeshes[i];
				// Locked missions get the gray material, available ones the color material.
				selectedMesh.Mesh.material = ((!available) ? PlanetUIHandler.grayedOutMaterial : PlanetUIHandler.colorMaterial);
			}
		}
		PlanetNumberText.gameObject.SetActive(discovered);
		if (discovered)
		{
			this.PlanetNumberText.text = this.currentMissionNumber.ToString();
		}
		bool isXeldarFight = GameData.Instance.getCampaign().IsXeldarFightMission(missionNumber);
		// A Xeldar fight shows its own icon instead of the generic boss icon, and neither appears
		// on an undiscovered planet.
		IconBoss.SetActive(mission.IsBossFight() && !isXeldarFight && discovered);
		IconXeldar.SetActive(isXeldarFight && discovered);
		AvailableGlow.SetActive(available);
		// x and z get a magnitude from 0 to 10 with a sign from a second draw; y always lies
		// between -40 and -15, so every planet turns the same way around y.
		float x = UnityEngine.Random.Range(-10f, 0f) * Mathf.Sign(UnityEngine.Random.Range(float.MinValue, float.MaxValue));
		float y = UnityEngine.Random.Range(-40f, -15f);
		float z = UnityEngine.Random.Range(-10f, 0f) * Mathf.Sign(UnityEngine.Random.Range(float.MinValue, float.MaxValue));
		Vector3 rotationSpeed = new Vector3(x, y, z);
		if (!available)
		{
			// Locked planets spin at a quarter of the speed.
			rotationSpeed *= 0.25f;
		}
		this.PlanetRotator.speed = rotationSpeed;
		// Scale falls between 8 and 13 and is also fixed by the seed.
		this.PlanetMeshContainer.transform.localScale = Vector3.one * UnityEngine.Random.Range(8f, 13f);
		if (available)
		{
            this.PlanetNumberText.color = Color.white;
		}
		else
		{
			this.PlanetNumberText.color = new Color(0.25f, 0.25f, 0.25f);
		}
		for (int j = 0; j < this.MissionStars.Count; j++)
		{
			this.MissionStars[j].SetStarState(missionNumber);
		}
		bool isCurrentMission = campaign.GetPlayerCurrentMissionNumber() == missionNumber;
		// Puts the player's current mission at a different depth from the rest: z 300 instead of
		// 500.
		this.PlanetMeshContainer.transform.localPosition = new Vector3(0f, 0f, (!isCurrentMission) ? 500f : 300f);
	}

	private bool isMissionAvailable()
	{
		return GameData.Instance.isLevelAvailable(this.currentMissionNumber - 1);
	}

	/// <summary>
	/// True when this mission is in the same chapter as the player's current mission.
	/// </summary>
	private bool isMissionInNewestChapter()
	{
        GalaxyCampaign campaign = GameData.Instance.getCampaign();
		int playerCurrentMissionNumber = campaign.GetPlayerCurrentMissionNumber();
		int playerChapterNumber = campaign.GetMissionChapterNumber(playerCurrentMissionNumber);
		int missionChapterNumber = campaign.GetMissionChapterNumber(this.currentMissionNumber);
		return playerChapterNumber == missionChapterNumber;
	}

	public void PlanetButtonPressed()
	{
		if (this.isMissionAvailable())
		{
			if (this.PlanetSelected != null)
			{
				this.PlanetSelected(this.currentMission, this.currentMissionNumber, this.currentBossFightConfig);
			}
		}
		else if (this.isMissionInNewestChapter() && this.UnavailablePlanetSelected != null)
		{
			this.UnavailablePlanetSelected();
		}
	}

	/// <summary>
	/// Removes all UI and gives every mesh in the list the color material, whether or not the level
	/// is available.
	/// </summary>
	public void SetSimplifiedApperance()
	{
		this.PlanetNumberText.gameObject.SetActive(false);
		this.StarsContainer.SetActive(false);
		this.AvailableGlow.SetActive(false);
		this.IconBoss.SetActive(false);
		this.IconXeldar.SetActive(false);
		this.PlanetSelectButton.gameObject.SetActive(false);
		for (int i = 0; i < this.PlanetMeshes.Count; i++)
		{
			this.PlanetMeshes[i].Mesh.material = PlanetUIHandler.colorMaterial;
		}
	}
}
