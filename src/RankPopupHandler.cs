/*
 * On enable, reports entering the rank menu and lets the Android back button close this popup;
 * disabling clears that action.
 */
using UnityEngine;

public class RankPopupHandler : MonoBehaviour
{
	void OnEnable()
	{
		SWRVE.SendEvent("menu.enterRank", null);
		GameData.Instance.setAndroidBackButtonAction(() =>
		{
			gameObject.SetActive(false);
		});
	}

	private void OnDisable()
	{
		GameData.Instance.setAndroidBackButtonAction(null);
	}
}
