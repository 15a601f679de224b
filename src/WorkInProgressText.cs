using UnityEngine;

public class WorkInProgressText : MonoBehaviour
{

	// Use this for initialization
	protected virtual void Start ()
	{
		// Kept alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}
}
