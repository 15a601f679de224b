/*
 * Animates a session's experience gain onto a level bar. SetLevelInformationBeforeAddXP must
 * supply the starting level and leftover XP before the object is enabled. OnEnable computes the
 * total gain and, after EnabledDelay, has iTween count a "+N" label while Update eases the bar
 * toward the total. A looping tick sound plays while it counts. Level, remainder and fill all come
 * from GameData, using the start values plus the XP shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class XpLevelProgressHandler : MonoBehaviour
{
	public Canvas parentCanvas;
	public Image levelFillImage;
	public Image progressIndicator;

	public Text playerXpText;
	public Text currentLevelText;
	public Text nextLevelText;

	[Tooltip("Can Be null")]
	public Text XpTextToUpdate;

	public float ProgressAnimationTime = 1.5f;
	public float EnabledDelay = 1.8f;

	private AudioSource _expLoopSound;
	private int _visualLevel;
	private float _visualXpCounter;
	private float _visualXpTarget;
	private int prevLevel;
	private int prevXpRest;
	private float _xpMultiplierForEnemies = 1f;
	private float _xpMultiplierForObjectives = 1f;
	private bool Started;

	private void Awake()
	{
		if (GameData.Instance.isLiveEventSession())
		{
			_xpMultiplierForEnemies = GameData.Instance.getSessionLiveEvent().xpMultiplierForEnemies;
		}
		else
		{
			_xpMultiplierForEnemies = SWRVE.GetResourceAttribute("Gameplay", "XpMultiplierForEnemies", 1f);
		}
		_xpMultiplierForObjectives = SWRVE.GetResourceAttribute("Gameplay", "XpMultiplierForObjectives", 1f);
	}

	public void OnEnable()
	{
		_expLoopSound = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP).getSource(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP).sounds[0]);
		_expLoopSound.loop = true;
		_visualXpCounter = 0f;
		_visualXpTarget = 0f;
		// Read here, so a prevLevel set after enabling does not become the starting visual level
		// until the next enable.
		_visualLevel = prevLevel;

		int TotalXp = GetTotalXp();

		iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", TotalXp, "time", ProgressAnimationTime, "delay", EnabledDelay, "easeType", iTween.EaseType.easeInOutSine, "onupdate", "updateTotalXp"));

		StartCoroutine(increaseVisualXp(EnabledDelay, TotalXp));
		if (TotalXp > 0)
		{
			StartCoroutine(startCountingSound(EnabledDelay));
		}
		setLevelProgress(0);
	}

	private void OnDisable()
	{
		_expLoopSound.Stop();
		_expLoopSound.loop = false;
	}

	private void updateTotalXp(float value)
	{
		if (XpTextToUpdate != null)
		{
			XpTextToUpdate.text = (value > 0) ? ("+" + (int)value) : (string.Empty + (int)value);
		}
	}

	public int GetTotalXp()
	{
		var xpFromObjectives = GameData.Instance.getSessionMandatoryObjectivesXp() + GameData.Instance.getSessionOptionalObjectivesXp();
		var xpFromEnemies = GameData.Instance.getSessionEnemyXp();

		// E.g. 100 objective XP and 50 enemy XP with multipliers 1 and 2 and a 0.1 boost give (100
		// + 100) × 1.1 = 220; the int cast drops any fraction.
		return (int)(((xpFromObjectives * _xpMultiplierForObjectives) + (xpFromEnemies * _xpMultiplierForEnemies)) * (1f + GameData.Instance.playerXPBoost));
	}

	void Update ()
	{
		if (!Started) return;

		// Each frame closes a share of the gap, about 7.5% at 60 fps (0.0167 × 4.5), so the bar
		// slows near the end; under 1 XP from the target it snaps and stops.
		if (_visualXpTarget - _visualXpCounter < 1f)
		{
			_visualXpCounter = _visualXpTarget;
			Started = false;
		}
		else
		{
			_visualXpCounter = Mathf.Lerp(_visualXpCounter, _visualXpTarget, Time.unscaledDeltaTime * 4.5f);
		}
		
		setLevelProgress((int)Mathf.FloorToInt(_visualXpCounter));
	}

	private void setLevelProgress(int xp)
	{
		var newLevel = GameData.Instance.getPlayerLevelAfterAdd(xp, prevLevel, prevXpRest);
		// Level-up effects need a non-zero visual level that differs from the computed one; while
		// it is 0 nothing plays and it is not updated.
		if (_visualLevel != newLevel && _visualLevel != 0)
		{
			_visualLevel = newLevel;
			setToScaleIn(0f, currentLevelText.gameObject, Vector3.up * 3);
			setToScaleIn(0f, nextLevelText.gameObject, Vector3.up * 3);	
			
			AudioManager.Instance.playSound(SoundIds.SOUND_LEVEL_UP);
		}

		playerXpText.text = GameData.Instance.getPlayerRestXPAfterAdd(xp, prevLevel, prevXpRest) + " / " + GameData.Instance.GetExperienceToLevel(newLevel + 1);
		currentLevelText.text = string.Empty + newLevel;
		nextLevelText.text = string.Empty + (newLevel + 1);
		
		levelFillImage.fillAmount = GameData.Instance.getPlayerLevelProgressAfterAdd(xp, prevLevel, prevXpRest);

		var rect = levelFillImage.GetComponent<RectTransform>().rect;
		// x is the fill's left edge plus its filled width in screen units, e.g. width 200, scale
		// 1, fill 0.25, centre 500 give 500 - 100 + 50 = 450; y sits above the bar's top by three
		// quarters of the indicator height.
		progressIndicator.transform.position = new Vector3(
			rect.width * parentCanvas.scaleFactor * levelFillImage.fillAmount + levelFillImage.transform.position.x - rect.width * parentCanvas.scaleFactor / 2,
			levelFillImage.transform.position.y + rect.height / 2 * parentCanvas.scaleFactor + progressIndicator.GetComponent<RectTransform>().rect.height * 0.75f * parentCanvas.scaleFactor,
			0f
		);
	}

	private Coroutine scaleIn;
	private void setToScaleIn(float delay, GameObject item, Vector3 movementOffset)
	{
		// scaleIn is set below and never cleared here, so only the first call runs; later calls,
		// including the nextLevelText one, return at once.
		if (scaleIn != null) return;

		item.SetActive(false);
		scaleIn = StartCoroutine(scaleInItem(delay, item, movementOffset));
	}

	private IEnumerator scaleInItem(float delay, GameObject item, Vector3 movementOffset)
	{
		yield return new WaitForSecondsRealtime(delay);

		item.SetActive(true);
		Hashtable args = new Hashtable();
		args.Add("scale", Vector3.one * 3);
		args.Add("time", 0.2f);
		args.Add("ignoretimescale", true);
		args.Add("easytype", "spring");
		
		iTween.ScaleFrom(item, args);
		iTween.FadeFrom(item, 0f, 0.2f);

		if (!movementOffset.Equals(Vector3.zero))
			iTween.MoveFrom(item, item.transform.position + movementOffset, 0.2f);
	}

	private IEnumerator increaseVisualXp(float delay, int amount)
	{
		yield return new WaitForSecondsRealtime(delay);

		_visualXpTarget += amount;
		Started = true;

		if (amount > 0)
		{
			StartCoroutine(startCountingSound(0f));
			StartCoroutine(endCountingSound(1.5f, true));
		}
	}

	private IEnumerator startCountingSound(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);

		// Stopping first restarts the loop from the beginning; with positive XP this coroutine is
		// started from both OnEnable and increaseVisualXp.
		_expLoopSound.Stop();
		AudioManager.Instance.playSound(_expLoopSound, 1.0f, 1.0f, 1.0f);
	}

	private IEnumerator endCountingSound(float delay, bool stopLoopingSound)
	{
		yield return new WaitForSecondsRealtime(delay);

		if (stopLoopingSound)
		{
			_expLoopSound.Stop();
		}
		AudioManager.Instance.playSound(SoundIds.SOUND_EXP_LOOP_END);
	}

	public void SetLevelInformationBeforeAddXP(int level, int xpRest)
	{
		prevLevel = level;
		prevXpRest = xpRest;
	}
}
