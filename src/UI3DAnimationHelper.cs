using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//Script for animating 3D models that are rendered in 2D UIs, like guardian selection, summmon animations etc...
public class UI3DAnimationHelper : MonoBehaviour {

	public GameObject ObjectToMove;
	Transform target;
	public float speed;

	public List<GameObject> targetList;

	bool moveBack;
	bool Idle;
	int pos = 1;
	public float IdleTime = 2.0f;

	public string IdleAnim;
	public string walkAnim;

	void Start(){

	}

	void Update () {

		if (Idle == false) {

			// pos starts at 1, so the walk begins toward the second point and targetList needs at
			// least two entries.
			target = targetList [pos].transform;

			//The step size is equal to speed times frame time.
			float step = speed * Time.deltaTime;

			// Move our position a step closer to the target.
			ObjectToMove.transform.position = Vector3.MoveTowards (ObjectToMove.transform.position, target.position, step);

			//Rotate towards the point with simple "look at" function
			ObjectToMove.transform.LookAt (target.position);

			//When we reach the point...
			if (ObjectToMove.transform.position == target.position) {

				//Increase pos, this variable is used for accessing the list of points, moving to the next point in line
				if (moveBack == false) {
						// pos only advances on the outward pass; on the way back it is lowered
						// below instead.
						pos++;
				}

				//If we are past the last point in the list
				if (pos == targetList.Count) {

					// With 4 points pos is 4 here and the decrement below makes it 3 in the same
					// frame, so the return leg targets the last point again and steps back from
					// there.
					pos = targetList.Count;
					moveBack = true;

					Idle = true;
					// Passing false means IdleFor clears Idle when it finishes, so walking resumes
					// after IdleTime seconds.
					StartCoroutine (IdleFor (IdleTime, false));

				}

				//If you want the animation to move back and play the same order of points reversed
				if (moveBack) {
					pos--;
				}

				//If we are at the end of the array, make us want to move to the first point again 
				if (pos < 0) {

					pos = 0;
					moveBack = false;

					//Idle for a while before moving to the first target
					Idle = true;
					// After this pause the walk goes out again from index 0.
					StartCoroutine (IdleFor (IdleTime, false));

				}

			}
		}
	}


	//Wait for x amount of seconds before starting animations again, used for when it gets to the last toearch point and it needs to walk back to the start position
	IEnumerator IdleFor(float waitTime, bool move) {

		// Needs an Animation component on ObjectToMove holding clips named IdleAnim and walkAnim.
		ObjectToMove.GetComponent<Animation> ().Play (IdleAnim);

		yield return new WaitForSeconds(waitTime);

		Idle = move;

		ObjectToMove.GetComponent<Animation> ().Play (walkAnim);


	}

}
