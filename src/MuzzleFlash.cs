using UnityEngine;

public class MuzzleFlash : MonoBehaviour {
	
	void OnEnable() {
        // allow self rotation of particle on y
        transform.Rotate(0, Random.Range(0f, 360f), 0);
	}
}
