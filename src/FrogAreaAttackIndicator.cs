/*
 * Shows an area-attack warning that pops in, fills TimerImage over ExplosionTime seconds, fades
 * its sprite out and then destroys itself. A single coroutine sequences these steps with iTween
 * tweens, whose onupdate callbacks invoke updateTimer and fadeAlpha by name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FrogAreaAttackIndicator : MonoBehaviour {


	public Image TimerImage;
    private SpriteRenderer spriteRenderer;
	
	public float ExplosionTime = 4;
	private void Start(){
		// The coroutine runs only up to its first yield here, so spriteRenderer is assigned on the
		// next line before the fade step reads it.
		StartCoroutine(areaAttackCoroutine());
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
	}
	

	IEnumerator areaAttackCoroutine(){
		
		float timetoScaleTo = .01f;
		float timeAfterExplosion = 0.2f;
		
		transform.localScale = Vector3.zero; 

		TimerImage.fillAmount = 0;
		
		//Spawn
		iTween.ScaleTo(gameObject, new Hashtable{{"scale", new Vector3(1,1,1)},{"time", timetoScaleTo},{"islocal", true}, {"easetype", iTween.EaseType.easeOutBack}, {"delay", 0.02f} });
		yield return new WaitForSeconds(timetoScaleTo);
		//Wait Explosion
		iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", ExplosionTime, "easeType", iTween.EaseType.linear, "onupdate", "updateTimer" ));
		yield return new WaitForSeconds(ExplosionTime);
		//Aftermath
		iTween.ValueTo (gameObject, new Hashtable {{ "from", spriteRenderer.color.a }, { "to", 0.0f }, { "time", timeAfterExplosion }, { "easetype", iTween.EaseType.linear }, { "onupdate", "fadeAlpha" } });
		yield return new WaitForSeconds(timeAfterExplosion);
		
		//Destroy
		Destroy(gameObject);
	}

	void updateTimer(float value){

		TimerImage.fillAmount = value;
	}

    void fadeAlpha(float value)
    {
		spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, value);
    }
}
