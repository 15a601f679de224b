using System.Collections;
using UnityEngine;

/// <summary>
/// The "base tutorial complete" screen: Show displays it for a number of seconds (real time), then
/// hides it.
/// </summary>
public class BaseBuildingTutorialCompleteScreenHandler : MonoBehaviour
{
	public GameObject ScreenRoot;

	private GameObject Root
	{
		get { return ScreenRoot != null ? ScreenRoot : gameObject; }
	}

	public void Show(float duration)
	{
		Root.SetActive(true);
		if (Root != gameObject)
		{
			StopAllCoroutines();
			StartCoroutine(HideAfter(duration));
		}
		else
		{
			Invoke("Hide", duration);
		}
	}

	private IEnumerator HideAfter(float duration)
	{
		yield return new WaitForSecondsRealtime(duration);
		Hide();
	}

	public void Hide()
	{
		Root.SetActive(false);
	}
}
