using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 3: coins, gems, crystals and tokens added and spent; the counters and the "not enough" popup.</summary>
public class Job03_CurrenciesTests
{
    /// <summary>The main menu's state manager without its menu start (panels, tutorials).</summary>
    class MainMenuState : MenuStateManager
    {
        protected override void Start() { }
    }

    /// <summary>The menu's coin counter as the scene holds it.</summary>
    static CurrencyDisplayHandler Counter(bool gems)
    {
        var go = new GameObject(gems ? "GemsCounter" : "CoinsCounter");
        go.SetActive(false);
        var counter = go.AddComponent<CurrencyDisplayHandler>();
        counter.isGems = gems;
        counter.CurrencyText = GameScene.Child<Text>(go, "Amount");
        counter.CurrencyGainedParticles = GameScene.Child<ParticleSystem>(go, "Gained");
        counter.CurrencySpentParticles = GameScene.Child<ParticleSystem>(go, "Spent");
        counter.NotEnoughCurrencyParticles = GameScene.Child<ParticleSystem>(go, "NotEnough");
        go.SetActive(true);
        return counter;
    }

    /// <summary>The main menu's "not enough" popup and the state manager that opens it.</summary>
    static NotEnoughCurrencyPopup Popup()
    {
        var popup = Job29_MenusAndTransitionsTests.Popup<NotEnoughCurrencyPopup>();
        var go = popup.gameObject;
        popup.moneyLack = GameScene.Child<Text>(go, "MoneyLack");
        popup.currencyImg = GameScene.Child<Image>(go, "CurrencyImage");
        popup.coins = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        popup.hc = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        popup.timeToDeactivate = 2f;
        var menu = new GameObject("MenuStateManager", typeof(MainMenuState)).GetComponent<MainMenuState>();
        menu.NotEnoughCurrencyPopUp = popup;
        popup.stateManager = menu;
        return popup;
    }

    [Fact]
    public void CoinsAddedAndSpentReachTheCounterAndARepeatedShortageOpensThePopup()
    {
        GameRun.Start();
        var counter = Counter(gems: false);
        var popup = Popup();
        EngineLoop.RunFrames(2);
        Assert.Equal("0", counter.CurrencyText.text);

        GameRun.Type("addCoins 120");
        EngineLoop.RunFrames(90);
        Assert.Equal("120", counter.CurrencyText.text);
        GameData.Instance.spendCoins(20);
        EngineLoop.RunFrames(45);
        Assert.Equal("100", counter.CurrencyText.text);
        Assert.Equal(100, GameData.Instance.getCoins());
        Assert.Equal(20, GameData.Instance.getSpendCoins());

        // A shortage flashes the counter; the first only arms the popup, a second one soon after opens it.
        GameData.Instance.notEnoughCoinsForPurchase(50);
        Assert.Equal(Color.red, counter.CurrencyText.color);
        Assert.False(popup.gameObject.activeSelf);
        EngineLoop.RunFrames(10);
        GameData.Instance.notEnoughCoinsForPurchase(50);
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("Not enough coins", popup.HeaderText.text);
        Assert.Equal("You need 50 more coins", popup.moneyLack.text);
        Assert.Same(popup.coins, popup.currencyImg.sprite);

        // Cancel closes it; a single later shortage (after the arming ran out) does not reopen it.
        popup.OnBackClick();
        Assert.False(popup.gameObject.activeSelf);
        EngineLoop.RunFrames(90);
        GameData.Instance.notEnoughCoinsForPurchase(10);
        Assert.False(popup.gameObject.activeSelf);
    }

    [Fact]
    public void GemsCrystalsAndTokensAreKeptApartAndOverflowIsRefused()
    {
        GameRun.Start();
        GameRun.Type("addGems 30");
        GameData.Instance.spendGems(12);
        GameData.Instance.addCrystals(7, "Test");
        GameData.Instance.spendCrystals(3);
        GameData.Instance.addTokens("GRENADE", 4);
        GameData.Instance.addTokens("GRENADE", -1);

        Assert.Equal(0, GameData.Instance.getCoins());
        Assert.Equal(18, GameData.Instance.getGems());
        Assert.Equal(12, GameData.Instance.getSpendGems());
        Assert.Equal(4, GameData.Instance.getCrystals());
        Assert.Equal(3, GameData.Instance.getSpendCrystals());
        Assert.Equal(3, GameData.Instance.getTokenCount("GRENADE"));
        Assert.Equal(0, GameData.Instance.getTokenCount("TURRET"));

        // An amount that would wrap the balance round is refused.
        GameData.Instance.addGems(int.MaxValue, "Test");
        Assert.Equal(18, GameData.Instance.getGems());
    }
}
