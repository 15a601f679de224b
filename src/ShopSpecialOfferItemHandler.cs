/*
 * Fills one offer tile from a shop item. An item with coins shows the coin icon and amount;
 * otherwise an item with gems shows the gem icon and amount; any other item shows the child of
 * RenderObjectsParent whose name matches the item's name. SetShopItem also stores the item for
 * ShopChestInfo to use and enables the Button component and info icon only when the item carries a
 * chest.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopSpecialOfferItemHandler : MonoBehaviour
{
    public Text HeaderText;
    public Text CurrencyAmountText;
    public Image CoinsIcon;
    public Image GemsIcon;
    public Image MainIcon;
    public GameObject RenderObjectsParent;
    public RawImage RenderImage;
    public ChestDetailsPanelHandler ChestDetailsPanel;
    public Image InfoIcon;

    private ShopItem shownItem;

    public void SetShopItem(ShopItem shopItem)
    {
        HeaderText.text = shopItem.GetLocalizedName();

        // Coins are checked first, so an item with both coins and gems shows only coins.
        if (shopItem.CoinsAmount > 0)
        {
            CoinsIcon.gameObject.SetActive(true);
            GemsIcon.gameObject.SetActive(false);

            CurrencyAmountText.gameObject.SetActive(true);
            CurrencyAmountText.text = shopItem.CoinsAmount + " ";

            if (RenderObjectsParent)
            {
                RenderObjectsParent.SetActive(false);
            }
            RenderImage.gameObject.SetActive(false);
            MainIcon.gameObject.SetActive(true);
            MainIcon.sprite = shopItem.ShopTileSprite;
        }
        else if (shopItem.GemsAmount > 0)
        {
            CoinsIcon.gameObject.SetActive(false);
            GemsIcon.gameObject.SetActive(true);

            CurrencyAmountText.gameObject.SetActive(true);
            CurrencyAmountText.text = shopItem.GemsAmount + " ";

            if (RenderObjectsParent)
            {
                RenderObjectsParent.SetActive(false);
            }
            RenderImage.gameObject.SetActive(false);
            MainIcon.gameObject.SetActive(true);
            MainIcon.sprite = shopItem.ShopTileSprite;
        }
        else
        {
            // Without RenderObjectsParent, the render image and main icon keep whatever state an
            // earlier call left them in.
            if (RenderObjectsParent)
            {
                RenderObjectsParent.SetActive(true);
                RenderImage.gameObject.SetActive(true);
                MainIcon.gameObject.SetActive(false);

                // Only children whose name equals the item's name are activated and all others are
                // hidden, so a name with no matching child shows nothing.
                for (int i = 0; i < RenderObjectsParent.transform.childCount; i++)
                {
                    Transform t = RenderObjectsParent.transform.GetChild(i);
                    t.gameObject.SetActive(shopItem.name.Equals(t.name));
                }
            }

            CurrencyAmountText.gameObject.SetActive(false);
        }

        bool infoIconEnabled = shopItem.Chest != null;
        shownItem = shopItem;
        GetComponent<Button>().enabled = infoIconEnabled;
        InfoIcon.gameObject.SetActive(infoIconEnabled);
    }

    /// <summary>
    /// Relies on shownItem set by SetShopItem, so it must be called after it; the panel opens
    /// without its buy button.
    /// </summary>
    public void ShowChestInfo()
    {
        ChestDetailsPanel.ChestConfig = shownItem.Chest;
        ChestDetailsPanel.IsBuyButtonVisible = false;

        ChestDetailsPanel.gameObject.SetActive(true);
    }
}
