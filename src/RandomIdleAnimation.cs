/*
 * On each ChangeIdleAnimation call, fires the Animator's ChangeAnimation trigger with probability
 * changePercent; the Animator is fetched in Start.
 */
using UnityEngine;

public class RandomIdleAnimation : MonoBehaviour {

	private Animator animator;

	[Range(0f, 1f)]
	[Header("Trigger - ChangeAnimation")]
	public float changePercent;

	// Use this for initialization
	void Start () {
		animator = GetComponent<Animator>();

	}

	public void ChangeIdleAnimation()
    {
		if(Random.value <= changePercent)
        {
			animator.SetTrigger("ChangeAnimation");
        }
    }
}
