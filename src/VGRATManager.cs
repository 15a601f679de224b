/*
 * Destroys its own GameObject during Awake, removing it from the scene.
 */
using UnityEngine;

public class VGRATManager : MonoBehaviour
{
	private void Awake()
	{
		Destroy(gameObject);
	}
}
