/*
 * Runs a reward-chest popup in steps that callers sequence through its public methods. Awake
 * caches the chest scale and the info and reward positions, and spawns a 3D skill preview under
 * RewardParent. baseOnEnable hides every part, resets the chest and rewires both buttons. It is
 * not a Unity message, so it runs only when called. It saves the current Android back-button
 * action, which OnDisable puts back. Tapping the open button plays the chest animation and hands
 * its length plus 0.25 s to Delayed3DReward. The fade, punch, info-move, description and continue
 * helpers are left for callers to run once the reward appears.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RewardPanelHandler : MonoBehaviour
{
    [Header("REWARD same")]
    public GameObject Rewards;

    public GameObject ContinueButton;
    public GameObject TapToOpenButton;
    public GameObject ChestParent;
    public GameObject ExplosionParticles;
    public ParticleSystem RewardParticles;
    public GameObject Chest;
    public RectTransform InfoParent;
    public GameObject Skills3DPrefab;
    public GameObject RewardParent;
    public Text RewardHeaderText;
    public Text DescriptionText;
    public Button FadeButton;
    public Image FadeBackground;

    public SoundIds ChestOpeningSound;

    public float ShowDelay;
    /// <summary>
    /// Only the x component is kept; baseOnEnable restores it on all three axes, so the chest is
    /// assumed to be scaled uniformly.
    /// </summary>
    private float initialChestScale;
    private Vector3 initialInfoPosition;
    private Vector3 initialRewardPosition;

    [HideInInspector]
    public Skills3DPreview skills3DPreview;
    private System.Action _androidBackButtonPrevAction;

    public Text HeaderUpText;
    public Image RankIcon;
    public Text FlagHeaderText;

    public delegate void DelayedReward(float delay);
    /// <summary>
    /// TapToOpenClicked invokes this without a null check, so it must be assigned before the open
    /// button can be tapped.
    /// </summary>
    public DelayedReward Delayed3DReward;
    public System.Action ContinueClickedAction;

    public void Awake()
    {
      
        ExplosionParticles.SetActive(false);
        RewardParticles.gameObject.SetActive(false);

        // These are captured before any tween moves or scales the objects, so baseOnEnable and
        // visualMoveInfo can return them to their authored layout.
        initialChestScale = Chest.transform.localScale.x;
        initialInfoPosition = InfoParent.localPosition;
        initialRewardPosition = Rewards.transform.localPosition;

        // The preview is parented to RewardParent, so it is hidden and shrunk together with it.
        GameObject skills3DPreviewObject = (GameObject)Instantiate(Skills3DPrefab, RewardParent.transform);
        skills3DPreview = skills3DPreviewObject.GetComponent<Skills3DPreview>();
        skills3DPreviewObject.SetLayerRecursively(LayerMask.NameToLayer("UI"));
        skills3DPreviewObject.transform.localScale = new Vector3(220f, 220f, 220f);
        skills3DPreviewObject.transform.localPosition = new Vector3(0f, 0f, 0f);
        // The pioneer's parent is tilted and turned half around, so the model faces the viewer
        // from slightly above.
        skills3DPreviewObject.GetComponent<Skills3DPreview>().pioneer.transform.parent.localEulerAngles = new Vector3(-18f, -180f, 0f);
    }

    public void baseOnEnable()
    {
        // The previous handler is read before it is disabled. If the panel is disabled without
        // this method having run, OnDisable restores null.
        _androidBackButtonPrevAction = GameData.Instance.getAndroidBackButton();
        GameData.Instance.disableAndroidBackButton();
        ExplosionParticles.gameObject.SetActive(false);
        RewardParticles.gameObject.SetActive(false);

        ContinueButton.SetActive(false);
        TapToOpenButton.SetActive(false);
        RewardParent.SetActive(false);

        RewardHeaderText.gameObject.SetActive(false);
        DescriptionText.gameObject.SetActive(false);
        ChestParent.SetActive(false);

        // The fade button is visible but not clickable until showContinueButtonAndEnableFadeButton
        // enables it.
        FadeButton.enabled = false;
        FadeButton.gameObject.SetActive(true);


        InfoParent.gameObject.SetActive(false);


        // The info block starts at the panel origin; visualMoveInfo later eases it out to the
        // position cached in Awake.
        InfoParent.localPosition = Vector3.zero;

        Chest.GetComponent<SineMovement>().enabled = true;
        // Sampling frame 0 puts the chest back in its closed pose after an earlier open left it on
        // the last frame.
        Chest.GetComponent<Animation>().clip.SampleAnimation(Chest, 0);

        RewardParent.transform.localScale = Vector3.one;
        Chest.transform.localScale = new Vector3(initialChestScale, initialChestScale, initialChestScale);

        // Listeners are cleared before being added, so calling this again does not stack duplicate
        // handlers.
        ContinueButton.GetComponent<Button>().onClick.RemoveAllListeners();
        TapToOpenButton.GetComponent<Button>().onClick.RemoveAllListeners();

        ContinueButton.GetComponent<Button>().onClick.AddListener(ContinueClicked);
        TapToOpenButton.GetComponent<Button>().onClick.AddListener(TapToOpenClicked);

        Rewards.transform.localPosition = initialRewardPosition;
    }

    private void OnDisable()
    {
        GameData.Instance.setAndroidBackButtonAction(_androidBackButtonPrevAction);
    }

    private void updateFadeColor(float alpha)
    {
        FadeBackground.color = new Color(0, 0, 0, alpha);
    }

    public void scalePanelAndBg()
    {
        // Stopping every tween on this object first keeps an earlier fade from fighting the new
        // one.
        iTween.Stop(gameObject);
        // iTween sends each value to updateFadeColor by name, darkening the black overlay from
        // alpha 0 to 0.75 over 0.75 s.
        iTween.ValueTo(gameObject, iTween.Hash("from", 0f,
                                                "to", .75f,
                                                "time", .75f,
                                                "onupdate", "updateFadeColor"));

    }

    public void visualScaleAndPunch(GameObject objectToScale)
    {
        // ScaleFrom starts the object at 2.5 times size and springs it back to its current scale.
        iTween.ScaleFrom(objectToScale, iTween.Hash("easeType", iTween.EaseType.spring,
                                                    "scale", new Vector3(2.5f, 2.5f, 2.5f),
                                                    "time", 0.45f,
                                                    "islocal", true));

        iTween.PunchScale(InfoParent.gameObject, new Vector3(2.5f, 2.5f, 2.5f), 0.25f);

        ExplosionParticles.gameObject.SetActive(true);
    }

    public void visualMoveInfo()
    {
        iTween.MoveTo(InfoParent.gameObject, iTween.Hash("position", initialInfoPosition, "easetype", iTween.EaseType.easeOutCubic, "time", 0.75f, "islocal", true));
    }

    public void setDescription(bool isSkillAwarded, Skill rewardedSkill)
    {
        RewardHeaderText.gameObject.SetActive(isSkillAwarded);
        DescriptionText.gameObject.SetActive(isSkillAwarded);

        if (isSkillAwarded)
        {
            RewardHeaderText.text = rewardedSkill.GetName();
            DescriptionText.text = rewardedSkill.GetDescription();
        }
    }

    public void showContinueButtonAndEnableFadeButton()
    {
        ContinueButton.SetActive(true);
        FadeButton.enabled = true;
    }

    /// <summary>
    /// The chest shrinks to zero and drops to local y -140 over the same 0.8 s. The scale tween
    /// starts 0.02 s later.
    /// </summary>
    public void visualScaleAndMoveChest()
    {
        var hashtable = new Hashtable();
        hashtable.Add("scale", Vector3.zero);
        hashtable.Add("time", 0.8f);
        hashtable.Add("islocal", true);
        hashtable.Add("easetype", iTween.EaseType.easeInOutSine);
        hashtable.Add("delay", 0.02f);
        iTween.ScaleTo(Chest, hashtable);
        iTween.MoveTo(Chest, iTween.Hash("y", -140f, "easetype", iTween.EaseType.easeInOutSine, "time", 0.8f, "islocal", true));
    }

    public virtual void ContinueClicked()
    {
        if (ContinueClickedAction != null) {
            ContinueClickedAction();
        }
    }

    public void TapToOpenClicked()
    {
        Debug.Log("dev--RewardPanelHandler--TapToOpenClicked:" + gameObject.name);

        MyAdvertisementManager.OnShowInnerAds(5);


        TapToOpenButton.SetActive(false);
        RewardHeaderText.gameObject.SetActive(false);

        Animation chestAnimation = Chest.GetComponent<Animation>();
        chestAnimation.Play();
        Chest.GetComponent<SineMovement>().enabled = false;
        // For example, a 1.0 s clip gives 1.25 s. The reward callback and the chest's drop to y
        // -320 both use this value.
        float delay = chestAnimation.clip.length + 0.25f;
        Delayed3DReward(delay);
        // The reward stays at zero scale until something rescales it; baseOnEnable sets it back to
        // one.
        RewardParent.transform.localScale = Vector3.zero;
        iTween.MoveTo(Chest, iTween.Hash("y", -320f, "easetype", iTween.EaseType.easeOutBack, "time", delay, "islocal", true));
        // SOUND_NONE means no opening sound is configured.
        if (ChestOpeningSound != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(ChestOpeningSound);
        }
    }

    /// <summary>
    /// The panel and the given object are turned on or off together, as are Hide's.
    /// </summary>
    public void Show(GameObject gameObjectToShow)
    {
        this.gameObject.SetActive(true);
        gameObjectToShow.SetActive(true);
    }

    public void Hide(GameObject gameObjectToHide)
    {
        this.gameObject.SetActive(false);
        gameObjectToHide.SetActive(false);
    }
}
