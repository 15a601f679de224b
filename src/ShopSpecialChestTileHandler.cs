/*
 * Shows a special chest tile. On enable it sets the chest's gem cost from its asset name, then
 * fills the header with the localized chest name and the cost label. The details button hands the
 * chest config to the details panel, shows it and sends an analytics event.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopSpecialChestTileHandler : MonoBehaviour
{
    public ChestDetailsPanelHandler ChestDetailsPanel;
    public TokenCurrencyChest ChestConfig;
    public Text HeaderText;
    public Text GemCostText;

    protected virtual void OnEnable()
    {
        // The cost must be set before GemCostText is filled below.
        setGemsCostByName(ChestConfig.name);
        HeaderText.text = Localizer.text(ChestConfig.ChestName);
        GemCostText.text = string.Format("{0} ", ChestConfig.GemsCost);
    }

    public void ShowDetailsButtonClicked()
    {
        ChestDetailsPanel.ChestConfig = ChestConfig;
        ChestDetailsPanel.gameObject.SetActive(true);
        SWRVE.EventBuilder mevent = new SWRVE.EventBuilder();
        mevent.AddParam("chestName", ChestConfig.ChestName);

        SWRVE.SendEvent("shop.clickChestDetails", mevent);
    }

    /// <summary>
    /// EpicChest and GalacticChest get fixed costs, while other chests keep their configured
    /// GemsCost; the value is written into the shared config object.
    /// </summary>
    private void setGemsCostByName(string name)
    {
        if (ChestConfig.name.Equals("EpicChest"))
        {
            ChestConfig.GemsCost = 55;
        }
        else if (ChestConfig.name.Equals("GalacticChest"))
        {
            ChestConfig.GemsCost = 130;
        }
    }
}
