/*
 * Sets the camera's orthographic size to ten times the screen's width-to-height ratio.
 */
using UnityEngine;

public class InitOrtographicSize : MonoBehaviour
{
	public void Start()
	{
		GetComponent<Camera>().orthographicSize = (float)Screen.width / (float)Screen.height * 10f;
	}
}
