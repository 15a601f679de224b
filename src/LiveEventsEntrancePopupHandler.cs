/*
 * Entrance popup for one live event. Setup shows the event's title, fee and currency icon, and the
 * start button charges the fee before handing the event to LiveEventsController.playLiveEvent.
 * While the popup is enabled, the Android back button hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsEntrancePopupHandler : MonoBehaviour
{
    //Inspector
    public Text Title;
    public Text entranceFeeValue;
    public Image entranceFeeCurrencyIcon;
    public Sprite currencyCoinIcon;
    public Sprite currencyGemIcon;

    //Member
    private LiveEvent _liveEvent;

    private void OnEnable()
    {
        // The back action only hides the object; OnDisable clears it, so the action doesn't
        // outlive the popup.
        GameData.Instance.setAndroidBackButtonAction(() =>
        {
            this.gameObject.SetActive(false);
        });
    }

    private void OnDisable()
    {
        GameData.Instance.setAndroidBackButtonAction(null);
    }

    public void Setup(LiveEvent Event)
    {
        _liveEvent = Event;

        Title.text = Localizer.text(_liveEvent.eventType);
        entranceFeeValue.text = _liveEvent.entranceFeeCost.ToString();
        // Any currency other than gems shows the coin icon.
        entranceFeeCurrencyIcon.sprite = (_liveEvent.entranceFeeCurrency != GameCurrency.GEMS) ? currencyCoinIcon : currencyGemIcon;
    }

    public void startClicked()
    {
        StartLiveEventMode();
    }

    /// <summary>
    /// A zero fee skips payment. If the player can't afford the fee, the shortfall goes to the
    /// not-enough handler and nothing starts: a cost of 50 with 30 coins reports 20. After paying,
    /// the save and the SWRVE purchase (SC for non-gem fees, HC for gems) come before the event
    /// starts, and the popup then hides itself.
    /// </summary>
    private void StartLiveEventMode()
    {
        if (_liveEvent.entranceFeeCost > 0)
        {
            //Check currency
            if (_liveEvent.entranceFeeCurrency == GameCurrency.COINS)
            {
                if (GameData.Instance.getCoins() >= _liveEvent.entranceFeeCost)
                {
                    GameData.Instance.spendCoins(_liveEvent.entranceFeeCost);
                }
                else
                {
                    GameData.Instance.notEnoughCoinsForPurchase(_liveEvent.entranceFeeCost - GameData.Instance.getCoins());
                    return;
                }
            }
            else if (_liveEvent.entranceFeeCurrency == GameCurrency.GEMS)
            {
                if (GameData.Instance.getGems() >= _liveEvent.entranceFeeCost)
                {
                    GameData.Instance.spendGems(_liveEvent.entranceFeeCost);
                }
                else
                {
                    GameData.Instance.notEnoughGemsForPurchase(_liveEvent.entranceFeeCost - GameData.Instance.getGems());
                    return;
                }
            }
            GameData.Instance.savePlayerData();

            SWRVE.SendPurchase("LiveEvent_EntranceFee", (_liveEvent.entranceFeeCurrency != GameCurrency.GEMS) ? "SC" : "HC", _liveEvent.entranceFeeCost, 1);
        }

        LiveEventsController.Instance.playLiveEvent(_liveEvent);
        gameObject.SetActive(false);
    }
}
