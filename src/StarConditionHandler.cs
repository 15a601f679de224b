/*
 * Connects one star condition asset to its UI row. setStarCondition stores the asset, subscribes
 * to its actions, initialises it with the row's images and text, applies the configured value, and
 * shows either the earned star or the progress bar. Update forwards each frame to the asset, and
 * the callbacks swap the bar for the star or dim the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarConditionHandler : MonoBehaviour
{
    public Text description;
    public Image starIcon;
    public Image starIconBg;
    public Image starProgressFill;
    public Image colorDot;
    private StarConditionScript _starConditionScript;

    private void Start()
    {
    }

    /// <summary>
    /// Re-subscribes when the row is re-enabled after OnDisable removed the handlers. Before
    /// setStarCondition runs there is no asset yet.
    /// </summary>
    private void OnEnable()
    {
        if (_starConditionScript)
        {
            _starConditionScript.onSuccess += onSuccessAction;
            _starConditionScript.onFailure += onFailureAction;
        }
    }

    private void OnDisable()
    {
        if (_starConditionScript)
        {
            _starConditionScript.onSuccess -= onSuccessAction;
            _starConditionScript.onFailure -= onFailureAction;
        }
    }

    private void Update()
    {
        if (_starConditionScript)
        {
            _starConditionScript.update();
        }
    }

    public void setStarCondition(StarCondition starCondition, bool starObtained)
    {
        _starConditionScript = starCondition.starConditionScript;
        // Handlers are attached before init and value setup so that a failure raised during them
        // is still shown.
        _starConditionScript.onSuccess += onSuccessAction;
        _starConditionScript.onFailure += onFailureAction;
        _starConditionScript.init(starIcon, starProgressFill, description);
        starCondition.setStarConditionValue();
        description.text = _starConditionScript.getDescription();
        starIconBg.gameObject.SetActive(!starObtained);
        starProgressFill.gameObject.SetActive(!starObtained);
        starIcon.gameObject.SetActive(starObtained);
        colorDot.gameObject.SetActive(false);
    }

    public StarConditionScript getStarConditionScript()
    {
        return _starConditionScript;
    }

    public bool isSuccess()
    {
        return _starConditionScript.getIsSuccess();
    }

    private void onSuccessAction()
    {
        _starConditionScript.starImage.gameObject.SetActive(true);
        _starConditionScript.progressFillImage.gameObject.SetActive(false);
        // Each success adds one to the saved count of earned stars.
        GameData.Instance.increaseEarnedStars();
    }

    private void onFailureAction()
    {
        Color newColor = _starConditionScript.descriptionText.color;
        // Failure fades the description to 30% opacity.
        newColor.a = 0.3f;
        _starConditionScript.descriptionText.color = newColor;
    }
}
