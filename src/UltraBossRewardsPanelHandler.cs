/*
 * Enabling labels the chest reward with localized text and activates it together with the 3D chest
 * panel; disabling hides that 3D panel again.
 */
using UnityEngine;

public class UltraBossRewardsPanelHandler : MonoBehaviour
{
	public GameObject WeaponChest3DPanel;
	public UltraBossRewardsPanelReward ChestReward;

	public void OnDisable()
	{
		if (WeaponChest3DPanel != null)
			WeaponChest3DPanel.SetActive(false);
	}

	public void OnEnable()
	{
		ChestReward.SetRewardText(Localizer.text("WEAPON_CHEST"));
		ChestReward.gameObject.SetActive(true);
		WeaponChest3DPanel.SetActive(true);
	}
}
