using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base shop panel's page snapping: SnapTo moves the shop's horizontal scroll view to a page
/// (e.g. the gems page).
/// </summary>
public class BaseShpPanelSnapHandler : MonoBehaviour
{
	public ScrollRect ScrollRect;
	public int PagesCount = 3;

	private int currentPage;

	public void SnapTo(int page)
	{
		currentPage = Mathf.Clamp(page, 0, Mathf.Max(0, PagesCount - 1));
		if (ScrollRect != null)
		{
			ScrollRect.horizontalNormalizedPosition = PagesCount > 1 ? currentPage / (float)(PagesCount - 1) : 0f;
		}
	}
}
