// The production progress shown over a base building: a root object and a fill image that SetProgress sets (0..1).
using UnityEngine;
using UnityEngine.UI;

public class BaseBuildingCrystalProgressHandler : MonoBehaviour
{
	public GameObject CrystalsProgressRoot;
	public Image ProgressFillImage;

	private float progress;

	public float Progress
	{
		get { return progress; }
	}

	public void SetProgress(float value)
	{
		progress = Mathf.Clamp01(value);
		if (ProgressFillImage != null)
		{
			ProgressFillImage.fillAmount = progress;
		}
	}
}
