/*
 * Base info panel for a live event. SetEvent stores the event, its panel, tile and chest, then
 * calls the overridable SetUpInfo to fill the UI. While the panel is enabled, the Android back
 * button closes it; closing clears the back action and the panel handler's current-panel
 * reference, then destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsInfoPanelHandler : MonoBehaviour
{
    [Header("Text Elements Settings")]
    public Text PanelTitleText;
    public Text ModeRulesText;

    public Text TokensAmountText;
    public Text BonusAmountText;

    public GameObject TokensContainer;
    public LiveEventTokenHandler TokenPrefab;

    public RawImage ChestRenderTextureImage;

    //Members
    protected LiveEvent _liveEvent;
    protected LiveEventsPanelHandler LiveEventsPanelHandlerReference;
    protected LiveEventsTileHandler LiveEventsTileHandlerReference;
    protected TokenCurrencyChest RewardChest;
    private int ChestIndex;

    public virtual void SetEvent(LiveEvent liveEvent, LiveEventsPanelHandler LiveEventsPanelHandler, LiveEventsTileHandler LiveEventsTileHandler, TokenCurrencyChest Chest, int ChestIdx)
    {
        _liveEvent = liveEvent;
        LiveEventsPanelHandlerReference = LiveEventsPanelHandler;
        LiveEventsTileHandlerReference = LiveEventsTileHandler;
        RewardChest = Chest;
        ChestIndex = ChestIdx;

        SetUpInfo();
    }

    /// <summary>
    /// Adds a token showing its share of Sum as a whole percentage and skips zero frequencies.
    /// Rounding can leave the total at 99, so the token that brings the running total to exactly 99
    /// gets one extra point: three equal frequencies give 33, 33 and 34. The extra point isn't
    /// added to PercentageSet.
    /// </summary>
    private void CreateToken(PriceListIds TypeId, float FreqValue, float Sum, ref int PercentageSet)
    {
        if (FreqValue > 0.0f)
        {
            int Percentage = Mathf.RoundToInt(FreqValue / Sum * 100.0f);
            PercentageSet += Percentage;
            LiveEventTokenHandler Instance = Instantiate(TokenPrefab, TokensContainer.transform, false);
            if (PercentageSet == 99)
                Percentage += 1;    //if the sum is 99, increase the Percentage value by 1 to make it equal to 100

            Instance.SetUp(TypeId, Percentage);
        }
    }
    
    protected virtual void SetUpInfo()
    {
        // Fills the title format's placeholder with an empty string.
        PanelTitleText.text = string.Format(Localizer.text("LIVE_EVENTS_INFO_TITLE"), string.Empty);
    }

    private void OnEnable()
    {
        GameData.Instance.setAndroidBackButtonAction(ClosePanel);
    }

    public virtual void ClosePanel()
    {
        GameData.Instance.setAndroidBackButtonAction(null);
        // Clearing the panel handler's reference before destroying keeps it from pointing at a
        // destroyed panel.
        LiveEventsPanelHandlerReference.CurrentInfoPanel = null;
        Destroy(gameObject);
    }

    public void SetRulesText(string NewRulesText)
    {
        ModeRulesText.text = NewRulesText;
    }
}
