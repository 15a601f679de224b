/*
 * Builds the main menu's XP bar and reward panels in code, object by object, as the scene lays
 * them out, and runs the game against them. Obj and Comp make a named child object with its
 * components. RewardPanel wires up the chest, buttons and texts that both the level-up panel and
 * the rank-up panel wrap. The first test adds XP and rank points through the console, then shows
 * each panel, presses its buttons through their onClick events and counts the coins paid. The
 * second test checks where rank points stop.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 4: XP and player level, rank points and rank-ups, the level-up reward.</summary>
public class Job04_XpAndRankTests
{
    /// <summary>
    /// A null parent leaves the object at the root of the world.
    /// </summary>
    static GameObject Obj(string name, GameObject parent, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent.transform);
        return go;
    }

    static T Comp<T>(string name, GameObject parent) where T : Component => Obj(name, parent, typeof(T)).GetComponent<T>();

    /// <summary>The reward panel the level-up and rank-up panels share, as the scene holds it.</summary>
    internal static RewardPanelHandler RewardPanel()
    {
        var root = Obj("RewardPanel", null);
        // The root starts inactive, as in the scene, and every reference below is set while it
        // stays so.
        root.SetActive(false);
        var handler = root.AddComponent<RewardPanelHandler>();
        handler.Rewards = Obj("Rewards", root);
        handler.ContinueButton = Obj("Continue", root, typeof(Button));
        handler.TapToOpenButton = Obj("TapToOpen", root, typeof(Button));
        handler.ChestParent = Obj("ChestParent", root);
        handler.ExplosionParticles = Obj("Explosion", root);
        handler.RewardParticles = Comp<ParticleSystem>("RewardParticles", root);
        handler.Chest = Obj("Chest", handler.ChestParent, typeof(SineMovement), typeof(Animation));
        // The chest gets a one-second clip named Open, so the chest has something to play when
        // tapped.
        handler.Chest.GetComponent<Animation>().clip = new AnimationClip { name = "Open", length = 1f };
        handler.InfoParent = Comp<RectTransform>("Info", root);
        // Skills3DPrefab is a prefab whose Skills3DPreview points at an Animator nested one level
        // down, under PioneerRoot.
        var preview = EngineLoop.CreatePrefab("Skills3DPreview");
        var pioneerRoot = new GameObject("PioneerRoot");
        pioneerRoot.transform.SetParent(preview.transform);
        preview.AddComponent<Skills3DPreview>().pioneer = Comp<Animator>("Pioneer", pioneerRoot);
        handler.Skills3DPrefab = preview;
        handler.RewardParent = Obj("RewardParent", root);
        handler.RewardHeaderText = Comp<Text>("RewardHeader", root);
        handler.DescriptionText = Comp<Text>("Description", root);
        handler.FadeButton = Comp<Button>("Fade", root);
        handler.FadeBackground = Comp<Image>("FadeBackground", root);
        handler.HeaderUpText = Comp<Text>("HeaderUp", root);
        handler.RankIcon = Comp<Image>("RankIcon", root);
        handler.FlagHeaderText = Comp<Text>("FlagHeader", root);
        return handler;
    }

    /// <summary>The main menu's level-up reward panel as the scene holds it (coins for levels 1+, 10+).</summary>
    static LevelUpRewardPanel LevelUpPanel()
    {
        var panel = Obj("LevelUpRewardPanel", null);
        panel.SetActive(false);
        var levelUp = panel.AddComponent<LevelUpRewardPanel>();
        levelUp.rewardPanel = RewardPanel();
        levelUp.CurrencyReward = Obj("CurrencyReward", panel);
        levelUp.GemsReward = Obj("GemsReward", panel);
        levelUp.CurrencyAmountText = Comp<Text>("CurrencyAmount", panel);
        // Thresholds pair with amounts by index. Levels 1 to 9 fall under the first threshold and
        // pay 50 coins, and levels 10 and up pay 100. Level 4 therefore pays the 50 checked below.
        levelUp.RewardedCoinsLevelThresholds = new[] { 1, 10 };
        levelUp.RewardedCoinsAmounts = new[] { 50, 100 };
        return levelUp;
    }

    [Fact]
    public void XpRaisesTheLevelRankPointsTheRankAndALevelUpPaysItsReward()
    {
        GameRun.Start();
        Assert.Equal(1, GameData.Instance.getPlayerLevel());

        // 3500 + 4000 + 4900 XP take level 1 to 4; the rest is kept toward level 5.
        GameRun.Type("addXp 12500");
        Assert.Equal(4, GameData.Instance.getPlayerLevel());
        Assert.Equal(100, GameData.Instance.getPlayerXp());
        // The bar is made after the XP was added. The one frame that follows lets it show the
        // current level and progress.
        var bar = Obj("XpBar", null).AddComponent<XpBarUpdater>();
        bar.levelNumber = Comp<Text>("Level", bar.gameObject);
        bar.progressImage = Comp<Image>("Progress", bar.gameObject);
        EngineLoop.RunFrames(1);
        Assert.Equal("4", bar.levelNumber.text);
        // The 100 XP carried over, out of the 6300 needed for level 5, gives a fill of about
        // 0.0159. It is compared to 4 decimal places.
        Assert.Equal(100f / 6300f, bar.progressImage.fillAmount, 4);

        // Rank thresholds 50, 500, ...: 600 points give rank 2 with 50 left over.
        GameRun.Type("addRp 600");
        Assert.Equal(2, GameData.Instance.getPlayerRankLevel());
        Assert.Equal(50, GameData.Instance.getPlayerRankPoints());
        // Crossing a rank threshold leaves a rank-up popup pending.
        Assert.True(GameData.Instance.shouldShowRankUpPopup());
        Assert.Equal("RANK_2", GameData.Instance.getPlayerRankName(2));

        // Levels up to 3 count as rewarded for every profile; level 4 pays 50 coins.
        Assert.Equal(3, GameData.Instance.getPlayerLevelRewardGiven());
        var panel = LevelUpPanel();
        // Coins are read just before Show, so only the reward itself is counted.
        int coins = GameData.Instance.getCoins();
        panel.Show();
        // About three seconds at 30 frames a second give the panel time to open before the chest
        // is tapped.
        EngineLoop.RunFrames(90);
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal("4", panel.rewardPanel.HeaderUpText.text);
        // Invoking onClick directly runs the listeners without Button.Press's active and
        // interactable checks.
        panel.rewardPanel.TapToOpenButton.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(150);
        Assert.Equal("x 50", panel.CurrencyAmountText.text);
        Assert.True(panel.rewardPanel.ContinueButton.activeSelf);
        panel.rewardPanel.ContinueButton.GetComponent<Button>().onClick.Invoke();
        // The coins are paid only on Continue, and the level-reward counter then moves from 3 to
        // 4.
        Assert.Equal(coins + 50, GameData.Instance.getCoins());
        Assert.Equal(4, GameData.Instance.getPlayerLevelRewardGiven());
        Assert.False(panel.gameObject.activeSelf);

        // The rank-up panel pays rank 1's reward from the remote config, then shows rank 2's.
        var rankPanel = Obj("RankUpRewardPanel", null);
        rankPanel.SetActive(false);
        var rankUp = rankPanel.AddComponent<RankUpRewardPanel>();
        rankUp.rewardPanel = RewardPanel();
        rankUp.CurrencyRewardSC = Obj("CoinsReward", rankPanel);
        rankUp.CurrencyAmountTextSC = Comp<Text>("CoinsAmount", rankPanel);
        rankUp.CurrencyRewardHC = Obj("GemsReward", rankPanel);
        rankUp.CurrencyAmountTextHC = Comp<Text>("GemsAmount", rankPanel);
        coins = GameData.Instance.getCoins();
        // The rank-reward counter starts behind the rank, so Show pays the first rank still
        // unpaid.
        rankUp.Show();
        EngineLoop.RunFrames(90);
        rankUp.rewardPanel.TapToOpenButton.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(150);
        Assert.Equal("x 500", rankUp.CurrencyAmountTextSC.text);
        rankUp.rewardPanel.ContinueButton.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(coins + 500, GameData.Instance.getCoins());
        // The counter now reads 1 while the rank is 2, and the panel stays active for the next
        // reward.
        Assert.Equal(1, GameData.Instance.getPlayerRankRewardGiven());
        Assert.True(rankPanel.activeSelf);
    }

    [Fact]
    public void RankStopsAtTheLastRankAndItsLeftoverPointsAreDropped()
    {
        GameRun.Start();
        GameRun.Type("addRp 200000");
        int max = GameData.Instance.getPlayerMaxRankLevel();
        Assert.Equal(7, max);
        Assert.Equal(max, GameData.Instance.getPlayerRankLevel());
        Assert.Equal(0, GameData.Instance.getPlayerRankPoints());
        // The seven thresholds add up to 100550, so of the 200000 points added, 99450 are dropped
        // and the rank stops at 7 with no points left over.
        Assert.Equal(50 + 500 + 2500 + 7500 + 15000 + 30000 + 45000, GameData.Instance.getPlayerTotalRankPoints());
        // At the last rank, further points are dropped as well.
        GameRun.Type("addRp 10");
        Assert.Equal(0, GameData.Instance.getPlayerRankPoints());
        Assert.Equal(max, GameData.Instance.getPlayerRankLevel());
    }
}
