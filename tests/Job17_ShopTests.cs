/*
 * Starts a fresh game run with a ShopManager variant and a ShopPurchaser on one object, waits for
 * the manager to initialise, and then buys products, generates offers and exchanges currency,
 * checking what GameData keeps. StartShop points the purchaser at the wel_off_3 product, so each
 * purchase test buys that product. Outcomes are read through the purchaser's failure event and the
 * manager's PurchaseCompleted event, with gems, coins and paying status compared before and after.
 * The layout test builds a scroll view by hand and checks the normalized position the shop scrolls
 * to for each currency.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 17: the shop — purchases through the store stand-in (unpaid), receipt checks, offers, coins for gems.</summary>
public class Job17_ShopTests
{
    /// <summary>
    /// Product ids are this prefix plus a suffix, so every id in these tests is built through it.
    /// </summary>
    static string Prefix => ShopManager.GetProductIdPrefix();

    /// <summary>The shop's persistent object as a scene holds it: the SWIM-verifying store listener and its buy button.</summary>
    static ShopPurchaser StartShop<TManager>() where TManager : ShopManager
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var shop = new GameObject("ShopManager", typeof(TManager), typeof(ShopPurchaser));
        // The wait is capped at 30 frames. The assert that follows fails the test if
        // initialisation did not finish in time.
        EngineLoop.RunUntil(() => ShopManager.Instance != null && ShopManager.Instance.IsInitialized(), 30);
        Assert.True(ShopManager.Instance.IsInitialized());
        var purchaser = shop.GetComponent<ShopPurchaser>();
        purchaser.ChangeProductID(Prefix + "wel_off_3");
        return purchaser;
    }

    [Fact]
    public void PurchaseStartedByTheShopReachesItsFailureHandlingWithTheStoresReason()
    {
        var purchaser = StartShop<ShopVerificationOnSWIM>();
        int gems = GameData.Instance.getGems();
        string failedId = null; PurchaseFailureReason? reason = null;
        // The listener captures the product id and the reason, so the asserts see what the failure
        // handling received.
        purchaser.OnPurchaseFailed.AddListener((p, r) => { failedId = p.definition.id; reason = r; });

        purchaser.BuyProduct();
        EngineLoop.RunFrames(5);

        Assert.Equal(Prefix + "wel_off_3", failedId);
        Assert.Equal(PurchaseFailureReason.PaymentDeclined, reason);
        // The purchaser is ready to buy again, and with no payment made, the gems and the
        // paying-user flag are unchanged.
        Assert.True(purchaser.IsPurchaserReady);
        Assert.Equal(gems, GameData.Instance.getGems());
        Assert.False(GameData.Instance.IsPayingUser());
    }

    [Fact]
    public void PaidPurchaseIsStillRefusedByTheReceiptChecks()
    {
        // Local check: the receipt fails validation, the purchase fails as SignatureInvalid, nothing is granted.
        var purchaser = StartShop<ShopManager>();
        var offer = ShopOffersManager.Instance.ShopOffersList[0];
        // Registers the first shop offer as the pending purchase for wel_off_3, so a completed
        // purchase would have something to grant.
        ShopManager.Instance.GeneratePotencialPurchaseOffer("wel_off_3", Prefix + "wel_off_3", offer);
        int gems = GameData.Instance.getGems(), coins = GameData.Instance.getCoins();
        PurchaseFailureReason? reason = null; bool completed = false;
        purchaser.OnPurchaseFailed.AddListener((p, r) => reason = r);
        ShopManager.Instance.PurchaseCompleted += p => completed = true;

        // The store is told to take payment, so any refusal must come from the receipt checks.
        StandardPurchasingModule.StandIn.PayNextPurchase = true;
        purchaser.BuyProduct();
        EngineLoop.RunFrames(5);

        Assert.Equal(PurchaseFailureReason.SignatureInvalid, reason);
        Assert.False(completed);
        Assert.Equal(gems, GameData.Instance.getGems());
        Assert.Equal(coins, GameData.Instance.getCoins());
        // No verified purchase id is stored after the refusal.
        Assert.Empty(GameData.Instance.GetVerifiedPurchasesIds());

        // Server check: the SWIM verifier's receipt validation refuses before any verification result is used.
        purchaser = StartShop<ShopVerificationOnSWIM>();
        // The flag is reset, and a new handler is attached to the manager instance of the new run.
        completed = false;
        ShopManager.Instance.PurchaseCompleted += p => completed = true;
        StandardPurchasingModule.StandIn.PayNextPurchase = true;
        purchaser.BuyProduct();
        EngineLoop.RunFrames(10);

        Assert.False(completed);
        Assert.False(GameData.Instance.IsPayingUser());
        Assert.Equal(gems, GameData.Instance.getGems());
    }

    [Fact]
    public void WelcomeOfferComesFirstUntilSeenThenTheExtraAndCardsOffersThenAKeptSpecialOffer()
    {
        StartShop<ShopVerificationOnSWIM>();
        // Each id marked seen with AddSeenSpecialOfferId moves the choice on, in the order
        // wel_off_1, ext_off_3, cards_off_01, ext_off_4.
        var first = ShopOffersManager.Instance.GenerateSpecialOffer();
        Assert.Equal(suffix.wel_off_1, first.ProductSuffix);
        Assert.Equal("wel_off_1", first.TransactionIdSuffix);

        GameData.Instance.AddSeenSpecialOfferId("wel_off_1");
        Assert.Equal(suffix.ext_off_3, ShopOffersManager.Instance.GenerateSpecialOffer().ProductSuffix);
        GameData.Instance.AddSeenSpecialOfferId("ext_off_3");
        Assert.Equal(suffix.cards_off_01, ShopOffersManager.Instance.GenerateSpecialOffer().ProductSuffix);
        GameData.Instance.AddSeenSpecialOfferId("cards_off_01");
        Assert.Equal(suffix.ext_off_4, ShopOffersManager.Instance.GenerateSpecialOffer().ProductSuffix);

        // Then a random coins, gems and chest bundle in a group of a new player's price band, kept for the next call.
        GameData.Instance.AddSeenSpecialOfferId("ext_off_4");
        var special = ShopOffersManager.Instance.GenerateSpecialOffer();
        // The second call comes with nothing newly marked seen, so it must return the kept bundle
        // with the same items.
        var again = ShopOffersManager.Instance.GenerateSpecialOffer();
        Assert.Equal("spe_off_m", special.TransactionIdSuffix);
        Assert.Equal(suffix.spe_off_m, again.ProductSuffix);
        Assert.Equal(special.ShopItems, again.ShopItems);
    }

    [Fact]
    public void MainMenuPopupCheckRunsForANewPlayer()
    {
        GameRun.Start();
        GameRun.Type("skiptut");
        // The exception count is taken before the menu starts, so only exceptions raised by its
        // start-up are compared.
        int errors = EngineLoop.ExceptionCount;
        var menu = new GameObject("MenuStateManager");
        // The menu stays inactive while the shop panel is assigned, so its enable code runs with
        // that reference set.
        menu.SetActive(false);
        var state = menu.AddComponent<MenuStateManager>();
        state.ShopPanelHandler = new GameObject("ShopPanel").AddComponent<ShopPanelHandler>();
        menu.SetActive(true);
        EngineLoop.RunFrames(2);
        Assert.Equal(errors, EngineLoop.ExceptionCount);
    }

    [Fact]
    public void CoinsForGemsExchangesOnlyWhenThereAreEnoughGems()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        var tile = new GameObject("CoinsTile", typeof(ShopCoinsForGemsTileHandler)).GetComponent<ShopCoinsForGemsTileHandler>();
        tile.ShopItem = Resources.Load<ShopItem>("Config/ShopItems/CoinsS");
        tile.CoinsText = new GameObject("Coins", typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
        tile.GemsText = new GameObject("Gems", typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
        EngineLoop.RunFrames(2);
        Assert.Equal("55", tile.GemsText.text);

        // Spending the whole balance first leaves exactly 54 gems after the add, whatever the
        // profile started with.
        GameData.Instance.spendGems(GameData.Instance.getGems());
        GameData.Instance.addGems(54, "Test");
        int coins = GameData.Instance.getCoins();
        // With 54 gems the exchange is refused. After adding 6 the balance is 60, and paying the
        // tile's 55 leaves 5.
        tile.ExchangeCurrency();
        Assert.Equal(54, GameData.Instance.getGems());
        Assert.Equal(coins, GameData.Instance.getCoins());

        GameData.Instance.addGems(6, "Test");
        tile.ExchangeCurrency();
        Assert.Equal(5, GameData.Instance.getGems());
        Assert.Equal(coins + tile.ShopItem.CoinsAmount, GameData.Instance.getCoins());
    }

    [Fact]
    public void OpeningTheShopAtGemsClosesChestDetailsAndScrollsToTheGemsTile()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        ShopPanelHandler panel = null;
        ScrollRect scroll = null;
        GameObject details = null;
        EngineLoop.Batch(() =>
        {
            // A new ShopManager is made only if the run has not already left one.
            if (ShopManager.Instance == null) new GameObject("ShopManager", typeof(ShopManager));
            var go = new GameObject("ShopPanel");
            // The panel is inactive while its fields are assigned, so the handler's enable code
            // runs only once every reference is set.
            go.SetActive(false);
            panel = go.AddComponent<ShopPanelHandler>();
            var view = new GameObject("Scroll", typeof(RectTransform), typeof(ScrollRect));
            view.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 300);
            scroll = view.GetComponent<ScrollRect>();
            scroll.content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            scroll.content.SetParent(view.transform, false);
            // The content is 1200 wide inside a 400-wide view, so the scrollable range is 800.
            scroll.content.sizeDelta = new Vector2(1200, 300);
            panel.scrollHandler = view.AddComponent<ScrollToObjectHandler>();
            // The tiles sit at x 600 and 1000 in the content. These are the positions the shop
            // centres for coins and gems.
            panel.coinsTile = Tile(scroll.content, "CoinsTile", 600);
            panel.hcTile = Tile(scroll.content, "GemsTile", 1000);
            details = new GameObject("ChestDetails");
            details.SetActive(false);
            var chestDetails = details.AddComponent<ChestDetailsPanelHandler>();
            chestDetails.ChestConfig = new GameObject("ChestsConfig", typeof(ChestsConfig)).GetComponent<ChestsConfig>().GetChest("FreeChest");
            var opening = new GameObject("ChestOpening");
            opening.SetActive(false);
            chestDetails.ChestOpeningPanel = opening.AddComponent<ChestOpeningPanelHandler>();
            panel.chestDetailsPanel = JdPanel.Wire(chestDetails);
            var galacticRow = new GameObject("GalacticRow").transform; // the rate text sits in its own row
            galacticRow.SetParent(details.transform);
            chestDetails.GalacticCardsDropRateText.transform.SetParent(galacticRow);
            panel.interstitialDisablingInfo = new GameObject("InterstitialInfo");
        });
        panel.gameObject.SetActive(true);
        details.SetActive(true);
        EngineLoop.RunFrames(2);
        Assert.True(panel.interstitialDisablingInfo.activeSelf); // not a paying player
        Assert.True(details.activeSelf);

        panel.OpenShop(GameCurrency.GEMS);
        // OpenShop closes the chest details at once, before any frame runs.
        Assert.False(details.activeSelf);
        EngineLoop.RunFrames(30); // the scroll tween takes half a second
        Assert.Equal(1f, scroll.horizontalNormalizedPosition, 2); // (1000 - 400/2) / (1200 - 400)

        panel.OpenShop(GameCurrency.COINS);
        EngineLoop.RunFrames(30);
        // The coins tile at 600 gives (600 - 200) / 800 = 0.5.
        Assert.Equal(0.5f, scroll.horizontalNormalizedPosition, 2);
    }

    /// <summary>
    /// Places a tile under the content at a given x, the position the scroll test centres on.
    /// </summary>
    static RectTransform Tile(RectTransform content, string name, float x)
    {
        var tile = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        tile.SetParent(content, false);
        tile.anchoredPosition = new Vector2(x, 0);
        return tile;
    }
}
