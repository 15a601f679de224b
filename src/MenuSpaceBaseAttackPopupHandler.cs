/*
 * Fills a popup that summarises automatic base-attack results each time it is enabled, then lets
 * the base controller finish the attack. OnEnable pushes the popup onto the window stack and binds
 * the back button to close it, and OnDisable pops it and clears the binding, so the two always run
 * as a pair. Awake caches the "Icon" and "Name" children of each buildingInfo entry so OnEnable
 * can fill them without searching again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSpaceBaseAttackPopupHandler : MonoBehaviour
{
    public BaseController baseController;

    public Text popupTitle;
    public Text youLostText;
    public Text youWonText;

    public GameObject damageInfo;
    /// <summary>
    /// Display slots for damaged buildings, matched by index with _buildingsIcon and
    /// _buildingsName. If there are more damaged slots than entries, the extra slots are not shown.
    /// </summary>
    public GameObject[] buildingInfo;

    public GameObject rewardsInfo;
    public Text rewardCoinsAmount;
    public Text rewardResourcesAmount;

    private RawImage[] _buildingsIcon;
    private Text[] _buildingsName;

    private void Awake()
    {
        _buildingsIcon = new RawImage[buildingInfo.Length];
        _buildingsName = new Text[buildingInfo.Length];

        for (int i = 0; i < buildingInfo.Length; i++)
        {
            // Each entry needs a child named "Icon" with a RawImage and a child named "Name" with
            // a Text; if either is missing, Find returns null and this line throws.
            _buildingsIcon[i] = buildingInfo[i].transform.Find("Icon").GetComponent<RawImage>();
            _buildingsName[i] = buildingInfo[i].transform.Find("Name").GetComponent<Text>();
        }
    }

    private void OnEnable()
    {
        GameData.Instance.pushWindowOnStack(gameObject);
		GameData.Instance.setAndroidBackButtonAction(buttonOKPressed);

        int outstandingResultsCount = baseController.GetOutstandingAttackResultsCount();

        // An attack still under way, or having no outstanding results at all, adds one more attack
        // to resolve. For example, 2 outstanding results plus an ongoing attack produce results
        // for 3 attacks, and 0 outstanding produce results for 1.
        if (baseController.IsBaseUnderAttack() || outstandingResultsCount == 0)
        {
            outstandingResultsCount += 1;
        }

        BaseAttackResults result = baseController.GenerateAutoAttackResults(outstandingResultsCount);

        string strTitle = (outstandingResultsCount == 1 ? Localizer.text("BASE_YOUR_BASE_WAS_ATTACKED_1_TIME") : Localizer.text("BASE_YOUR_BASE_WAS_ATTACKED_X_TIMES"));
        // A count of 1 picks the singular key. The "{0}" placeholder in the localized text is
        // replaced by the count wrapped in rich-text colour tags.
        popupTitle.text = strTitle.Replace("{0}", "<color=yellow>" + outstandingResultsCount + "</color>");

        youLostText.gameObject.SetActive(result.Lost > 0);
        if (result.Lost > 0)
        {
            string strYouLost = (result.Lost == 1 ? Localizer.text("BASE_YOUR_LOST_1_TIME") : Localizer.text("BASE_YOUR_LOST_X_TIMES"));
            youLostText.text = strYouLost.Replace("{0}", "<color=red>" + result.Lost + "</color>");
        }

        youWonText.gameObject.SetActive(result.Won > 0);
        if (result.Won > 0)
        {
            string strYouWon = (result.Won == 1 ? Localizer.text("BASE_YOUR_WON_1_TIME") : Localizer.text("BASE_YOUR_WON_X_TIMES"));
            youWonText.text = strYouWon.Replace("{0}", "<color=green>" + result.Won + "</color>");
        }

        damageInfo.SetActive(result.DamagedSlots.Count > 0);
        if (result.DamagedSlots.Count > 0)
        {
            for (int i = 0; i < _buildingsIcon.Length; i++)
            {
                // Every parent is switched off first, then turned back on only for entries that
                // get filled. For example, with 3 entries and 2 damaged slots, entries 0 and 1 are
                // shown and entry 2 stays hidden.
                buildingInfo[i].transform.parent.gameObject.SetActive(false);
            }

            for (int i = 0; i < _buildingsIcon.Length; i++)
            {
                buildingInfo[i].gameObject.SetActive(i < result.DamagedSlots.Count);
                if (i < result.DamagedSlots.Count)
                {
                    buildingInfo[i].transform.parent.gameObject.SetActive(true);
                    _buildingsIcon[i].texture = baseController.GetBuildingIconFromSlotId(result.DamagedSlots[i]);
                    _buildingsName[i].text = baseController.GetBuildingNameFromSlotId(result.DamagedSlots[i]).ToUpper();
                }
            }
        }

        // The rewards block appears when either coins or resources are above zero, and each row's
        // parent is toggled on its own, so a zero amount hides just its row.
        rewardsInfo.SetActive(result.TotalSC > 0 || result.TotalResource > 0);
        if (result.TotalSC > 0 || result.TotalResource > 0)
        {
            rewardCoinsAmount.transform.parent.gameObject.SetActive(result.TotalSC > 0);
            if (result.TotalSC > 0)
            {
                rewardCoinsAmount.text = result.TotalSC.ToString();
            }

            rewardResourcesAmount.transform.parent.gameObject.SetActive(result.TotalResource > 0);
            if (result.TotalResource > 0)
            {
                rewardResourcesAmount.text = result.TotalResource.ToString();
            }
        }

        // Runs last, after the results have been generated and displayed.
        baseController.FinishAttackFromMenu();
    }

    private void OnDisable()
    {
		GameData.Instance.popLastWindowFromStack();
		GameData.Instance.setAndroidBackButtonAction(null);
    }

	/// <summary>
	/// Also bound as the back-button action. Deactivating the object triggers OnDisable, which
	/// undoes the window-stack and back-button setup.
	/// </summary>
	public void buttonOKPressed()
	{
		gameObject.SetActive(false);
	}
}
