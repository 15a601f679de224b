/*
 * Popup that presents one mission before play. SetMission caches the mission, its number and its
 * optional boss config, and fills the header, stars, 3D previews and hint text. The play button
 * later uses those cached values to set up the session and load the Game scene. While the popup is
 * enabled after the tutorial, the Android back button closes it, and the play sprite keeps
 * pulsing. Starting play first checks that no transition is running, then checks the connection,
 * with a retry popup, or else checks the menu state manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlanetDetailsPopup : MonoBehaviour
{
	public Text HeaderText;

	public List<MissionStarUIHandler> MissionStars;

	public PlanetDetails3DPreview PlanetDetails3DPreview;

	public Hints3DPreview Hints3DPreview;

	public MenuStateManager MenuStateManager;

	public CheckInternetConnection CheckInternetConnection;

	public Text HintHeaderText;

	public Text HintDescriptionText;

	public GameObject PlayButtonSprite;

	/// <summary>
	/// SetMission must run before play is pressed, because these cached values feed the session
	/// setup in tryToTransitionToGame.
	/// </summary>
	private Mission currentMission;

	private int currentMissionNumber;

	private BossFightConfig currentBossFightConfig;

	private void OnEnable()
	{
		// The back-button handler is set only after the tutorial, and OnDisable clears it under
		// the same check, so the two stay paired.
		if (GameData.Instance.isTutorialCompleted())
		{
			AndroidBackButtonManager.Instance.SetAndroidBackButton(new Action(this.ButtonClosePopupPressed));
		}
		GameObject playButtonSprite = this.PlayButtonSprite;
        Hashtable iTweenArgs = new Hashtable {
            { "scale", new Vector3(0.95f, 0.95f, 0.95f) },
            { "time", 0.4f },
            { "islocal", true },
            { "easetype", iTween.EaseType.easeInOutCubic },
            { "looptype", iTween.LoopType.pingPong }
        };
        // Ping-pong loop that scales the play sprite toward 0.95 and back in 0.4 s steps for as
        // long as the tween runs.
        iTween.ScaleTo(playButtonSprite, iTweenArgs);
	}

	private void OnDisable()
	{
		if (GameData.Instance.isTutorialCompleted())
		{
			AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
		}
	}

	public void SetMission(Mission mission, int missionNumber, BossFightConfig bossFightConfig)
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		currentMission = mission;
		currentMissionNumber = missionNumber;
		currentBossFightConfig = bossFightConfig;
		// A named planet has its name passed through ChinesizaitonPlanetName; an unnamed one gets
		// a name generated from the mission number.
		string planetName = (!string.IsNullOrEmpty(mission.PlanetName)) ? this.ChinesizaitonPlanetName(mission.PlanetName) : campaign.RandomPlanetNamesGenerator.GetRandomName(missionNumber);
		// Produces text such as "<MENU_PLANET> 7: <name>", with the prefix from the localizer.
		HeaderText.text = Localizer.text("MENU_PLANET") + " " + missionNumber + ": " + planetName;
		// Stars are filled only when conditions exist, and the loop runs over MissionStars, so the
		// condition list needs at least as many entries as there are star handlers.
		if (mission.starConditionsList != null && mission.starConditionsList.Count > 0)
		{
			for (int i = 0; i < MissionStars.Count; i++)
			{
				MissionStars[i].SetStarCondition(mission.starConditionsList[i], missionNumber);
			}
		}
		PlanetDetails3DPreview.SetMission(mission);
		string hintId = mission.HintId;
		if (string.IsNullOrEmpty(hintId))
		{
			// A mission without its own hint id draws one from the campaign, chosen by mission
			// number.
			hintId = GameData.Instance.getCampaign().GetRandomMissionHint(missionNumber);
		}
		// A boss config overrides the hint id inside Hints3DPreview, so the preview shows the
		// enemy type while the text below shows the boss name.
		Hints3DPreview.SetMission(bossFightConfig, hintId);
		if (bossFightConfig != null)
		{
			HintHeaderText.text = Localizer.text("BOSS_FIGHT");
			HintDescriptionText.text = campaign.GetBossName(missionNumber, true);
		}
		else
		{
			HintHeaderText.text = Localizer.text("HINT");
			// The hint id is also the localization key for the hint text.
			HintDescriptionText.text = Localizer.text(hintId);
		}
	}

	public void ButtonClosePopupPressed()
	{
		// Deactivating runs OnDisable, which releases the back-button handler once the tutorial is
		// done.
		gameObject.SetActive(false);
	}

	public void ButtonPlayPressed()
	{
		this.tryToTransitionToGame();
	}

	private void tryToTransitionToGame()
	{
		// Presses during a running scene transition are ignored, so a double tap cannot start two
		// sessions.
		if (TransitionManager.Instance.isTransitioning())
		{
			return;
		}
		// Offline after the tutorial, play waits for the retry callback if the popup is shown, and
		// goes on without the menu-state check if showPopup returns false. Online, or during the
		// tutorial, CheckSwimErrors must pass instead.
		if (!InternetConnectionManager.Instance.isConnected() && GameData.Instance.isTutorialCompleted())
		{
			if (this.CheckInternetConnection.showPopup(new Action(this.retryCheckConnection)))
			{
				return;
			}
		}
		else if (!this.MenuStateManager.CheckSwimErrors())
		{
			return;
		}
		AudioManager.Instance.playSound(SoundIds.SOUND_BUTTONS);
		GameData.Instance.ResetFailureCountInCurrentMission();
		// Mission numbers are one-based and level data is zero-based, so mission 5 uses level
		// index 4.
		int levelIndex = currentMissionNumber - 1;
		GameData.Instance.setSessionDataForLevel(levelIndex, currentMission, currentBossFightConfig);
		bool levelCompleted = GameData.Instance.isLevelCompleted(levelIndex);
		Debug.Log("jdoe--PlanetDetailsPopup--开始游戏关卡：" + levelIndex);
		// Turns the session's zero-based level back into a one-based mission number.
		GameData.Instance.LastMissionNumberPlayedThisSession = GameData.Instance.getSessionLevel() + 1;
		// Records whether this run replays a level the player has already completed.
		GameData.Instance.setIsPlayingPreviousCompletedLevel(levelCompleted);
		// The transition is only requested here; the counters, Swrve events and save below still
		// run in this same call.
		TransitionManager.Instance.transitionTo("Game");
		GameData.Instance.setTotalMissionNo();
		SWRVE.SendEvent("mission.playbutton", null);
		SWRVE.SendUserAttributes(false);
		GameData.Instance.savePlayerData();
	}

	private void retryCheckConnection()
	{
		// Retry callback from the connection popup; it runs the whole play check again.
		base.StartCoroutine(this.retryCheckConnectionCoroutine());
	}

	private IEnumerator retryCheckConnectionCoroutine()
	{
		// A realtime wait, so the 0.1 s delay still passes while timeScale is zero.
		yield return new WaitForSecondsRealtime(0.1f);
		this.tryToTransitionToGame();
		yield break;
	}

	/// <summary>
	/// Maps each known planet name to a fixed localized display string by exact, case-sensitive
	/// comparison. Any other name, including a known one with different casing or spacing (such as
	/// "Shen Kuo"), is returned unchanged.
	/// </summary>
	private string ChinesizaitonPlanetName(string name)
	{
		if (name.Equals("Elara")) {
			name = "木卫七";
		}else if (name.Equals("Navia"))
		{
			name = "纳维亚";
		}
        else if (name.Equals("Kiviuq"))
        {
            name = "土卫二十四";
        }
        else if (name.Equals("Hevelius"))
        {
            name = "赫维留";
        }
        else if (name.Equals("Copernicus"))
        {
            name = "哥白尼";
        }
        else if (name.Equals("Galileo"))
        {
            name = "伽利略";
        }
        else if (name.Equals("Ptolemeaus"))
        {
            name = "托勒密";
        }
        else if (name.Equals("Kepler"))
        {
            name = "开普勒";
        }
        else if (name.Equals("Newton"))
        {
            name = "牛顿";
        }
        else if (name.Equals("Aoede"))
        {
            name = "木卫四十一";
        }
        else if (name.Equals("Jarilo"))
        {
            name = "亚利洛";
        }
        else if (name.Equals("Ansari"))
        {
            name = "安萨里";
        }
        else if (name.Equals("Nafis"))
        {
            name = "纳菲斯";
        }
        else if (name.Equals("Shatir"))
        {
            name = "沙蒂尔";
        }
        else if (name.Equals("Athari"))
        {
            name = "雅达利";
        }
        else if (name.Equals("Chongzhi"))
        {
            name = "冲之";
        }
        else if (name.Equals("Zacuto"))
        {
            name = "天课";
        }
        else if (name.Equals("Wolszczan"))
        {
            name = "沃尔兹森";
        }
        else if (name.Equals("Jenkins"))
        {
            name = "詹金斯";
        }
        else if (name.Equals("Perun"))
        {
            name = "佩伦";
        }
        else if (name.Equals("Mokosh"))
        {
            name = "曼科斯";
        }
        else if (name.Equals("Gauss"))
        {
            name = "高斯";
        }
        else if (name.Equals("Flamsteed"))
        {
            name = "弗兰斯蒂德";
        }
        else if (name.Equals("Dunlop"))
        {
            name = "邓洛普";
        }
        else if (name.Equals("Coggia"))
        {
            name = "克戈亚";
        }
        else if (name.Equals("Zorica"))
        {
            name = "左瑞卡";
        }
        else if (name.Equals("Danica"))
        {
            name = "丹尼卡";
        }
        else if (name.Equals("Kupala"))
        {
            name = "卡帕拉";
        }
        else if (name.Equals("Kempf"))
        {
            name = "肯普夫";
        }
        else if (name.Equals("Kidinnu"))
        {
            name = "基丁努";
        }
        else if (name.Equals("Palisa"))
        {
            name = "帕丽莎";
        }
        else if (name.Equals("Shen Kuo"))
        {
            name = "沈括";
        }
        else if (name.Equals("Ulloa"))
        {
            name = "洛亚";
        }
        else if (name.Equals("Geller"))
        {
            name = "勒尔";
        }
        else if (name.Equals("Svantevit"))
        {
            name = "萨泰里";
        }
        else if (name.Equals("Chernobog"))
        {
            name = "切尔诺伯格";
        }
        else if (name.Equals("Callous"))
        {
            name = "凯乐斯";
        }
        else if (name.Equals("Sinziana"))
        {
            name = "辛扎纳";
        }
        else if (name.Equals("Bromberg"))
        {
            name = "布朗伯格";
        }
        else if (name.Equals("Uban"))
        {
            name = "乌班";
        }
        else if (name.Equals("Oltarus"))
        {
            name = "奥特斯";
        }
        else if (name.Equals("Kappa"))
        {
            name = "卡帕";
        }
        else if (name.Equals("Fox"))
        {
            name = "福克斯";
        }
        else if (name.Equals("Molyneux"))
        {
            name = "慕尼丽丝";
        }
        else if (name.Equals("Schweizer"))
        {
            name = "施韦策尔";
        }
        else if (name.Equals("Averroes"))
        {
            name = "阿威罗伊";
        }
        else if (name.Equals("Chernykh"))
        {
            name = "切尔内赫";
        }
        else if (name.Equals("Eudoxus"))
        {
            name = "欧多克斯";
        }
        else if (name.Equals("Cruls"))
        {
            name = "科瑞恩";
        }
        else if (name.Equals("Adams"))
        {
            name = "阿达姆";
        }
        else if (name.Equals("Tebutt"))
        {
            name = "特布特";
        }
        else if (name.Equals("Uto"))
        {
            name = "乌托尔";
        }
        else if (name.Equals("Johri"))
        {
            name = "约里";
        }
        else if (name.Equals("Kapteyn"))
        {
            name = "卡普坦";
        }
        else if (name.Equals("Sreca"))
        {
            name = "斯热卡";
        }
        else if (name.Equals("Vaucoleurs"))
        {
            name = "沃德威尔";
        }
        else if (name.Equals("Yuzhe"))
        {
            name = "雨泽";
        }
        else if (name.Equals("Brashear"))
        {
            name = "布拉希尔";
        }
        else if (name.Equals("Void"))
        {
            name = "沃一德";
        }
        else if (name.Equals("Pollux"))
        {
            name = "波利克斯";
        }
        else if (name.Equals("Kastor"))
        {
            name = "卡斯托尔";
        }
        else if (name.Equals("Xeldaria"))
        {
            name = "塞尔达里亚";
        }
		return name;
	}
}
