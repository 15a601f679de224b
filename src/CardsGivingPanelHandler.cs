/*
 * Shows the cards, coins and gems granted for a claimed trophy, and credits them to the player.
 * Callers queue rewards with AddSkillCard, AddCoins and AddGems, then call Show. Show fills up to
 * seven pooled card views and starts ShowAllElements, which plays the header animation, lets the
 * grid lay the cards out, then freezes the grid and starts one delayedAppearAnimation per card,
 * plus one for the coins, each spaced by animationDelay. Skill tokens are credited as they are
 * queued, while coins and gems are credited only when Continue is clicked. OnDisable destroys
 * spawned particles and resets the queued skills and card views for the next showing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
public class CardsGivingPanelHandler : MonoBehaviour
{
	public GridLayoutGroup TokensGridLayoutGroup;
	public GameObject CurrencyObject;
	public Text CurrencyText;
	public GameObject ContinueButton;
	public GameObject CardsGrid;
	public GameObject SkillCardPrefab;
	public GameObject BonusGemsParent;
	public Text BonusGemsAmountText;
	public Text RewardInformation;
	public Image TrophyEmblem;
	public Image TrophyIcon;
	public Text HeaderUpText;
	public GameObject headerFlag;

	public float animationDelay = 0.4f;
	/// <summary>
	/// Queued skills with their token counts, capped at seven keys to match the seven pooled card
	/// views. Its enumeration order decides which card view and which particle effect each skill
	/// gets.
	/// </summary>
	private Dictionary<Skill, int> SkillsToGive = new Dictionary<Skill, int>();
	/// <summary>
	/// Pool of card views created once in Awake and reused across showings; only the first
	/// displayedCardsAmount of them are animated.
	/// </summary>
	private List<SkillCardHandler> SkillCardHandlers;
	private int displayedCardsAmount;
	private int CoinsAmount;
	private int GemsAmount;
	/// <summary>
	/// Header flag's local position captured in Awake; the show sequence tweens the flag back to
	/// it.
	/// </summary>
	private Vector3 initialInfoPosition;
	/// <summary>
	/// Particle objects spawned under the cards and the currency object, kept so OnDisable can
	/// destroy them if the panel closes mid-animation.
	/// </summary>
	List<GameObject> cardEffects = new List<GameObject> ();
	/// <summary>
	/// Added to this object the first time an item appears, then reused for the one-shot sounds of
	/// every later item.
	/// </summary>
	private AudioSource TokensAudioSource;

	protected virtual void Awake()
	{
		SkillCardHandlers = new List<SkillCardHandler>();
		// Seven views, the same limit AddSkillCard puts on distinct skills, so Show never indexes
		// past the pool.
		for (int i = 0; i < 7; i++) 
		{
			GameObject newCard = GameObject.Instantiate(SkillCardPrefab, CardsGrid.transform, false);
			SkillCardHandlers.Add(newCard.GetComponent<SkillCardHandler>());
			SkillCardHandlers[i].gameObject.SetActive(false);
		}

		// Moves the currency object to the end of its parent's children, so it follows the cards
		// in layout order.
		CurrencyObject.transform.SetAsLastSibling();
        initialInfoPosition = headerFlag.transform.localPosition;
	}

	protected virtual void OnEnable()
	{
		GameData.Instance.disableAndroidBackButton();
	}

	public void OnDisable()
	{
		GameData.Instance.setAndroidBackButtonAction(null);

		// если мы закрыли панель не досмотрев анимацию
		// то нужно удалить уже проигранные партиклы (при случае если их успели проиграть)
		// чтобы в следующий раз проигрывалась нормальная анимация с партиклами
		DestroyUnusedCardEffects();
		
		SkillsToGive.Clear();
		for (int i = 0; i < SkillCardHandlers.Count; i++) 
		{
			SkillCardHandlers[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Queues a skill's tokens and credits them to the player at once, not on Continue. A repeated
	/// skill adds to its existing count, so 3 then 2 gives one card showing 5; an eighth distinct
	/// skill is ignored and not credited.
	/// </summary>
	public void AddSkillCard(Skill SkillToGive, int Amount)
	{
		if (!SkillsToGive.ContainsKey(SkillToGive))
		{
			if (SkillsToGive.Count < 7)
			{
				SkillsToGive.Add(SkillToGive, Amount);
				GameData.Instance.addTokens(SkillToGive.Id, Amount);
			}
		} 
		else
		{
			SkillsToGive[SkillToGive] += Amount;
			GameData.Instance.addTokens(SkillToGive.Id, Amount);
		}
	}

	/// <summary>
	/// Replaces rather than adds to the coin reward, which is credited in OnContinue.
	/// </summary>
	public void AddCoins(int coinsAmount)
	{
		CoinsAmount = coinsAmount;
	}
    
	public void AddGems(int gemsAmount)
	{
		GemsAmount = gemsAmount;
	}

	public void Show(Trophy trophyClaimed)
	{
		gameObject.SetActive(true);
		// Enabled so the grid can position the cards; ShowAllElements disables it again once those
		// positions are final.
		TokensGridLayoutGroup.enabled = true;
		ContinueButton.SetActive(false);
		displayedCardsAmount = SkillsToGive.Count;

		CurrencyObject.SetActive(false);
		BonusGemsParent.SetActive(false);

		TrophyEmblem.sprite = trophyClaimed.Tier.ClaimedEmblemSprite;
		TrophyIcon.sprite   = trophyClaimed.Icon;
		// The localized tier text receives the tier colour as an RGBA hex string in its {0}
		// placeholder.
		RewardInformation.text = string.Format(Localizer.text(trophyClaimed.Tier.NameId + "_TIER_REWARD"), ColorUtility.ToHtmlStringRGBA(trophyClaimed.Tier.TextColor));

		TokensGridLayoutGroup.constraintCount = 4;

		for (int i = 0; i < displayedCardsAmount; i++)
		{
			// Zero scale hides each card until its delayedAppearAnimation scales it up to one.
			SkillCardHandlers[i].gameObject.transform.localScale = Vector3.zero;
		}

		int index = 0;
		foreach (KeyValuePair<Skill, int> skill in SkillsToGive) 
		{
			SkillCardHandlers[index].SetMultipleAmount(skill.Value);
			SkillCardHandlers[index].setSkill(skill.Key);
			SkillCardHandlers[index].Refresh();
			SkillCardHandlers[index].gameObject.SetActive(true);

			index++;
		}

		if (CoinsAmount > 0)
		{
			CurrencyObject.SetActive(true);
			// Coins take a slot only when there are any, and zero scale hides them until their
			// appear animation.
			CurrencyObject.transform.localScale = Vector3.zero;
		}

		GameData.Instance.SendSkillStatusEvent();

		StartCoroutine(ShowAllElements());
	}

	IEnumerator ShowAllElements()
	{
		HeaderUpText.gameObject.SetActive (false);
		// плавно затемняет обшитый кусок окна
        iTween.Stop(gameObject);
		iTween.ValueTo (gameObject, iTween.Hash ("from", 0f, "to", 0.75f, "time", 0.75f, "onupdate", "updateFadeColor"));
		AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_RESULTS_PANEL_SHOW);

		HeaderUpText.gameObject.SetActive (true);

		// ждем чтобы зрителю было понятно их количество
		yield return new WaitForSeconds (0.7f);

		// надпись УРА!
		AudioManager.Instance.playSound (SoundIds.SOUND_BOSS_RESULTS_PANEL_STAR_2);

		iTween.ScaleFrom (HeaderUpText.gameObject, iTween.Hash ("easeType", iTween.EaseType.spring, "scale", new Vector3(2.5f, 2.5f, 2.5f), "time", 0.45f, "islocal", true));

		yield return new WaitForSeconds (0.5f);

		iTween.MoveTo(headerFlag.gameObject, iTween.Hash("position", initialInfoPosition, "easetype", iTween.EaseType.easeOutCubic, "time", 0.75f, "islocal", true));

		yield return new WaitForSeconds (0.5f);

		// необходимо подождать, чтобы будущий CurrencyObject
		// занял то положение которое положено по раскладу
		// и мы вычислили координаты окончательные координаты для него
		yield return new WaitForEndOfFrame ();

		// чтобы карточки не сьехали во время анимации
		TokensGridLayoutGroup.enabled = false;
        
		// Card i starts after i * animationDelay, so with 0.4 the third card starts at 0.8
		// seconds.
		for (int i = 0; i < displayedCardsAmount; i++)
		{
			StartCoroutine (delayedAppearAnimation (SkillCardHandlers[i].gameObject, i, i * animationDelay));
		}

		if (CoinsAmount > 0)
		{
			// Coins use index displayedCardsAmount, which is past the skill count and so selects
			// the gold particles. They appear one step after the last card: with three cards at
			// 0.4, that is 1.2 seconds.
			StartCoroutine (delayedAppearAnimation (CurrencyObject, displayedCardsAmount, displayedCardsAmount * animationDelay));
			CurrencyText.text = "x " + CoinsAmount;
		}

		if (GemsAmount > 0)
		{    
			BonusGemsParent.SetActive(true);
			BonusGemsAmountText.text = GemsAmount.ToString();
		}

		// Waits until the last card's start plus one second, so three cards at a 0.4 delay give
		// 2.2 seconds.
		StartCoroutine (delayedContinueButtonShow (animationDelay * displayedCardsAmount + 1f));
	}

	/// <summary>
	/// Pops one card or the currency object into place after delay. It scales from zero to one,
	/// springs back from a random tilt, and flies from the parent's centre to the slot the grid
	/// gave it, then spawns particles and plays sounds chosen by particlesIndex.
	/// </summary>
	IEnumerator delayedAppearAnimation(GameObject targetObject, int particlesIndex, float delay)
	{
		yield return new WaitForSeconds (delay);

		GameObject scaleTarget = targetObject.gameObject;
		Hashtable param = new Hashtable();
		param.Add ("scale", new Vector3(1.0f, 1.0f, 1.0f));
		param.Add ("time", 0.3f);
		param.Add ("islocal", true);
		param.Add ("easetype", iTween.EaseType.easeOutBack);
		iTween.ScaleTo(scaleTarget, param);

		// Random.Range with ints excludes the upper bound, so r is -1 or 1 and the tilt is 30 to
		// 45 degrees either way.
		float r = Random.Range (0, 2) * 2 - 1;
		float angle = r * (30 + Random.Range (0.0f, 15.0f));
		targetObject.transform.rotation = Quaternion.Euler (new Vector3 (0, 0, angle));

		GameObject rotateTarget = targetObject.gameObject;
		param = new Hashtable();
		param.Add ("rotation", new Vector3(0, 0, 0));
		param.Add ("time", 0.5f);
		param.Add ("islocal", true);
		param.Add ("easetype", iTween.EaseType.easeOutBack);
		iTween.RotateTo(rotateTarget, param);

		// This position was set by the grid before it was disabled, so it is the item's final
		// slot; the item then starts at local (0,0) and moves there.
		Vector3 targetPosition = targetObject.transform.localPosition;
		targetObject.transform.localPosition = new Vector3(0.0f, 0.0f, targetPosition.z);

		GameObject moveTarget = targetObject.gameObject;
		param = new Hashtable();
		param.Add ("position", targetPosition);
		param.Add ("time", 0.5f);
		param.Add ("islocal", true);
		param.Add ("easetype", iTween.EaseType.easeOutBack);
		iTween.MoveTo(moveTarget, param);

		// проигрываем соответствующие партиклы над карточками
		PriceListSpecs priceSpec = null;
		GameObject coinsParticleEffects;
		// Indices below the skill count pick that skill's price-list particles and sounds, in the
		// same dictionary order Show used. Higher indices mean the currency, which gets gold
		// particles and the new-card sound.
		if (particlesIndex < SkillsToGive.Count)
		{
			priceSpec = ListConfig<PriceListSpecs, PriceListIds>.getSpecs(SkillsToGive.ElementAt(particlesIndex).Key.UpgradePrices);
			coinsParticleEffects = Instantiate(Resources.Load("Effects/Particles/CardOpeningParticles_"+ priceSpec.name)) as GameObject;
			cardEffects.Add(coinsParticleEffects);
		}
		else
		{
			coinsParticleEffects = Instantiate(Resources.Load("Effects/Particles/CardOpeningParticles_" + "Gold")) as GameObject;
			cardEffects.Add(coinsParticleEffects);
		}
		// Parented to the target so the effect follows the item's tweens.
		coinsParticleEffects.transform.SetParent(targetObject.transform);
		coinsParticleEffects.transform.localPosition = new Vector3 (0, 0, -15);
		coinsParticleEffects.transform.localRotation = Quaternion.Euler(new Vector3 (-90, 180, 0));
		coinsParticleEffects.transform.localScale = new Vector3(5,5,5);

		if (TokensAudioSource == null) {
			TokensAudioSource = gameObject.AddComponent<AudioSource> ();
		}
		SoundIds appearingSound = priceSpec != null ? priceSpec.ShowSoundId : SoundIds.SOUND_NEW_CARD;
		SoundSpecs gemsAudioSpecs = ListConfig<SoundSpecs, SoundIds>.getSpecs (appearingSound);
		// Every sound in this method is skipped when sound is disabled.
		if (GameData.Instance.isSoundEnabled ())
		{
			TokensAudioSource.outputAudioMixerGroup = gemsAudioSpecs.audioMixerGroup;
			TokensAudioSource.PlayOneShot (gemsAudioSpecs.sounds [0]);
		}

		if (GameData.Instance.isSoundEnabled () && priceSpec != null && priceSpec.AdditionalSoundId != SoundIds.SOUND_NONE) 
		{
			SoundSpecs AdditionalGemsAudioSpecs = ListConfig<SoundSpecs, SoundIds>.getSpecs(priceSpec.AdditionalSoundId);
			TokensAudioSource.outputAudioMixerGroup = AdditionalGemsAudioSpecs.audioMixerGroup;
			TokensAudioSource.PlayOneShot (AdditionalGemsAudioSpecs.sounds [0]);
		}

		// The delayed sound goes through AudioManager after DelayOfTheSound seconds and needs a
		// positive delay.
		if (GameData.Instance.isSoundEnabled () && priceSpec != null && priceSpec.AdditionalDelayedSoundId != SoundIds.SOUND_NONE && priceSpec.DelayOfTheSound > 0) 
		{
			StartCoroutine(DelayedSoundPlayRoutine(priceSpec.AdditionalDelayedSoundId, priceSpec.DelayOfTheSound));
		}
    }

	IEnumerator DelayedSoundPlayRoutine(SoundIds DelayedSoundToPlay, float Delay)
	{
		yield return new WaitForSeconds (Delay);
		AudioManager.Instance.playSound (DelayedSoundToPlay);
	}

	IEnumerator delayedContinueButtonShow(float delay)
	{
		yield return new WaitForSeconds (delay);
		ContinueButton.SetActive (true); 
	}

	private void Close()
	{
		GameData.Instance.setAndroidBackButtonAction(null);
		gameObject.SetActive(false);
	}

	#region Unity UI implementation
	/// <summary>
	/// Credits coins and gems before closing; closing triggers OnDisable, which resets the queued
	/// skills.
	/// </summary>
	public void OnContinueClicked()
	{
		OnContinue();
		Close();
	}

	void OnContinue()
	{
		if (CoinsAmount > 0)
		{
			GameData.Instance.addCoins(CoinsAmount, "TrophyReward", true);
		}

		if (GemsAmount > 0)
		{
			GameData.Instance.addGems(GemsAmount, "TrophyReward", true);
		}

		// Saved after crediting, so the save includes the coins and gems just added.
		GameData.Instance.savePlayerData();

	}

	private void DestroyUnusedCardEffects()
	{
		for (int effectsIndex = 0; effectsIndex < cardEffects.Count; effectsIndex++)
		{
			// Unity objects that are already destroyed, for example along with a parent, compare
			// equal to null and are skipped.
			if (cardEffects[effectsIndex] != null)
			{
				Destroy(cardEffects[effectsIndex]);
			}
		}
	}

	#endregion
}
