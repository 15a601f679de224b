/*
 * Shows a message naming the player's current mission, keeps it at full alpha for two seconds,
 * then fades it over half a second and deactivates it. Calling Show again restarts the fade, and a
 * message that is already visible also gets a short downward punch.
 */
using UnityEngine;
using UnityEngine.UI;

public class NextPlanetToPlayHint : MonoBehaviour
{
	public Text HintText;
	public CanvasGroup CanvasGroup;

	public void Show()
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		// The punch only plays when the message is already visible; the fade below restarts in
		// both cases.
		if (gameObject.activeSelf)
		{
			iTween.PunchPosition(gameObject, iTween.Hash(new object[]
			{
				"amount",
				new Vector3(0f, -1f, 0f),
				"time",
				0.5f,
				"delay",
				0.1f
			}));
		}
		HintText.text = string.Format(Localizer.text("YOUR_CURRENT_MISSION_IS_ON_PLANET"), campaign.GetPlayerCurrentMissionNumber());
		gameObject.SetActive(true);
		CanvasGroup.alpha = 1f;
		// Stops only value tweens, so the punch keeps playing while the fade starts again from
		// alpha 1.
		iTween.Stop(gameObject, "value");
		iTween.ValueTo(gameObject, iTween.Hash(new object[]
		{
			"from",
			1f,
			"to",
			0f,
			"time",
			0.5f,
			"delay",
			2f,
			"easeType",
			iTween.EaseType.easeInOutSine,
			"onupdate",
			"updateAlpha",
			"oncomplete",
			"animFinished"
		}));
		AudioManager.Instance.playSound(SoundIds.SOUND_NOT_ENOUGH_CURRENCY);
	}

	protected void OnDisable()
	{
		// Any running fade or punch is cancelled when the object is disabled.
		iTween.Stop(gameObject);
		gameObject.SetActive(false);
	}

	private void updateAlpha(float value)
	{
		CanvasGroup.alpha = value;
	}

	private void animFinished()
	{
		gameObject.SetActive(false);
	}
}
