using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Follows one finger in the lower left of the screen, moves the joystick under it, and forwards
/// the finger's events.
/// </summary>
public class JoystickPlacer : MonoBehaviour {

	// --------------------
	//  variables
	// --------------------
	
	private GameObject _joystick;
	private JoystickHandler _joystickHandler;

	/// <summary>
	/// Only the first five touches are read; extra fingers are ignored.
	/// </summary>
	const int _maxTrackedTouches = 5;
	private TouchInfo _touchInfo;
	private int _touchId;
	private Vector2 _lastTouchPosition;
	
	private TouchInfo[] _touches;
	private Camera uiCamera;

	// --------------------
	//  functions
	// --------------------
	
	void Start()
	{
		// get components
		_joystick = GameObject.Find("Joystick");
		_joystickHandler = _joystick.GetComponent<JoystickHandler>();

		_touchId = -1;
		_touches = new TouchInfo[_maxTrackedTouches];
		this.uiCamera = LevelController.Instance.uiCamera;
	}

	void Update()
	{
		if( LevelController.Instance.pauseScreen.isPaused() ){
			return;
		}

		// reset updated flag
		for( int i=0; i<_touches.Length; ++i ){
			// This flag is only ever cleared here; the copy in _touchInfo is what marks whether
			// the tracked finger was found.
			_touches[i].updated = false;
		}
		
		// get touch input
		int count = 0;
		var len = Mathf.Min( Input.touchCount, _maxTrackedTouches );
		for( int i=0; i<len; ++i ){
			var touch = Input.GetTouch(i);
			_touches[count++] = new TouchInfo( touch.position, touch.fingerId, touch.phase );
			
			// fingerup event is sometimes received while the finger is still present, but the position is duplicated
			// this is best handled by checking for an event first
			if( _touchId >= 0 && touch.fingerId == _touchId ) {
				if ( touch.phase == TouchPhase.Ended) {
					// NOTE: always send pointerUp straight away. As OnApplicationFocus does not always get called,
					// we do not want to risk any glitches here.
					OnPointerUp(_lastTouchPosition);
					_touchId = -1;
				}
			}
		}
		
		// check for mouse input events only when touch is not supported
		// (this prevents errors with input on iOS)
		if( !Input.touchSupported ){
			
			if( Input.GetMouseButton(0) ){
				// Mouse events share slot 0 and id 0, so on desktop the mouse acts as a single
				// finger; a later check overrides an earlier one in the same frame.
				_touches[0] = new TouchInfo( Input.mousePosition, 0, TouchPhase.Moved );
				count = 1;
			}
			
			if( Input.GetMouseButtonDown(0)  ){
				_touches[0] = new TouchInfo( Input.mousePosition, 0, TouchPhase.Began );
				count = 1;
			}
			
			if( Input.GetMouseButtonUp(0) ){
				_touches[0] = new TouchInfo( Input.mousePosition, 0, TouchPhase.Ended );
				count = 1;
			}
		}
		
		// if tracked touch is set find needed tracking data
		if( _touchId >= 0 ){
			// Cleared first so a finger missing this frame falls into the reset branch below.
			_touchInfo.updated = false;
			for( int i=0; i<count; ++i ) {
				if( _touches[i].id == _touchId ) {
					_touchInfo = _touches[i];
					break;
				}
			}

			// if data was found, process it
			if( _touchInfo.updated ){
				
				_lastTouchPosition = _touchInfo.position;

				// if finger is pressed and moved
				if( _touchInfo.phase == TouchPhase.Moved ) {
					OnDrag( _touchInfo.position );
				}

				// up event is sometimes received while the finger is still present, but the position is duplicated
				// this is best handled by checking for an event first
				else if( _touchInfo.phase == TouchPhase.Ended ) {
					OnPointerUp( _touchInfo.position );
				}
			}

			// no tracking data, reset everything
			else {
				// The tracked finger is gone without an Ended event, so release at its last known
				// position.
				OnPointerUp( _lastTouchPosition );
				_touchId = -1;
			}
		}
		
		// if not tracking a finger, find if a new finger was placed on screen
		if( _touchId < 0 ){

			// With safe-area adjustment the start zone is narrowed to 28% of the screen width
			// instead of 33%.
			var minXSize = (SafeAreaHelper.ScreenHelper.IsAnyAdjustmentNeeded ? 0.28f : 0.33f);
			float fingerMinX = Screen.width * minXSize;

			for( int i=0; i<count; ++i ) {
				TouchInfo info = _touches[i];
				// Only a touch that begins in the lower-left zone takes the stick; if several do,
				// the last one in the list wins.
				if( info.position.x < fingerMinX && info.position.y < Screen.height * 0.5f && info.phase == TouchPhase.Began ) {
					_touchId = info.id;
					OnPointerDown(info.position);
				}
			}
		}
	}
	
	// ------------------------
	//  functions
	// ------------------------
	
	void OnDrag( Vector2 pointerPosition )
	{
		if (LevelController.Instance != null && !LevelController.Instance.gameRunning) return;
		
		// pass drag event to host class
		_joystickHandler.OnDrag( pointerPosition );
	}
	
	void OnPointerDown( Vector2 pointerPosition )
	{
		if (LevelController.Instance != null && !LevelController.Instance.gameRunning) return;
		
		// where it was pressed local coordinates
		Vector2 localPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle( GetComponent<RectTransform>(), pointerPosition, uiCamera, out localPoint );
		
		// move the joystick around clamping to its parents boundaries
		RectTransform joystickRT = _joystick.GetComponent<RectTransform>();
		joystickRT.localPosition = localPoint;
		// Clamped so the whole joystick stays inside its parent's lower-left edges; 9999 just
		// leaves the upper side open.
		joystickRT.anchoredPosition = new Vector2(
			Mathf.Clamp( joystickRT.anchoredPosition.x, joystickRT.sizeDelta.x * 0.5f, 9999 ),
			Mathf.Clamp( joystickRT.anchoredPosition.y, joystickRT.sizeDelta.y * 0.5f, 9999 )
		);

		// pass down event to host class
		_joystickHandler.OnPointerDown( pointerPosition );
	}
	
	void OnPointerUp( Vector2 pointerPosition )
	{
		// pass up event to host class
		_joystickHandler.OnPointerUp( pointerPosition );
	}

	// reset all touches if application changes focus
	// NOTE: we could cancel existing touches, however they can have moved and we want up events for all active touches
	void OnApplicationFocus( bool hasFocus )
	{
		// On regaining focus the tracked finger may already be lifted, so release the stick and
		// stop tracking.
		if( hasFocus && _touchId >= 0 ){

			// send pointer up event early and reset tracking
			if( _joystickHandler != null ){
				_joystickHandler.OnPointerUp( Vector2.zero );
			}
			_touchId = -1;
		}
	}
}
