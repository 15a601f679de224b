using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The production progress shown over a base building: a root object and a fill image that
/// SetProgress sets (0..1).
/// </summary>
public class BaseBuildingCrystalProgressHandler : MonoBehaviour
{
	public GameObject CrystalsProgressRoot;
	public Image ProgressFillImage;

	public void SetProgress(float value)
	{
		if (ProgressFillImage != null)
		{
			ProgressFillImage.fillAmount = Mathf.Clamp01(value);
		}
	}
}
