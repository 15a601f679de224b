/*
 * Drives an on-screen joystick image from pointer events passed in by JoystickPlacer. OnDrag
 * converts the screen point into the joystick's local space and turns it into stickDirection.
 * Outside a 20-unit dead zone the direction is normalised and the inner circle (child 0) is moved
 * toward it; inside, the direction is zero. The images fade in with iTween when touched and fade
 * out on release once the first tutorial gameplay is done. stickDirection is reset to zero on
 * release and on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class JoystickHandler : MonoBehaviour {

	public Vector2 stickDirection; 
	
	private Image _joystickImage;
	private Image _joystickInnerCircle;

	private Camera uiCamera;

	// ---------------------------
	//  functions
	// ---------------------------

	void Start()
	{
		this.uiCamera = LevelController.Instance.uiCamera;
		_joystickImage = GetComponent<Image>();
		_joystickInnerCircle = transform.GetChild( 0 ).GetComponent<Image>();
		stickDirection = Vector2.zero;
	}

	void Update()
	{

	}

	private void setAlpha(float alpha){
		_joystickImage.color = new Color( 1, 1, 1, alpha );
		_joystickInnerCircle.color = new Color( 1, 1, 1, alpha );
	}

	private float getAlpha(){
		return _joystickImage.color.a;
	}

	private void setAlphaTween( float alpha, float time ){
		// small nudge to steal tween catching alpha change
		_joystickImage.color = new Color( _joystickImage.color.r, _joystickImage.color.b, _joystickImage.color.g, getAlpha() + 0.001f );
		iTween.Stop( gameObject );
		// iTween calls setAlpha by its name string, so renaming that method silently stops the
		// fade.
		iTween.ValueTo(gameObject, iTween.Hash("from", getAlpha(), "to", alpha, "time", time, "onupdate", "setAlpha"));
	}
	
	// ---------------------------
	//  EventSystem functions
	// ---------------------------

	public void OnDrag( Vector2 pointerPosition )
	{
		// get point in local coordinates
		Vector2 localPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle( _joystickImage.rectTransform, pointerPosition, uiCamera, out localPoint );
		
		// calculate stick direction
		stickDirection.x = ( _joystickImage.rectTransform.pivot.x != 1 ) ? localPoint.x * 2 - 1 : localPoint.x * 2 + 1;
		stickDirection.y = ( _joystickImage.rectTransform.pivot.y != 1 ) ? localPoint.y * 2 - 1 : localPoint.y * 2 + 1;
		
		// if min distance is reached
		if( stickDirection.sqrMagnitude > 400 ){

			// Example: a width of 200 and a magnitude of 100 give 0.2, so the inner circle sits 40
			// units out. It can never move more than 0.4 of the size from the centre.
			float percentage = Mathf.Clamp( 0.4f * (stickDirection.magnitude / _joystickImage.rectTransform.sizeDelta.x), 0, 0.4f );
			stickDirection.Normalize();

			// move the inner gray joystick
			_joystickInnerCircle.rectTransform.anchoredPosition = new Vector2(
				stickDirection.x * _joystickImage.rectTransform.sizeDelta.x,
				stickDirection.y * _joystickImage.rectTransform.sizeDelta.y
			) * percentage;
		}
		
		// if min distance is NOT reached
		else {
			stickDirection = Vector2.zero;
		}

		// Only a fully hidden joystick starts the fade-in here, so repeated drags do not restart
		// the tween.
		if( getAlpha() == 0 ){
			setAlphaTween( 1, 0.5f );
		}
	}

	public void OnPointerDown( Vector2 pointerPosition )
	{
		OnDrag( pointerPosition );
		
		// This also catches a joystick that is still partly faded from a previous release.
		if( getAlpha() < 1 ){
			setAlphaTween( 1, 0.5f );
		}
	}

	public void OnPointerUp( Vector2 pointerPosition )
	{
		stickDirection = Vector2.zero;
		_joystickInnerCircle.rectTransform.anchoredPosition = Vector2.zero;
		
		// drop back alpha to allow ui button interactions
		if (getAlpha() > 0 && GameData.Instance.tutorialFirstGameplayCompleted)
			setAlphaTween(0, 1f);
	}

	public void OnDisable()
	{
		stickDirection = Vector2.zero;
	}
}
