/*
 * Shows a popup telling the player how much of a currency they lack, offering to open the shop for
 * that currency or to cancel. Showing it saves the current Android back-button action and installs
 * cancel in its place. Cancel restores the saved action, whereas going to the shop clears it. Each
 * button sends an analytics event before closing the popup.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class NotEnoughCurrencyPopup : PopupHandler
{
    public bool showPopup { get; private set; }

    [Header("Not enough cash Specific")]
    public Text moneyLack;
    public Image currencyImg;
    public Sprite hc;
    public Sprite coins;
    public MenuStateManager stateManager;

    private Action prevBackButton;

    public float timeToDeactivate;

    public void ShowCurrencyPopup(int lackAmount, GameCurrency currency)
    {
        // showPopup acts as a gate. A call while it is false only sets it true, and a call while
        // it is true shows the popup and clears it again. SetActivePopUpFlag sets the gate
        // directly.
        if (!showPopup)
            showPopup = true;
        else
        {
            //Save the previous black button.
            prevBackButton = GameData.Instance.getAndroidBackButton();

            //Set the new one.
            GameData.Instance.setAndroidBackButtonAction(CloseNotEnoughCashPopup);

            //Lock the popup door.
            showPopup = false;

            //Set the messages.
            setMoneyLackText(lackAmount, currency);
            setCurrencySprite(currency);

            //Show the popup.
            string title = Localizer.text("NOT_ENOUGH_" + currency.ToString());
            string desc = Localizer.text("BUY_MORE");
            string okText = Localizer.text("YES");
            string cancelText = Localizer.text("RATE_US_LATER");
            string iconPath = "NotEnoughCash";

            // The OK action opens the shop for the same currency, and cancel runs
            // CloseNotEnoughCashPopup.
            ShowPopup(title, desc, iconPath,
                okText, cancelText, string.Empty, string.Empty, false, false, false,
                () =>
                {
                    goToShop(currency);
                },
                CloseNotEnoughCashPopup, null);
        }
    }

    public void SetActivePopUpFlag(bool active)
    {
        showPopup = active;
    }

    #region Labels
    private void setMoneyLackText(int lackAmount, GameCurrency currency)
    {
        // Only COINS and GEMS write the text and sprite; any other currency leaves the previous
        // ones in place.
        if (currency.Equals(GameCurrency.COINS))
            moneyLack.text = string.Format(Localizer.text("NO_COINS_POP_PUP"), lackAmount);
        if (currency.Equals(GameCurrency.GEMS))
            moneyLack.text = string.Format(Localizer.text("NO_GEMS_POP_UP"), lackAmount);
    }

    private void setCurrencySprite(GameCurrency currency)
    {
        if (currency.Equals(GameCurrency.COINS))
            currencyImg.sprite = coins;
        if (currency.Equals(GameCurrency.GEMS))
            currencyImg.sprite = hc;
    }

    #endregion

    #region Button Action
    private void goToShop(GameCurrency currency)
    {
        SendEvent("goToStore");
        stateManager.OpenShop(currency);
        // Clears the back action instead of restoring prevBackButton, which is what the cancel
        // path does.
        GameData.Instance.setAndroidBackButtonAction(null);
        ClosePopup();
    }

    private void CloseNotEnoughCashPopup()
    {
        SendEvent("cancel");
        GameData.Instance.setAndroidBackButtonAction(prevBackButton);
        ClosePopup();
    }

    private void SendEvent(string action)
    {
        // Both buttons send the same event name and differ only by the action parameter, either
        // goToStore or cancel.
        var param = new SWRVE.EventBuilder();
        param.AddParam("action", action);
        SWRVE.SendEvent("menu.lackCurrencyPopUp", param);
    }
    #endregion
}
