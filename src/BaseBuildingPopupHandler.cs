/*
 * Adds a middle resource display to PopupHandler, which ShowResourcesInTheMiddle activates and
 * fills with an amount, doing nothing while the container is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseBuildingPopupHandler : PopupHandler
{
	[Header("Base Building Specific Elements")]
	public GameObject ResourcesInTheMiddle;

	public Text ResourceAmountInTheMiddle;

	public Image ResourceIconImageInTheMiddle;

	public Image HCIconOnButton;

	public void ShowResourcesInTheMiddle(int AmountOfResources)
	{
		if (ResourcesInTheMiddle != null)
		{
			ResourcesInTheMiddle.SetActive(value: true);
			ResourceAmountInTheMiddle.text = AmountOfResources.ToString();
		}
	}
}
