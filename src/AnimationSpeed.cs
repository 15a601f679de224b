/*
 * Sets the playback speed of every state in the sibling Animation component to Speed, once, during
 * Awake.
 */
using UnityEngine;

public class AnimationSpeed : MonoBehaviour
{
	public float Speed = 0.1f;
	
    protected virtual void Awake()
    {
		Animation animation = GetComponent<Animation>();

		foreach (AnimationState state in animation)
		{
			state.speed = Speed;
		}
    }

}
