/*
 * Floats a text five local units upward over two seconds, fades it out during the last 30% of that
 * time, then deactivates its object.
 */
using UnityEngine;
using UnityEngine.UI;
    
public class TextFloatFade : MonoBehaviour, IResetable  {

	public Text text;
	Vector3 initialPosition;
	Vector3 maxPositionOffset = new Vector3(0,5,0);


	public virtual void Animate(){
		initialPosition = transform.localPosition;

	
		// Stopping running tweens lets Animate restart cleanly. iTween calls updateTween and
		// completeTween by name.
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject,
			iTween.Hash("from",0,
			"to",1,
			"time",2f,
			"easetype",iTween.EaseType.easeOutCubic,
			"onupdate","updateTween",
			"oncomplete", "completeTween"
		));
	}

	protected virtual void updateTween(float value){
		transform.localPosition = initialPosition + maxPositionOffset * value;
		// Alpha stays at 1 up to 0.7 and then falls linearly to 0; at 0.85 it is 0.5.
		float fade = value > 0.7f ? 1f - (value -0.7f)/0.3f : 1f;
		text.color = new Color( text.color.r,text.color.g,text.color.b,fade);
	}

	protected virtual void completeTween(){
		gameObject.SetActive(false);
	}

    public void reset()
    {
        
    }
}
