/*
 * Runs the failure screen of a base-building attack, offering a revive for a rewarded ad or for
 * gems, or a return to the base or menu. showFailureScreen registers the back button and activates
 * the screen. OnEnable then picks the ad or gem revive buttons from
 * BaseController.NextReviveForAdIfAvailable, which is cleared when no rewarded video is ready.
 * Both revive paths end in revivePlayer, which hides the screen, charges gems only when paid, and
 * reactivates the player. A successful ad revive clears the flag, so later failures offer only the
 * gem revive.
 */
using UnityEngine;

public class BaseBuildingFailureScreenHandler : MonoBehaviour
{
    public GameObject ReviveVideoButtonGroup;
    public GameObject ReviveHCButtonGroup;

    public int GemsForRevive = 5;

    /// <summary>
    /// This is looked up by object name in both Start and OnEnable, because OnEnable can run before
    /// Start.
    /// </summary>
    BaseController BaseController;

    private void Start()
    {
        BaseController = GameObject.Find("BaseController").GetComponent<BaseController>();
    }

    /// <summary>
    /// The flag is only ever cleared here, never set, so once no video is available the gem buttons
    /// stay.
    /// </summary>
    private void ButtonsUpdate()
    {
        if (AdvertisementManager.Instance != null)
        {
            if (!AdvertisementManager.Instance.HasRewardedVideo())
                BaseController.NextReviveForAdIfAvailable = false;
        }

        if (BaseController.NextReviveForAdIfAvailable)
        {
            ReviveVideoButtonGroup.SetActive(true);
            ReviveHCButtonGroup.SetActive(false);
        }
        else
        {
            ReviveVideoButtonGroup.SetActive(false);
            ReviveHCButtonGroup.SetActive(true);
        }
    }

    public void OnEnable()
    {
        if(BaseController == null)
            BaseController = GameObject.Find("BaseController").GetComponent<BaseController>();

        ButtonsUpdate();
    }

    /// <summary>
    /// Time scale is reset to 1 before the transition, so the main menu does not start paused.
    /// </summary>
    public void BackToMenuPressed()
    {
        BaseController.FinishAttack();
        AndroidBackButtonManager.Instance.ClearAndroidBackButton();
        gameObject.SetActive(false);
        Time.timeScale = 1;
        TransitionManager.Instance.transitionTo("MainMenu");
    }

    public void BackToBasePressed()
    {
        AndroidBackButtonManager.Instance.ClearAndroidBackButton();
        BaseController.RestartBaseWhilePlayingAttack();
    }

    /// <summary>
    /// Without enough gems the player stays on this screen, and the gems shop opens with argument 2
    /// over a black background.
    /// </summary>
    public void reviveForHC()
    {
        if (GameData.Instance.getGems() >= GemsForRevive)
        {
            AndroidBackButtonManager.Instance.ClearAndroidBackButton();
            revivePlayer(true);
        }
        else
        {
            BaseController.SetGemsShopBackgroundFullBlack();
            BaseController.ShowGemsShop(2);
        }
    }

    /// <summary>
    /// Analytics events are sent before the ad. The revive happens only if the callback reports
    /// success; a missing manager or video swaps in the gem buttons.
    /// </summary>
    public void reviveForVideo()
    {
        if (AdvertisementManager.Instance != null)
        {
            if (AdvertisementManager.Instance.HasRewardedVideo())
            {
                var swrveParams = new SWRVE.EventBuilder();
                swrveParams.AddParam("where", "basebuildingrevive");
                SWRVE.SendEvent("ads.rewardedShow", swrveParams);

                var eventValues = new System.Collections.Generic.Dictionary<string, string>();
                eventValues.Add("where", "basebuildingrevive");
                SelroVex.AppsFlyerIntegration.TrackEvent("ad_reward", eventValues);
                SelroVex.AppsFlyerIntegration.TrackEvent("ad_show", eventValues);

                AdvertisementManager.Instance.ShowRewardedVideo(success =>
                {
                    var closeParams = new SWRVE.EventBuilder();
                    closeParams.AddParam("where", "basebuildingrevive");
                    closeParams.AddParam("rewarded", success ? 1 : 0);
                    SWRVE.SendEvent("ads.rewardedClose", closeParams);
                    if (success)
                    {
                        AndroidBackButtonManager.Instance.ClearAndroidBackButton();
                        revivePlayer();
                        BaseController.NextReviveForAdIfAvailable = false;
                    }
                });
            }
            else
            {
                ReviveVideoButtonGroup.SetActive(false);
                ReviveHCButtonGroup.SetActive(true);
            }
        }
        else
        {
            ReviveVideoButtonGroup.SetActive(false);
            ReviveHCButtonGroup.SetActive(true);
        }
    }

    /// <summary>
    /// The screen hides first. Gems are spent and saved only when a LevelController is found;
    /// otherwise nothing else happens.
    /// </summary>
    public void revivePlayer(bool Paid = false)
    {
        gameObject.SetActive(false);

        GameObject levelController = GameObject.Find("LevelController");
        if (levelController != null)
        {
            if(Paid)
            {
                GameData.Instance.spendGems(GemsForRevive);
                GameData.Instance.savePlayerData();
                
                SWRVE.SendUserAttributes(false);
                // Reports a purchase of GemsForRevive gems, by default 5, under the item name
                // Revive_Base.
                SWRVE.SendPurchase("Revive_Base", "HC", GemsForRevive, 1);

                BaseController.GemsAmountDecreesedFX();
            }            

            levelController.GetComponent<BaseBuildingLevelController>().ReactivatePlayer();
        }
    }

    public void showFailureScreen()
    {
        AndroidBackButtonManager.Instance.SetAndroidBackButton(BackToMenuPressed);
        GameData.Instance.setRootWindowOnStack(gameObject);
        gameObject.SetActive(true);
    }
}
