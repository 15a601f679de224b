/*
 * Keeps one MenuPanel from a set visible at a time. Start shows InitialMenuPanel instantly, and
 * ChangeActivePanel hides every other listed panel, resets the top-bar XP display and then fades
 * in the requested panel. Every call also records the panel as the root window and logs the
 * navigation.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class MenuPanelsManager : MonoBehaviour {

    public List<MenuPanel> MenuPanels;
    public MenuPanel InitialMenuPanel;

    public MenuPanel currentActivePanel { get; private set;}

    public void Start(){
        currentActivePanel = InitialMenuPanel;
        currentActivePanel.ShowWithoutAnimation();

        GameData.Instance.setRootWindowOnStack(currentActivePanel.gameObject);
        GameData.Instance.FadeInGlobalVolume();
    }

    public void ChangeActivePanel(MenuPanel activePanel){

        // The root window is set and the logs below are written even when the requested panel is
        // already active; only the switch itself is skipped.
        GameData.Instance.setRootWindowOnStack(activePanel.gameObject);

        if (currentActivePanel != activePanel) {

            for (int i=0; i<MenuPanels.Count; i++) {
                if (MenuPanels[i] != activePanel) {
                    MenuPanels[i].Hide();
                }
            }

            GameData.Instance.setTopBarUpgradedXp(0);
            GameData.Instance.setTopBarAfterClosedUpgrade();

            activePanel.Show();
            currentActivePanel = activePanel;
        }

        CrashlyticsHelper.Log("Player navigates to " + activePanel.name);
        CrashlyticsHelper.SetKeyValue("Active_Panel", activePanel.name);
    }

}
