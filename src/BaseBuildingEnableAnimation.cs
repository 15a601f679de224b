using UnityEngine;

/// <summary>
/// Lets the base building list's animation run only while this component is enabled (the base
/// tutorial turns it off).
/// </summary>
public class BaseBuildingEnableAnimation : MonoBehaviour
{
	void OnEnable()
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.enabled = true;
		}
	}

	void OnDisable()
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.enabled = false;
		}
	}
}
