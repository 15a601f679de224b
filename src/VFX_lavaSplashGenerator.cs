/*
 * Every few seconds, turns on a randomly chosen lava splash effect and then draws a new wait time.
 * Integer Random.Range excludes its upper bound, so maxDelay itself is never drawn; for example,
 * delays of 3 and 5 give a wait of 3 or 4 seconds.
 */
using UnityEngine;

public class VFX_lavaSplashGenerator : MonoBehaviour
{
	[SerializeField]
	private ParticleSystem[] lavaSplashEffect;
	[SerializeField][Range(1, 25)]
	private int minDelay;
	[SerializeField][Range(1, 25)]
	private int maxDelay;

	private int timeToWait;
	private float timeStamp;
	
	void Start () 
	{
		timeStamp = Time.time;
		timeToWait = Random.Range (minDelay, maxDelay);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Time.time - timeStamp > timeToWait)
		{
			timeStamp = Time.time;
			timeToWait = Random.Range (minDelay, maxDelay);
			int randomIndex = Random.Range (0, lavaSplashEffect.Length);
			lavaSplashEffect [randomIndex].gameObject.SetActive (true);
		}
	}
}
