/*
 * Pulses scale around the Start value by up to amount/(2π) at a fixed 5 rad/s, and fades the alpha
 * of any Image or Text on the same object. Example: alpha 0.5 gives opacity between 1 and 0.5.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScalePulse : MonoBehaviour
{
	public float amount;
	public float alpha;
	public float alphaSpeed;
	public float alphaOffset;

	Image _image = null;
	Text _text = null;
	Color _color;

	private Vector3 originalScale;
	void Start()
	{
		originalScale = transform.localScale;

		_image = GetComponent<Image>();
		_text = GetComponent<Text>();
		if(_image)
		{
			_color = _image.color;
		}
		if(_text)
		{
			_color = _text.color;
		}
	} // Start

	void Update ()
	{
    	float scale = 1f + ((Mathf.Sin(Time.time * 5f) / (2f * Mathf.PI)) * amount);
		transform.localScale = originalScale * scale;

		if(_image || _text)
		{
			_color.a = 1 - Mathf.Abs(Mathf.Sin(Time.time * alphaSpeed + alphaOffset) * alpha);
			if(_image)
			{
				_image.color = _color;
			}
			if(_text)
			{
				_text.color = _color;
			}
		}
	}
}
