using UnityEngine;

/// <summary>
/// The small icon over a base slot: "build" on an empty slot, "upgrade" while the building can
/// still level up, nothing at the top level.
/// </summary>
public class BaseBuildingSmallBuildIconHandler : MonoBehaviour
{
	public GameObject BuildIcon;
	public GameObject UpgradeIcon;

	[HideInInspector] public int SlotId = -1;

	public void SetActiveIconBasedOnLevel(int level, int maxLevel)
	{
		if (BuildIcon != null)
		{
			BuildIcon.SetActive(level == 0);
		}
		if (UpgradeIcon != null)
		{
			UpgradeIcon.SetActive(level > 0 && level < maxLevel);
		}
	}
}
