using UnityEngine;

/// <summary>
/// Destroys its object after DestroyDelay seconds; children are first handed to TargetParent (e.g.
/// pooled bullets back to their pool container) so they survive.
/// </summary>
public class TimedDestroy : MonoBehaviour
{
	public float DestroyDelay = 1f;
	public GameObject TargetParent;

	private float elapsed;

	void Update()
	{
		elapsed += Time.deltaTime;
		if (elapsed < DestroyDelay)
		{
			return;
		}
		if (TargetParent != null)
		{
			while (transform.childCount > 0)
			{
				transform.GetChild(0).SetParent(TargetParent.transform, true);
			}
		}
		Destroy(gameObject);
		enabled = false;
	}
}
