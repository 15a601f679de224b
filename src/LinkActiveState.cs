/*
 * Mirrors this object's active state onto each non-null linked object: Start copies the starting
 * hierarchy state, and enabling or disabling this component switches every linked object on or off
 * with it.
 */
using UnityEngine;

public class LinkActiveState : MonoBehaviour
{
	public GameObject[] linkedObjects;

	void Start()
	{
		for (int i = 0; i < linkedObjects.Length; i++)
		{
			if (linkedObjects[i] != null)
			{
				linkedObjects[i].SetActive(gameObject.activeInHierarchy);
			}
		}
	}

	void OnEnable()
	{
		for (int i = 0; i < linkedObjects.Length; i++)
		{
			if(linkedObjects[i] != null)
			{
				linkedObjects[i].SetActive(true);
			}
		}
	}

	void OnDisable()
	{
		for (int i = 0; i < linkedObjects.Length; i++)
		{
			if (linkedObjects[i] != null)
			{
				linkedObjects[i].SetActive(false);
			}
		}
	}
}
