/*
 * Objective popup for base building that plays its configured sound and turns on an optional
 * particle object each time it is enabled, and fills its title and objective texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseBuildingObjectivePopup : ObjectivePopup
{
	public Text PanelTitle;

	public Image Underline;

	public Image UnderlineFat;

	public Image PaneLeft;

	public Image PaneRight;

	public GameObject ParticlesToEnableOnStart;

	/// <summary>
	/// This override has an empty body, so the base class's Awake does not run.
	/// </summary>
	public override void Awake()
	{
	}

	private void OnEnable()
	{
		if (soundToPlay != SoundIds.SOUND_NONE)
		{
			AudioManager.Instance.playSound(soundToPlay);
		}
		if (ParticlesToEnableOnStart != null)
		{
			ParticlesToEnableOnStart.SetActive(value: true);
		}
	}

	public void SetPopupContents(string Title, string ObjectiveName)
	{
		if (PanelTitle != null)
		{
			PanelTitle.text = Title;
		}
		if (objectiveName != null)
		{
			objectiveName.text = ObjectiveName;
		}
	}
}
