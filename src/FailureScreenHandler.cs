/*
 * Drives the mission failure screen: it offers returning to the menu, retrying, or reviving for a
 * rewarded video or for gems, and reports each choice to analytics. showFailureScreen picks which
 * revive button appears and counts the failure; both revive routes end in ReviveNow, which closes
 * the screen and puts the player back into the running game.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using SelroVex;

public class FailureScreenHandler : MonoBehaviour
{
    /// <summary>
    /// Gem price of a revive, shown on the button and charged by reviveForHC.
    /// </summary>
    public int ReviveForHCAmount = 5;

    public Button ReviveForVideoButton;
    public Button ReviveForHCButton;
    public Text ReviveForHCAmountText;
    public Image ReviveHCButtonImage;
    public Color grayOutColor;

    public void continuePressed()
    {
        Debug.Log("dev--FailureScreenHandler--continuePressed返回菜单");
        GameData.Instance.disableAndroidBackButton();
        LevelController.Instance.endGameEvents();
        gameObject.SetActive(false);
        // Restores normal time speed before leaving for the main menu.
        Time.timeScale = 1;

        TransitionManager.Instance.transitionTo("MainMenu");

        SWRVE.EventBuilder _Event = new SWRVE.EventBuilder();
        _Event.AddParam("tappedDecline", true);
        _Event.AddParam("missionId", GameData.Instance.getTotalMissionNo());
        SWRVE.SendEvent("mission.retryPopup", _Event);
        SWRVE.SendUserAttributes(false);
    }

    public void restartMission()
    {
        Debug.Log("dev--FailureScreenHandler--restartMission重复任务");
        LevelController.Instance.endGameEvents();
        gameObject.SetActive(false);
        TransitionManager.Instance.transitionTo("Game");

        SWRVE.EventBuilder _Event = new SWRVE.EventBuilder();
        _Event.AddParam("tappedRetry", true);
        _Event.AddParam("missionId", GameData.Instance.getTotalMissionNo());
        SWRVE.SendEvent("mission.retryPopup", _Event);
        SWRVE.SendUserAttributes(false);
    }

    public void reviveForVideo()
    {
        // Without a loaded rewarded video the press does nothing.
        if (AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasRewardedVideo())
        {
            SWRVE.EventBuilder showEventBuilder = new SWRVE.EventBuilder();
            showEventBuilder.AddParam("where", "revive");
            SWRVE.SendEvent("ads.rewardedShow", showEventBuilder);

            AdvertisementManager.Instance.ShowRewardedVideo((success) =>
            {
                SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
                eventBuilder.AddParam("where", "revive");
                eventBuilder.AddParam("rewarded", success ? 1 : 0);
                SWRVE.SendEvent("ads.rewardedClose", eventBuilder);

                // Both tracking events are sent whether or not success is reported; only a
                // successful view revives.
                Dictionary<string, string> trackingParams = new Dictionary<string, string>();
                trackingParams.Add("where", "revive");
                AppsFlyerIntegration.TrackEvent("ad_reward", trackingParams);
                AppsFlyerIntegration.TrackEvent("ad_show", trackingParams);

                if (success)
                {
                    ReviveNow();
                }
            });
        }
    }

    public void reviveForHC()
    {
        if (GameData.Instance.getGems() >= ReviveForHCAmount)
        {
            GameData.Instance.spendGems(ReviveForHCAmount);
            GameData.Instance.savePlayerData();

            SWRVE.SendPurchase("Revive_Planet", "HC", ReviveForHCAmount, 1);

            ReviveNow();
        }
        else
        {
            // Passes the shortfall, e.g. price 5 with 3 gems gives 2, and shows the lack on the
            // gem counter.
            GameData.Instance.notEnoughGemsForPurchase(ReviveForHCAmount - GameData.Instance.getGems());
            LevelController.Instance.hcCounter.ShowLackOfCurrency();
        }
    }
    
    void ReviveNow()
    {
        GameData.Instance.recordRevive();

        // The trophy completes once the recorded revive count reaches two.
        if (GameData.Instance.getRevives() >= 2)
        {
            TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().ReviveTwice);
        }

        GameData.Instance.setAndroidBackButtonAction(null);
        gameObject.SetActive(false);
        transform.parent.gameObject.SetActive(false);
        LevelController.Instance.hcCounter.HideCounter();
        var player = LevelController.Instance.player;
        // The player respawns at its current position and gets 3s of god mode, and the game is
        // marked running again last.
        player.GetComponent<PlayerController>().respawnPlayer(player.transform.position);

        LevelController.Instance.setPlayerGodMode(true, 3f);

        // Only a parent carrying a ResultsScreenHandler gets its hidden objects back.
        ResultsScreenHandler resultsScreenHandler = transform.parent.GetComponent<ResultsScreenHandler>();
        if (resultsScreenHandler)
        {
            resultsScreenHandler.showHiddenObjects();
        }

        LevelController.Instance.gameRunning = true;
    }

    public void showFailureScreen()
    {
        Debug.Log("dev--FailureScreenHandler--showFailureScreen游戏失败");
        MyAdvertisementManager.OnShowInnerAds(10);
        GameData.Instance.setAndroidBackButtonAction(continuePressed);
        GameData.Instance.setRootWindowOnStack(gameObject);
        gameObject.SetActive(true);

        // The video revive is offered only on the first failure of a mission and only when a video
        // is ready; otherwise the gem revive is shown with the counter.
        if (GameData.Instance.GetFailureCountInCurrentMission() == 0 && AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasRewardedVideo())
        {
            ReviveForHCButton.gameObject.SetActive(false);
            ReviveForVideoButton.gameObject.SetActive(true);
        }
        else
        {
            ReviveForHCButton.gameObject.SetActive(true);
            ReviveForHCAmountText.text = ReviveForHCAmount.ToString();
            if (GameData.Instance.getGems() < ReviveForHCAmount)
            {
                // Unaffordable revives stay visible but grayed; pressing one still goes to
                // reviveForHC, which reports the shortfall.
                GrayOutRevive();
            }
            LevelController.Instance.hcCounter.ShowCurrencyCounter();
            ReviveForVideoButton.gameObject.SetActive(false);
        }

        // Revive is hidden during the tutorial and when the player is not dead.
        if (!GameData.Instance.isTutorialCompleted() || !LevelController.Instance.player.GetComponent<HealthHandler>().isDead())
        {
            ReviveForHCButton.gameObject.SetActive(false);
            ReviveForVideoButton.gameObject.SetActive(false);
        }

        // Counted after the check above, so the first showing in a mission still reads zero.
        GameData.Instance.IncrementFailureCountInCurrentMission();
    }

    public void hideReviveButtons()
    {
        ReviveForVideoButton.gameObject.SetActive(false);
        ReviveForHCButton.gameObject.SetActive(false);
    }

    private void GrayOutRevive()
    {
        // Grays out by dimming the button group to 60% and tinting both images.
        ReviveForHCButton.GetComponent<CanvasGroup>().alpha = 0.6f;
        ReviveForHCButton.image.color = grayOutColor;
        ReviveHCButtonImage.color = grayOutColor;
    }
}
