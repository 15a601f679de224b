/*
 * Each frame, reparents the trophy into a snap container while this rect spans past both ends of
 * that container by more than one unit, and returns it to its own parent once that stops. The
 * snapToCenter flag makes reparenting happen only on these transitions.
 */
using UnityEngine;
using UnityEngine.UI;

public class SnapGroup : MonoBehaviour
{
	public ISnapParent snapParent;
	public RectTransform parent;
	public RectTransform trophy;

	bool snapToCenter;

	RectTransform rect;

	Vector3[] cornersSnapParent = new Vector3[4];

	void Awake()
	{
		rect = GetComponent<RectTransform>();
		correctRewardPosition();
	}

	void Update()
	{
		snapTrophyToCenter();
	}

	void snapTrophyToCenter()
	{
		if (snapParent != null)
		{
			Vector3[] cornersParent = new Vector3[4];
			rect.GetWorldCorners(cornersParent);
			snapParent.GetSnapParent().GetWorldCorners(cornersSnapParent);
			// World corners run clockwise from bottom-left, so index 2 gives the top y and index 0
			// gives the bottom y.
			if (!snapToCenter && cornersParent[2].y > (cornersSnapParent[2].y+1) && cornersParent[0].y < (cornersSnapParent[0].y-1))
			{
				trophy.transform.SetParent(snapParent.GetSnapParent());
				trophy.transform.position = snapParent.GetSnapParent().position;
				snapParent.GetSnapParent().sizeDelta = trophy.sizeDelta;

				snapToCenter = true;
			}
			else if (snapToCenter)
			{
				if (!(cornersParent[2].y > (cornersSnapParent[2].y + 1) && cornersParent[0].y < (cornersSnapParent[0].y -1)))
				{
					trophy.transform.SetParent(parent);
					correctRewardPosition();

					snapToCenter = false;
				}
			}
		}
	}

	void correctRewardPosition()
	{
		Vector3[] cornersReward = new Vector3[4];
		trophy.GetWorldCorners(cornersReward);
		Vector3[] cornersParent = new Vector3[4];
		rect.GetWorldCorners(cornersParent);

		if (cornersReward[2].y > cornersParent[2].y)
		{
			// Example: with this rect's top at y 500, an overflowing trophy gets position y 498.
			// The bottom check runs after this one and wins if both ends overflow.
			trophy.position = new Vector3(trophy.position.x, cornersParent[2].y - 2, trophy.position.z);
		}
		if (cornersReward[0].y < cornersParent[0].y)
		{
			trophy.position = new Vector3(trophy.position.x, cornersParent[0].y + 2, trophy.position.z);
		}
	}
}
