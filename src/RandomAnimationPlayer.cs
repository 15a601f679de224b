using UnityEngine;
using System.Collections;

/// <summary>
/// Plays a randomly chosen clip from the list every 2 to 5 seconds while the object is enabled.
/// </summary>
public class RandomAnimationPlayer : MonoBehaviour {

	//Unity AnimationClip array.
	public AnimationClip[] AnimationClips;

	//Unity Animation component property
	private Animation animationComponent;

	protected virtual void Start () {

		//Get animation component 
		animationComponent = GetComponent<Animation> ();

	}

	/// <summary>
	/// Disabling the object stops the coroutine, and each enable starts a fresh loop.
	/// </summary>
	protected virtual void OnEnable () {

		//Call changeAnimationCyclically coroutine
		StartCoroutine (changeAnimationCyclically ());

	}

	IEnumerator changeAnimationCyclically () {

		while (true) 
		{	
			// The float overload of Random.Range includes both ends, so delays span 2.0 to 5.0
			// seconds.
			float animationWaitDelay = Random.Range (2.0f, 5.0f);

			yield return new WaitForSeconds (animationWaitDelay);

			changeAnimationToRandom();
		}

	}

	private void changeAnimationToRandom () {

		//Get random animationClip index
		int animationIndex = Random.Range(0, AnimationClips.Length);

		//Get AnimationClip by animationIndex
		AnimationClip intAnimationClip = AnimationClips [animationIndex];

		//Play animation
		animationComponent.Play (intAnimationClip.name);

	}
}
