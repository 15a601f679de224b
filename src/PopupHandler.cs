/*
 * Drives one reusable modal popup with up to three buttons, an optional close button and an
 * optional text input. A caller fills it through ShowPopup, ShowPopupTripleButtonWithClose or the
 * localisation-ID variant, which activate the object and store the button callbacks. Enabling
 * pushes the popup on GameData's window stack and plays a scale-in tween, and disabling pops it.
 * Button clicks run their callback and, while AutoCloseOnButtonClick is set, close the popup,
 * which clears the callbacks and deactivates the object. Escape runs the close, back or ok
 * callback, in that order of preference.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PopupHandler : MonoBehaviour
{
    [Header("Popup buttons")]
    public Button BackButton;
    public Image BackButtonImage;
    public Button OkButton;
    public Image OkButtonImage;
    public Button AdditionalButton;
    public Image AdditionalButtonImage;
    public Text BackButtonText;
    public Text OkButtonText;
    public Text AdditionalButtonText;
    public Color BackButtonColor;
    public Color OkButtonColor;
    public Color AdditionalButtonColor;

    [Header("Popup messages")]
    public Text HeaderText;
    public Text PopupText;
    public InputField mainInputField;
    public Text mainInputFieldPlaceholder;

    /// <summary>
    /// ClosePopup resets all four to null; the Show methods overwrite the first three, and only
    /// ShowPopupTripleButtonWithClose also sets OnClose.
    /// </summary>
    private Action OnOk;
    private Action OnBack;
    private Action OnAdditional;
    private Action OnClose;

    /// <summary>
    /// Captured in OnEnable and reapplied by each Show call, so the background keeps the tint it
    /// had when the popup was enabled.
    /// </summary>
    private Color backgroundColor;
    public Image BackgroundImage;
    public GameObject CloseButton;
    
    /// <summary>
    /// Reset by ClosePopup. While it is set, Update ignores Escape, and OnEnable and OnDisable
    /// install and remove a no-op Android back handler. OnEnable reads it only at activation, so it
    /// has to be set before the popup is shown.
    /// </summary>
    private bool AndroidBackButtonDisabled = false;

    // closes the popup after any button click
    public bool AutoCloseOnButtonClick = true;

    public bool IsOpened()
    {
        // activeSelf ignores the parents, so this reports true even when a parent is inactive.
        return gameObject.activeSelf;
    }

    public void DisableAndroidBackButton()
    {
        AndroidBackButtonDisabled = true;
    }

    #region Unity methods

    private void OnEnable()
    {
        // The button tints are reapplied from the color fields on every activation.
        OkButtonImage.color = OkButtonColor;
        BackButtonImage.color = BackButtonColor;

        AdditionalButtonImage.color = AdditionalButtonColor;

        backgroundColor = BackgroundImage.color;

        // Pairs with popLastWindowFromStack in OnDisable, so each activation and deactivation
        // keeps the shared window stack balanced.
        GameData.Instance.pushWindowOnStack(this.gameObject);

        // Resetting the scale first makes ScaleFrom tween from 2.5 times down to normal size, even
        // if an earlier tween was cut off.
        gameObject.transform.localScale = Vector3.one;
        Debug.Log("dbg--PopupHandler--OnEnable");
        // ignoretimescale lets the 0.25 s spring play while the game is paused.
        iTween.ScaleFrom(gameObject, iTween.Hash("easeType", iTween.EaseType.spring, "scale", new Vector3(2.5f, 2.5f, 2.5f), "time", 0.25f, "islocal", true, "movetopath", false, "ignoretimescale", true));

        if(AndroidBackButtonDisabled && AndroidBackButtonManager.Instance != null) {
            AndroidBackButtonManager.Instance.SetAndroidBackButton(() => {
                // don't do anything atm
            });
        }
    }

    private void Update()
    {
        // Because && evaluates left to right, executeAndroidBackButtonAction runs on every Escape
        // press, even when the back button is disabled. The popup handles Escape only when that
        // call returns false.
        if (Input.GetKeyDown(KeyCode.Escape) && !GameData.Instance.executeAndroidBackButtonAction() && !AndroidBackButtonDisabled)
        {
            Debug.Log("dbg--PopupHandler--Escape");
            OnBackButton();
        }
    }

    private void OnDisable()
    {
        if(AndroidBackButtonDisabled && AndroidBackButtonManager.Instance != null) {
            AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
        }

        GameData.Instance.popLastWindowFromStack();
    }
    #endregion

    #region show popup and set contents

    /// <summary>
    /// Resolves each ID through Localizer, turning literal \N sequences in the body into newlines,
    /// and records the IDs on any LocalizeThis components. It then passes everything to ShowPopup.
    /// Null back and additional IDs give null labels.
    /// </summary>
    public void ShowPopupBasedOnLocalisationIDs(string _headerTextId, string _popupTextId, string _popupTitle,
            string _okButtonId, string _backButtonId, string _additionalButtonId, string inputPlaceholder,
            bool _onlyOkButton = true, bool _addAdditionalButton = false, bool _addInputField = false,
            Action _ok = null, Action _back = null, Action _additional = null)
    {
        var headerText = Localizer.text(_headerTextId);
        var popupText = Localizer.text(_popupTextId).Replace(@"\N", "\n");
        var okButton = Localizer.text(_okButtonId);
        var backButton = _backButtonId != null ? Localizer.text(_backButtonId) : null;
        var additionalButton = _additionalButtonId != null ? Localizer.text(_additionalButtonId) : null;

        SetLocalization(HeaderText.gameObject, _headerTextId);
        SetLocalization(PopupText.gameObject, _popupTextId);
        SetLocalization(OkButton.gameObject, _okButtonId);
        SetLocalization(AdditionalButton.gameObject, _additionalButtonId);
        SetLocalization(BackButton.gameObject, _backButtonId);

        ShowPopup(headerText, popupText, _popupTitle, okButton, backButton, additionalButton,
                inputPlaceholder, _onlyOkButton, _addAdditionalButton, _addInputField, _ok, _back, _additional);
    }

    /// <summary>
    /// Looks for a LocalizeThis on the object or, failing that, among its children, and stores the
    /// ID on it. If that component has not localised yet and carries a Text, the raw ID is written
    /// into the Text.
    /// </summary>
    private void SetLocalization(GameObject obj, string lockitId)
    {
        var localizeThis = obj.GetComponent<LocalizeThis>();
        if (localizeThis == null)
        {
            localizeThis = obj.GetComponentInChildren<LocalizeThis>();
        }
        var text = localizeThis != null ? localizeThis.GetComponent<Text>() : null;

        if (text != null && localizeThis != null && !localizeThis.HasBeenLocalized)
        {
            text.text = lockitId;
        }
        if (localizeThis != null)
        {
            localizeThis.StringId = lockitId;
        }
    }

    public void ShowPopup(string _headerText, string _popupText, string _popupTitle, 
            string _okButton, string _backButton, string _additionalButton, string inputPlaceholder,
            bool _onlyOkButton = true, bool _addAdditionalButton = false, bool _addInputField = false,
            Action _ok = null, Action _back = null, Action _additional = null)
    {
        Debug.Log("dbg--PopupHandler--ShowPopup");

        // Activation runs OnEnable synchronously, so the window is pushed and tinted before the
        // contents below are set.
        gameObject.SetActive(true);

        // ClosePopup restores the name "Popup".
        gameObject.name = _popupTitle;

        CloseButton.SetActive(false);

        // With _onlyOkButton true, which is the default, both the back and additional buttons are
        // hidden. The additional button shows only when _onlyOkButton is false and
        // _addAdditionalButton is true.
        BackButton.gameObject.SetActive(!_onlyOkButton);
        AdditionalButton.gameObject.SetActive(!_onlyOkButton && _addAdditionalButton);

        // A null header or body leaves the previous text in place, so a reused popup keeps the
        // last content for that part.
        if (_headerText != null)
        {
            HeaderText.text = _headerText;
        }

        if (_popupText != null)
        {
            PopupText.text = _popupText;
        }

        if(mainInputField != null)
        {
            mainInputField.gameObject.SetActive(_addInputField);
            mainInputFieldPlaceholder.text = inputPlaceholder;
        }

        // Labels are assigned unconditionally, so a null _backButton empties the back label.
        OkButtonText.text = _okButton;
        BackButtonText.text = _backButton;

        // Without the additional button, its old label stays on the hidden button.
        if (_addAdditionalButton)
        {
            AdditionalButtonText.text = _additionalButton;
        }

        // OnClose is left as it was, so a handler set earlier through SetOnCloseAction stays in
        // effect and Escape prefers it.
        OnOk = _ok;
        OnBack = _back;
        OnAdditional = _additional;

        BackgroundImage.color = backgroundColor;

        BackButton.GetComponent<Image>().color = BackButtonColor;
        // GetComponentsInChildren also returns the button's own Image, so every Image on and under
        // the button ends at the color times 0.9, with alpha scaled too.
        BackButton.GetComponentsInChildren<Image>().ToList().ForEach(x => x.color = BackButtonColor * 0.9f);
    }

    /// <summary>
    /// Shows all three buttons and the close button, hides the input field, and takes the back
    /// button tint as a parameter. It always assigns OnClose, which is null when _close is omitted.
    /// </summary>
    public void ShowPopupTripleButtonWithClose(string _headerText, string _popupText, string _popupTitle, string _okButton, 
            string _backButton, string _additionalButton, Color backButtonColor, Action _ok = null, Action _back = null, 
            Action _additional = null, Action _close = null)
    {
        Debug.Log("dbg--PopupHandler--ShowPopupTripleButtonWithClose"); 

        gameObject.SetActive(true);

        gameObject.name = _popupTitle;

        CloseButton.SetActive(true);

        BackButton.gameObject.SetActive(true);
        AdditionalButton.gameObject.SetActive(true);

        if (_headerText != null)
        {
            HeaderText.text = _headerText;
        }

        if (_popupText != null)
        {
            PopupText.text = _popupText;
        }

        if(mainInputField != null)
        {
            mainInputField.gameObject.SetActive(false);
        }

        OkButtonText.text = _okButton;
        BackButtonText.text = _backButton;

        AdditionalButtonText.text = _additionalButton;

        OnOk = _ok;
        OnBack = _back;
        OnAdditional = _additional;
        OnClose = _close;

        BackgroundImage.color = backgroundColor;

        BackButton.GetComponent<Image>().color = backButtonColor;
        BackButton.GetComponentsInChildren<Image>().ToList().ForEach(x => x.color = backButtonColor * 0.9f);
    }

    #endregion

    /// <summary>
    /// Keeps only characters that char.IsLetterOrDigit accepts, so "Ann 3!" becomes "Ann3".
    /// </summary>
    public void UpdateField()
    {
        string nameString = mainInputField.text;
        string filteredString = string.Empty;

        foreach (var _char in nameString)
        {
            if (char.IsLetterOrDigit(_char))
            {
                filteredString += _char;
            }
        }

        mainInputField.text = filteredString;
    }

    // close popup set all Actions to null
    public void ClosePopup()
    {
        // The click and Escape handlers null OnClose before calling here, so this branch runs only
        // when ClosePopup is called directly.
        if (OnClose != null)
        {
            OnClose();
        }

        OnOk = null;
        OnBack = null;
        OnAdditional = null;
        OnClose = null;
        // Restoring auto-close means a caller that turns it off must do so again for each showing.
        AutoCloseOnButtonClick = true;

        gameObject.name = "Popup";
        gameObject.SetActive(false);
        // This is cleared after SetActive(false) because the OnDisable run by that call must still
        // see it set to remove the no-op Android handler.
        AndroidBackButtonDisabled = false;
    }

    public void OnOkClick()
    {
        if (OnOk != null)
        {
            OnOk();
        }

        // The callback runs before the popup closes, so it can still read popup state such as the
        // input field. It can also clear AutoCloseOnButtonClick to keep the popup open.
        if(AutoCloseOnButtonClick) 
        {
            // Nulling OnClose keeps ClosePopup from also running the close callback after a button
            // choice.
            OnClose = null;
            ClosePopup();
        }
    }

    public void OnBackClick()
    {
        if (OnBack != null)
        {
            OnBack();
        }

        if(AutoCloseOnButtonClick) 
        {
            OnClose = null;
            ClosePopup();
        }
    }

    public void OnAdditionalClick()
    {
        if (OnAdditional != null)
        {
            OnAdditional();
        }

        if(AutoCloseOnButtonClick) 
        {
            OnClose = null;
            ClosePopup();
        }
    }

    private void OnBackButton()
    {
        // here goes OnOk, OnBack or OnClose version if close button is active
        if (OnClose != null)
        {
            // Only the first non-null of close, back and ok runs. For example, a popup with only
            // OnOk set treats Escape as ok.
            OnClose();
        } 
        else if (OnBack != null)
        {
            OnBack();
        } 
        else if (OnOk != null)
        {
            OnOk();
        }

        // Closes regardless of AutoCloseOnButtonClick, and nulls OnClose so ClosePopup does not
        // run it a second time.
        OnClose = null;
        ClosePopup();
    }

    public void setNewPlayerName()
    {
        // An empty field uses the placeholder text, which is the inputPlaceholder passed to
        // ShowPopup.
        if (mainInputField.text != string.Empty)
        {
            GameData.Instance.setPlayerName(mainInputField.text);
        }
        else {
            GameData.Instance.setPlayerName(mainInputFieldPlaceholder.text);
        }

        // The name is read back from GameData, so the user property holds what GameData stored.
        // Saving comes last, after the trophy update.
        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("playerName", GameData.Instance.getPlayerName());
        TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().ChangePlayerName);
        GameData.Instance.savePlayerData();
        
        // solves the bug on second attempt to change name of auto generated popup
        AutoCloseOnButtonClick = true;
        ClosePopup();
    }

    public void generateRandomName()
    {
        // Only fills the field; nothing is saved until setNewPlayerName runs.
        var name = PlayerNameGenerator.GenerateNewPlayerName();
        mainInputField.text = name;
    }

    // setters for OnOk, OnBack and OnAdditional and OnClose
    public void SetOnOkAction(Action NewAction)
    {
        OnOk = NewAction;
    }

    public void SetOnBackAction(Action NewAction)
    {
        OnBack = NewAction;
    }

    public void SetOnAdditionalAction(Action NewAction)
    {
        OnAdditional = NewAction;
    }

    public void SetOnCloseAction(Action NewAction)
    {
        // A non-null OnClose makes Escape run it instead of back or ok.
        OnClose = NewAction;
    }

    // getters for OnOk, OnBack and OnAdditional and OnClose
    public Action GetOnOkAction()
    {
        return OnOk;
    }

    public Action GetOnBackAction()
    {
        return OnBack;
    }

    public Action GetOnAdditionalAction()
    {
        return OnAdditional;
    }

    public Action GetOnCloseAction() 
    {
        return OnClose;
    }
}
