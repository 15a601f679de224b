/*
 * Pulses the line width around its start value on a warped sine, showing any Halo only on positive
 * swings.
 */
using UnityEngine;

public class LaserPulsation : MonoBehaviour {
	public float Speed = 10f;
	public float Size = 0.3f;
	
	private Behaviour halo;
	private LineRenderer line;
	private float baseLineWidth;

	void Start () {
		halo = GetComponent("Halo") as Behaviour;
		line = GetComponent<LineRenderer>();
		baseLineWidth = line.widthMultiplier;
	}
	void Update () {
		
		float sing = Mathf.Sin((Time.time + Mathf.Cos(Time.time)) * Speed);
		
		// Size 0.3 gives 0.7 to 1.3 times the base width.
		line.widthMultiplier = baseLineWidth * (1f + sing * Size);
		

		if (halo) {
			halo.enabled = sing > 0;
		}
	}
}
