/*
 * On Awake the popup moves under the object tagged UICanvas, 250 units below its center, plays its
 * sound unless that is SOUND_NONE, and destroys itself four seconds later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ObjectivePopup : MonoBehaviour 
{
	public Text objectiveName;
	public Text textHead;
	
	public SoundIds soundToPlay = SoundIds.SOUND_OBJECTIVE_COMPLETED;

	// Timer for destroy popup
	public virtual void Awake()
	{
		transform.parent = GameObject.FindGameObjectWithTag("UICanvas").transform;
		transform.localScale = new Vector3(1, 1, 1);
		transform.localPosition = new Vector3(0, -250, 0);
		
		if (soundToPlay != SoundIds.SOUND_NONE) {
			AudioManager.Instance.playSound(soundToPlay);	
		}
		
		StartCoroutine(DestroyPopup());
	}
	
	IEnumerator DestroyPopup()
	{
		// This wait uses scaled time, so a zero time scale keeps the popup up.
		yield return new WaitForSeconds(4f);
		Destroy(gameObject);
	}
}
