/*
 * Highlights one navigation button at a time and moves a Ribbon under it along the chosen axis,
 * tweening between positions with iTween. It refreshes the skill notification handlers when
 * GameData reports tokens added or a skill upgraded, or after a scheduled delay. At start it
 * scales the live events button out of view.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MenuNavigationBar : MonoBehaviour
{
    //Buttons connected to Navigation bar, need implement colorize(bool bool) method
    public List<NavigationButton> NavigationButtons;
    //Ribbon is partial background UI element that shows on chosen button.
    public RectTransform Ribbon;

    public List<SkillsNotificationHandler> NotificationHandlers;

    //Horizontal, if set to true Ribbon going to scroll horizontally
    public bool horizontal = false;
    //Vertical, if set to true Ribbon going to scroll vertically
    public bool vertical = true;

    private NavigationButton currentActiveButton;

    //metoda wywoływana na start, metoda do inicjalizacji
    public void Start()
    {
        // NavigationButtons must hold at least one button, because First throws on an empty list.
        currentActiveButton = null;
        // When vertical, the first button becomes current without moving the ribbon; otherwise
        // ChangeActiveButton places it.
        if (!vertical)
            ChangeActiveButton(NavigationButtons.First());
        else currentActiveButton = NavigationButtons.First();
        // In the horizontal path there is no current button yet, so changeActiveButton colorizes
        // the first button on and then off again. This call turns it back on.
        currentActiveButton.Colorize(true);
        HideActivityButton();
    }

    public void ScheduleUpdateNotifications(int timeInSeconds)
    {
        // Invoke looks the method up by name, so renaming UpdateNotificationsStatus breaks this
        // call.
        Invoke("UpdateNotificationsStatus", timeInSeconds);
    }

    public void UpdateNotificationsStatus()
    {
        for (int i = 0; i < NotificationHandlers.Count; ++i)
        {
            NotificationHandlers[i].UpdateNotificationStatus();
        }
    }

    public void HideActiveButtonHighlight()
    {
        currentActiveButton.Colorize(false);
        Ribbon.gameObject.SetActive(false);
    }

    public void ChangeActiveButton(NavigationButton navigationButton)
    {
        // The ribbon is turned on even when the same button is chosen again, which undoes
        // HideActiveButtonHighlight.
        Ribbon.gameObject.SetActive(true);
        if (currentActiveButton != navigationButton)
        {
            changeActiveButton(navigationButton);
        }
    }

    private void changeActiveButton(NavigationButton navigationButton)
    {
        //BARDZO NIEBEZPIECZNE - poniżej jest mieszana implementacja poziomego i pionowego MenuNavigationBar;
        //Nie wiem jak to rozdzielić więc musze po prostu nazywać zmiany poprawnie
        for (int i = 0; i < NavigationButtons.Count; ++i)
        {
            if (NavigationButtons[i] == navigationButton)
            {
                float newPosition = 0;
                float oldPosition = 0;

                // With both flags set, the horizontal values are read last and win.
                if (vertical)
                {
                    newPosition = NavigationButtons[i].transform.localPosition.y;
                    oldPosition = Ribbon.localPosition.y;
                }

                if (horizontal)
                {
                    newPosition = NavigationButtons[i].transform.localPosition.x;
                    oldPosition = Ribbon.localPosition.x;
                }

                if (Ribbon.gameObject.activeSelf)
                {
                    // Stops any running tween on this object so two ribbon moves never overlap.
                    iTween.Stop(gameObject);
                    // iTween calls updateRibbonPosition by name each frame with values going from
                    // the ribbon's current coordinate to the button's over 0.25 s.
                    iTween.ValueTo(gameObject, iTween.Hash
                    (
                        "from", oldPosition,
                        "to", newPosition,
                        "time", .25f,
                        "easeType", iTween.EaseType.easeInOutSine,
                        "onupdate", "updateRibbonPosition"
                    ));
                }
                else
                {
                    if (vertical) Ribbon.localPosition = new Vector3(0, newPosition);
                    if (horizontal) Ribbon.localPosition = new Vector3(newPosition, 0);
                }
            }
        }

        navigationButton.Colorize(true);

        // A null current button, as on the first horizontal call, falls back to the first button.
        if (currentActiveButton == null)
            currentActiveButton = NavigationButtons.First();

        currentActiveButton.Colorize(false);
        currentActiveButton = navigationButton;
    }

    private void updateRibbonPosition(float value)
    {
        // The other local coordinate is forced to zero on every update.
        if (vertical) Ribbon.localPosition = new Vector3(0, value);
        if (horizontal) Ribbon.localPosition = new Vector3(value, 0);
    }

    void OnEnable()
    {
        // Subscriptions made here are removed in OnDisable, so a disabled bar gets no updates.
        // Both steps are skipped when no GameData instance exists.
        if (GameData.Instance)
        {
            GameData.Instance.TokensAdded += UpdateNotificationsStatus;
            GameData.Instance.SkillUpgraded += UpdateNotificationsStatus;
        }
    }

    void OnDisable()
    {
        if (GameData.Instance)
        {
            GameData.Instance.TokensAdded -= UpdateNotificationsStatus;
            GameData.Instance.SkillUpgraded -= UpdateNotificationsStatus;
        }
    }

    private void HideActivityButton()
    {
        Debug.Log("haha--MenuNavigationBar--HideActivityButton隐藏现场活动按钮");
        // Scaling to zero hides LiveEvents while leaving it active; nothing happens if the path is
        // missing.
        if (transform.Find("NavigationBarBackground/GroupParent/LiveEvents"))
        {
            transform.Find("NavigationBarBackground/GroupParent/LiveEvents").localScale = Vector3.zero;
        }
    }
}
