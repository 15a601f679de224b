using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class WaveClearedPanelHandler : MonoBehaviour {

	CanvasGroup PanelCanvasGroup;
	
	public GameObject Reward;
	public Image RewardIcon;

	public Text[] RewardAmountTexts;
	
	public ParticleSystem[] Particles;

	public Sprite rewardIconCoins;
	public Sprite rewardIconGems;

	class RewardItem
	{
		public RewardType rewardType;
		public int rewardAmount;
		public TokenCurrencyChest chest;

		public RewardItem(RewardType type, int amount, TokenCurrencyChest tokenChest)
		{
			rewardType = type;
			rewardAmount = amount;
			chest = tokenChest;
		}
	}

	RewardItem RewardToShow;

	public void SetReward(RewardType RewardType, int RewardAmount, TokenCurrencyChest Chest, bool AlreadyWon = false)
	{
		// Reward given before, probably reloaded the same stage without exiting through serverside where I check for chest win, prevent UI bug
		if (!AlreadyWon)
		{
			// Every text gets the same amount, for example "x50".
			for (int i = 0; i < RewardAmountTexts.Length; i++)
				RewardAmountTexts[i].text = "x" + RewardAmount;



            if (RewardType == RewardType.REWARD_COINS)
				RewardIcon.sprite = rewardIconCoins;
			else if (RewardType == RewardType.REWARD_GEMS)
				RewardIcon.sprite = rewardIconGems;
			else if (RewardType == RewardType.REWARD_CHEST)
				RewardIcon.sprite = Chest.ChestIcon;
			
			// Modified to be sure the text gets set BEFORE showing the Wave Cleared Panel
			Reward.SetActive(true);
			// The icon stays hidden until ShowRewardIcon shows it 0.3 s later.
			RewardIcon.gameObject.SetActive(false);
			
			StartCoroutine(ShowRewardIcon());
		}
		else
		{
			// Both are hidden so a reward already won is not shown a second time.
			Reward.SetActive(false);
			RewardIcon.gameObject.SetActive(false);
		}
	}

	public void Awake(){
		PanelCanvasGroup = GetComponent<CanvasGroup>();
    }
	
	/// <summary>
	/// Timeline: the banner scales from 2 to 1 over 1 s and fades in over 0.5 s. It fades out from
	/// 1.7 s to 2.0 s, particles stop at 1.25 s and the object is disabled at 3 s.
	/// </summary>
	public void OnEnable()
	{
		// Scale down from 2 to 1 in 1 second
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 2,
			"to", 1,
			"time", 1.0f,
			"easetype", iTween.EaseType.easeOutExpo,
			"onupdatetarget", gameObject,
			"onupdate", "WaveCompleteScaleUpdate"
			));
		// Fade in the wave completed banner
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 0,
			"to", 1.0f,
			"time", 0.5f,
			"delay", 0,
			"onupdatetarget", gameObject, 
			"onupdate","WaveCompleteAlphaUpdate"
			));
		// Fade out the wave completed banner
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 1f,
			"to", 0f,
			"time", 0.3f,
			"delay", 1.7f,
			"onupdatetarget", gameObject, 
			"onupdate","WaveCompleteAlphaUpdate"
			));
		
		StartCoroutine(StopParticles());
		StartCoroutine(HideIt());
	}
	
	void WaveCompleteScaleUpdate(float Value)
	{
		gameObject.transform.localScale = new Vector3(Value, Value, Value);
	}
	void WaveCompleteAlphaUpdate(float Value)
	{
		// Awake must have found a CanvasGroup on this object, or the fades fail.
		PanelCanvasGroup.alpha = Value;
	}
	
	IEnumerator StopParticles() {
		// Realtime waits keep the timing unchanged when timeScale is 0 or altered.
		yield return new WaitForSecondsRealtime(1.25f); // quite specific enough
		
		ParticleSystem[] particles = Particles;
		for (int i = 0; i < particles.Length; i++)
		{ 
			ParticleSystem ps = particles[i];
			if (ps != null)
				ps.Stop(false, ParticleSystemStopBehavior.StopEmitting);
		}
	}
	
	IEnumerator HideIt() {
		yield return new WaitForSecondsRealtime(3.0f); // depends on TimeScale not working on FPS world.
		// Disabling means the next SetActive(true) runs OnEnable and replays the whole sequence.
		gameObject.SetActive(false);
	}
	
	IEnumerator ShowRewardIcon()
	{
		yield return new WaitForSecondsRealtime(0.3f); // Wait for the banner to be up for bit, otherwise whole thing looks rushed.
		RewardIcon.gameObject.SetActive(true);
		Hashtable RewardAnimationHashTable = new Hashtable();
		// The icon grows from three times its size down to its current scale.
		RewardAnimationHashTable.Add("scale", Vector3.one * 3f);
		RewardAnimationHashTable.Add("time", 0.4f);
		RewardAnimationHashTable.Add("ignoretimescale", false);
		RewardAnimationHashTable.Add("easytype", " spring");
		iTween.ScaleFrom (RewardIcon.gameObject, RewardAnimationHashTable);
	}
}
