/*
 * A popup that grants a fixed gem reward: Awake fills in the claim label, and on disable the popup
 * adds the gems, clears the popup flag, saves and destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalaxyResetPopupHandler : MonoBehaviour
{
	public Text ClaimButtonText;
	public int gemsToClaim = 100;
    void Awake()
    {
        ClaimButtonText.text = Localizer.text("NEW_CAMPAING_CLAIM_BUTTON").Replace("{0}", gemsToClaim.ToString());
    }
    void OnDisable()
    {
        GameData.Instance.addGems(gemsToClaim, "GalaxyReset", true);
        GameData.Instance.setShouldShowGalaxyResetPopup(false);
        GameData.Instance.savePlayerData();
        Destroy(gameObject);
    }
}
