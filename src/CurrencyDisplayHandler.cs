/*
 * Animates a coin or gem counter, chosen by isGems, from GameData change events. Each change
 * tweens the number from the value on screen to the profile value, with gain particles and a sound
 * on increases, spend particles on decreases, and a red shake with a sound on a failed purchase.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyDisplayHandler : MonoBehaviour
{
	public Text CurrencyText;
	public ParticleSystem CurrencyGainedParticles;
	public ParticleSystem CurrencySpentParticles;
	public ParticleSystem NotEnoughCurrencyParticles;
	public bool isGems;

	/// <summary>
	/// Value currently on screen; it lags the profile while a count tween runs and is the start
	/// point of the next tween.
	/// </summary>
	private ObscuredInt currentDisplayedCurrencyAmount;
    
	private Coroutine delayedSoundAndParticlesDisable;

	private ObscuredInt profileCurrencyAmount
	{
		get
		{
			if (isGems) return GameData.Instance.getGems();
			return GameData.Instance.getCoins();
		}
	}

	/// <summary>
	/// Captured lazily on first use as the rest position for shake recovery; a position of exactly
	/// zero counts as not yet captured.
	/// </summary>
	private Vector3 startPos = Vector3.zero;

	#region MonoBehaviour
	virtual protected void Start()
	{
		currentDisplayedCurrencyAmount = profileCurrencyAmount;
		CurrencyText.text = currentDisplayedCurrencyAmount.ToString();
	}

	virtual protected void OnEnable()
	{
		if (isGems)
		{
			GameData.Instance.GemsAmountChanged += currencyAmountChanged;
			GameData.Instance.NotEnoughGems += notEnoughCurrency;
		}
		else
		{
			GameData.Instance.CoinsAmountChanged += currencyAmountChanged;
			GameData.Instance.NotEnoughCoins += notEnoughCurrency;
		}
	}

	virtual protected void OnDisable()
	{
		if (GameData.Instance)
		{
			if (isGems)
			{
				GameData.Instance.GemsAmountChanged -= currencyAmountChanged;
				GameData.Instance.NotEnoughGems -= notEnoughCurrency;
			}
			else
			{
				GameData.Instance.CoinsAmountChanged -= currencyAmountChanged;
				GameData.Instance.NotEnoughCoins -= notEnoughCurrency;
			}
		}
	}
	#endregion

	void notEnoughCurrency(int lackOfCurrency)
	{
		if (startPos == Vector3.zero) startPos = transform.position;
		if (iTween.tweens.Count > 0) iTween.StopByName(CurrencyText.gameObject, "Color");
		// Stops earlier punches and puts the counter back to normal scale and rest position before
		// starting new ones, so repeated failures do not stack offsets.
		iTween.Stop(gameObject);
		gameObject.transform.localScale = new Vector2(1f, 1f);
		iTween.MoveTo(gameObject, startPos, 0.1f);
		iTween.PunchScale(gameObject, iTween.Hash("name", "PunchScale", "amount", new Vector3(1.5f, 1.5f, 1f), "time", 1f, "delay", 0.1f));
		iTween.PunchPosition(gameObject, iTween.Hash("name", "PunchPos", "amount", new Vector3(0, -1, 1), "time", 1f, "delay", 0.1f));
		CurrencyText.color = Color.red;
		// The text turns red now and fades back to white after 0.7s; the tween is named so the
		// next call can stop it.
		iTween.ColorTo(CurrencyText.gameObject, iTween.Hash("name", "Color", "color", Color.white, "delay", 0.7f, "time", 0.2f));

		AudioManager.Instance.playSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_NOT_ENOUGH_CURRENCY));
	}

	void currencyAmountChanged(int amount)
	{
		// The sign of the delta picks the animation; a zero delta does nothing.
		if (amount > 0) currencyAmountIncreased();
		else if (amount < 0) currencyAmountDecreased();
	}

	void currencyAmountDecreased()
	{
		CurrencySpentParticles.Emit(5);
		iTween.Stop(gameObject);
		resetDisplay();
		// iTween calls updateCurrencyAnimation by name each frame, so renaming that method breaks
		// the count; spends count down over 1s at once.
		iTween.ValueTo(gameObject, iTween.Hash("from", (int)currentDisplayedCurrencyAmount, "to", (int)profileCurrencyAmount, "time", 1f, "delay", 0f, "easeType", iTween.EaseType.easeOutCubic, "onupdate", "updateCurrencyAnimation"));
	}

	void resetDisplay()
	{
		if (startPos == Vector3.zero) startPos = transform.position;
		iTween.ScaleTo(gameObject, new Vector2(1f, 1f), 0f);
		iTween.MoveTo(gameObject, startPos, 0f);
		CurrencyText.color = Color.white;
	}

	void currencyAmountIncreased()
	{
		ParticleSystem.EmissionModule emm = CurrencyGainedParticles.emission;
		emm.enabled = true;

		// Restarting the coroutine on each gain keeps the particles on until 1.2s after the last
		// gain.
		if (delayedSoundAndParticlesDisable != null) StopCoroutine(delayedSoundAndParticlesDisable);
		delayedSoundAndParticlesDisable = StartCoroutine(soundAndParticlesDisable());

		iTween.Stop(gameObject);
		resetDisplay();
		// Gains wait 1s, then count up over 1.7s, with the text shake timed to start at the same
		// moment.
		iTween.ValueTo(gameObject, iTween.Hash("from", (int)currentDisplayedCurrencyAmount, "to", (int)profileCurrencyAmount,
				"time", 1.7f, "delay", 1f, "easeType", iTween.EaseType.easeInOutSine, "onupdate", "updateCurrencyAnimation"));

		iTween.Stop(CurrencyText.gameObject);
		CurrencyText.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);

		iTween.ShakeScale(CurrencyText.gameObject, iTween.Hash("y", 0.5f, "time", 1.2f, "delay", 1f));
	}

	virtual protected void updateCurrencyAnimation(float value)
	{
		currentDisplayedCurrencyAmount = (int)value;
		CurrencyText.text = currentDisplayedCurrencyAmount.ToString();
	}

	IEnumerator soundAndParticlesDisable()
	{
		yield return new WaitForSeconds(1f);
		SoundSpecs specs = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP);
		// Looping is turned off on the source for the first clip before the sound is played.
		var source = specs.getSource(specs.sounds[0]);
		source.loop = false;
		AudioManager.Instance.playSound(specs);

		yield return new WaitForSeconds(0.2f);

		var emm = CurrencyGainedParticles.emission;
		emm.enabled = false;
	}
}
