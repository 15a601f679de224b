/*
 * Plays a scripted galaxy-map cutscene. Start slides the UI into view, pushes the listed objects
 * offscreen, and hides Xeldar beside chapter 3's planet. A coroutine timed to sounds then grows
 * Xeldar back into place and starts auto-scrolling. Each chapter change starts another scroll
 * until chapter 11. From then on, Xeldar flies toward the position for 62 while shrinking, and a
 * popup follows. Pressing OK on the popup records completion, saves, and returns to the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class XeldarGalaxyEscapeAnimation : MonoBehaviour
{
	public List<XeldarAnimatedObject> ObjectsHiddenOnStart;

	public RectTransform             HeaderRectTransform;
	public List<RectTransform>       ChapterContainersRects;
	public RectTransform             TopStripe;
	public RectTransform             BottomStripe;

	public GalaxyMapPanel GalaxyMapPanel;
	public ScrollRect     GalaxyScrollRect;
	public GameObject     Xeldar;
	public GameObject     XeldarEscapedPopup;
	
	private Vector3 initialXeldarPosition;
	private Vector3 initialXeldarScale;

	private void Start()
	{
		// Forces chapter 1 and disables the scroll rect so that only the scripted scroll moves the
		// map.
		GalaxyMapPanel.ChaptersScrollView.ForceSetCurrentChapter(1);
		GalaxyScrollRect.enabled = false;

		iTween.MoveTo(HeaderRectTransform.gameObject, iTween.Hash(
			"position", new Vector3(0.0f, HeaderRectTransform.localPosition.y, 0.0f),
			"easetype", iTween.EaseType.easeOutBack,
			"time", 1.0f,
			"delay", 0.6f,
			"islocal", true));

		for(int i = 0; i < ChapterContainersRects.Count; i++)
		{
			iTween.MoveTo(ChapterContainersRects[i].gameObject, iTween.Hash(
				"position", new Vector3(0.0f, ChapterContainersRects[i].localPosition.y, 0.0f),
				"easetype", iTween.EaseType.easeOutBack,
				"time", 1.0f,
				"delay", 0.5f,
				"islocal", true));
		}
		
		for(int i = 0; i < ObjectsHiddenOnStart.Count; i++)
		{
			// Each object moves 300 local units along its Direction. Start delays step by 0.05 s,
			// so the fifth object starts at 0.2 s.
			var targetPosition = ObjectsHiddenOnStart[i].Object.transform.localPosition + (Vector3)ObjectsHiddenOnStart[i].Direction * 300.0f;
			
			iTween.MoveTo(ObjectsHiddenOnStart[i].Object.gameObject, iTween.Hash(
				"position", targetPosition,
				"easetype", iTween.EaseType.easeInBack,
				"time", 1.0f,
				"delay", 0.05f * i,
				"islocal", true));
		}
		
		// The top stripe starts 100 units up and the bottom one 100 units down. Each bounces 100
		// units back toward the centre after 1.2 s.
		TopStripe.anchoredPosition = new Vector2(0, 100);
		BottomStripe.anchoredPosition = new Vector2(0, -100);
		
		iTween.MoveTo(TopStripe.gameObject, iTween.Hash(
			"position", TopStripe.localPosition + new Vector3(0, -100, 0),
			"easetype", iTween.EaseType.easeOutBounce,
			"time", 1.0f,
			"delay", 1.2f,
			"islocal", true));
		
		iTween.MoveTo(BottomStripe.gameObject, iTween.Hash(
			"position", BottomStripe.localPosition + new Vector3(0, 100, 0),
			"easetype", iTween.EaseType.easeOutBounce,
			"time", 1.0f,
			"delay", 1.2f,
			"islocal", true));

		GalaxyMapPanel.SetSimplifiedApperance();
		GalaxyMapPanel.ChaptersScrollView.SetScrollEaseParameters(0.5f, iTween.EaseType.linear);
		// This handler drives every later step of the cutscene.
		GalaxyMapPanel.ChaptersScrollView.ChapterChanged += chaptersScrollViewOnChapterChanged;

		StartCoroutine(animationCoroutine());
		
		// The placed position and scale are saved before they change, so the coroutine can tween
		// Xeldar back to them.
		initialXeldarPosition = Xeldar.transform.position;
		initialXeldarScale = Xeldar.transform.localScale;
		
		Xeldar.transform.localScale = Vector3.zero;

		Vector3 indexThreeChapterPosition = GalaxyMapPanel.ChaptersScrollView.Get3DPlanetPosition(3);
		// Placed one unit lower in x than chapter 3's planet, keeping its own z.
		Xeldar.transform.position = new Vector3(indexThreeChapterPosition.x - 1, indexThreeChapterPosition.y, Xeldar.transform.position.z);
		Xeldar.SetActive(false);
	}


	private void chaptersScrollViewOnChapterChanged(int chapterNumber)
	{
		GalaxyMapPanel.SetSimplifiedApperance();
		
		// Below 11, each arrival starts the next scroll, so the map steps chapter by chapter. From
		// 11 on, the escape plays instead.
		if(chapterNumber < 11)
		{
			GalaxyMapPanel.ChaptersScrollView.ForceStartScroll(1);
		}
		else
		{
			Vector3 lastChapterPosition = GalaxyMapPanel.ChaptersScrollView.Get3DPlanetPosition(62);
			// Keeps Xeldar's own z, so only x and y are tweened.
			lastChapterPosition = new Vector3(lastChapterPosition.x, lastChapterPosition.y, Xeldar.transform.position.z);

			iTween.MoveTo(Xeldar, iTween.Hash(
				"position", lastChapterPosition,
				"easetype", iTween.EaseType.easeInCubic,
				"time", 2.0f));
			
			iTween.ScaleTo(Xeldar, iTween.Hash(
				"scale", Vector3.zero,
				"time", 2.0f,
				"easetype", iTween.EaseType.easeInCubic,
				"islocal", true));
			
			StartCoroutine(escapePopupCoroutine());
		}

		// Disabled again after every change so that dragging stays off.
		GalaxyScrollRect.enabled = false;
	}

	private IEnumerator escapePopupCoroutine()
	{
		AudioManager.Instance.playSound(SoundIds.SOUND_TUTORIAL_XELDAR_PRE_POPUP);
		// Matches the 2 s fly-away tweens, so the popup appears once Xeldar has shrunk to nothing.
		yield return new WaitForSeconds(2.0f);
		
		AudioManager.Instance.stopSoundLoop(SoundIds.SOUND_TUTORIAL_XELDAR_FLIGHT);

		AudioManager.Instance.playSound(SoundIds.SOUND_TUTORIAL_XELDAR_POPUP);
		XeldarEscapedPopup.SetActive(true);
	}

	private IEnumerator animationCoroutine()
	{
		AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_INTRO_RUMBLE);
		yield return new WaitForSeconds(1.5f);
		
		AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_INTRO_IMPACT);
		yield return new WaitForSeconds(0.5f);
		
		Xeldar.SetActive(true);
		
		iTween.MoveTo(Xeldar, iTween.Hash(
			"position", initialXeldarPosition,
			"easetype", iTween.EaseType.easeInCubic,
			"time", 2.0f));

		iTween.ScaleTo(Xeldar, iTween.Hash(
			"scale", initialXeldarScale,
			"time", 2.0f,
			"easetype", iTween.EaseType.easeInCubic,
			"islocal", true));

		// Timing: 1.5 s plus 0.5 s of intro, a 2 s grow with the laugh at 1.9 s, then 2.6 s more.
		// Scrolling therefore starts 6.5 s after Start.
		yield return new WaitForSeconds(1.9f);

		AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_INTRO_LAUGHTER);

		yield return new WaitForSeconds(2.6f);

		GalaxyMapPanel.ChaptersScrollView.ForceStartScroll(1);

		// This loop keeps playing until escapePopupCoroutine stops it.
		AudioManager.Instance.playSoundLoop(SoundIds.SOUND_TUTORIAL_XELDAR_FLIGHT);
	}

	public void EscapePopupOkClicked()
	{
		// The completion flag is saved before the scene changes.
		GameData.Instance.tutorialXeldarEscapedCompleted = true;
		GameData.Instance.savePlayerData();

		TransitionManager.Instance.transitionTo("MainMenu");
	}
}
