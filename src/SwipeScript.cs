/*
 * Classifies a finished touch as a swipe when it ends less than 0.25 seconds after it began and
 * more than 50 pixels from where it started. The direction is horizontal or vertical, whichever
 * axis moved farther.
 */
using UnityEngine;
using UnityEngine.Scripting;

public class SwipeScript : MonoBehaviour {
	
	/// <summary>
	/// Start state is shared by all touches, so a second finger beginning overwrites the first
	/// finger's start time and position.
	/// </summary>
	private float fingerStartTime = 0.0f;
	private Vector2 fingerStartPos = Vector2.zero;
	
	private bool isSwipe = false;
	private float minSwipeDist 	= 50.0f;
	private float maxSwipeTime 	= 0.25f;
	
	void Start () {
	
	}
	
	void Update (){
		if (Input.touchCount > 0){
			foreach (Touch touch in Input.touches){
				switch (touch.phase)
				{
				case TouchPhase.Began:
					/* this is a new touch */
					isSwipe = true;
					fingerStartTime = Time.time;
					fingerStartPos = touch.position;
					break;
					
				case TouchPhase.Canceled:
					/* The touch is being canceled */
					isSwipe = false;
					break;
					
				case TouchPhase.Ended:

					float gestureTime = Time.time - fingerStartTime;
					float gestureDist = (touch.position - fingerStartPos).magnitude;

					// Example: a touch from (100,100) to (180,130) within 0.2 s moves about 85
					// pixels, over 50, and |x| 80 exceeds |y| 30, so swipeType becomes (1,0).
					if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist){
						Vector2 direction = touch.position - fingerStartPos;
						Vector2 swipeType = Vector2.zero;
						
						if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y)) {
							swipeType = Vector2.right * Mathf.Sign(direction.x);
						} else {
							swipeType = Vector2.up * Mathf.Sign(direction.y);
						}
						
						if (swipeType.x != 0.0f){
							
							if (swipeType.x > 0.0f){
							}
							
							
						}
						
						if (swipeType.y != 0.0f){
							if (swipeType.y > 0.0f){
							}
						}

					}
					break;
				}
			}
		}
	}
}
