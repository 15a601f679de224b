/*
 * Runs the shop screen. On enable it hides the interstitial-disabling info for paying users,
 * subscribes to verified purchases to re-run that check, and sends a store-entry analytics event
 * with user attributes. Opening the shop at a tile or a currency first closes the chest details
 * panel if it is showing, then scrolls horizontally to the target tile.
 */
using UnityEngine;

public class ShopPanelHandler : MonoBehaviour
{
    public ScrollToObjectHandler scrollHandler;
    public RectTransform coinsTile;
    public RectTransform hcTile;
    public ChestDetailsPanelHandler chestDetailsPanel;
    public ChestOpeningPanelHandler chestOpeningPanel;
    public GameObject interstitialDisablingInfo;

  
    void OnEnable()
    {
        ShouldHideInterstitialClosingInfo();
        // Added here and removed in OnDisable, so a purchase verified while the panel is open
        // hides the info without reopening the panel.
        ShopManager.Instance.VerifiedPurchase += ShouldHideInterstitialClosingInfo;

        SendEventEnterStore();
    }

    void OnDisable()
    {
        ShopManager.Instance.VerifiedPurchase -= ShouldHideInterstitialClosingInfo;
    }

    void SendEventEnterStore()
    {
        SWRVE.SendEvent("menu.store");
        // 上传用户属性
        SWRVE.SendUserAttributes();
    }
    
    public void OpenShop(RectTransform rectToScroll)
    {
        CloseChestDetailsIfOpened();
        
        scrollHandler.ScrollHorizontally(rectToScroll);
    }
    
    public void OpenShop(GameCurrency currencyToScroll)
    {
        // Only COINS and GEMS are handled; any other currency neither closes the details panel nor
        // scrolls.
        switch (currencyToScroll)
        {
            case GameCurrency.COINS:
                CloseChestDetailsIfOpened();
                scrollHandler.ScrollHorizontally(coinsTile);
                break;
            case GameCurrency.GEMS:
                CloseChestDetailsIfOpened();
                scrollHandler.ScrollHorizontally(hcTile);
                break;
        }
    }

    private void CloseChestDetailsIfOpened()
    {
        if (chestDetailsPanel.gameObject.activeInHierarchy)
        {
            chestDetailsPanel.ClosePanel();
        }
    }

    private void ShouldHideInterstitialClosingInfo()
    {
        if (GameData.Instance.IsPayingUser())
        {
            interstitialDisablingInfo.SetActive(false);
        }
    }
}
