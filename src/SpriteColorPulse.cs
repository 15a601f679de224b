/*
 * Pulses the SpriteRenderer's color between ColorA and ColorB, using the absolute value of a sine
 * wave shaped by alpha, speed and phase offset.
 */
using UnityEngine;

public class SpriteColorPulse : MonoBehaviour
{
    public Color ColorA;
    public Color ColorB;

    public float alpha;
    public float alphaSpeed;
    public float alphaOffset;

    private SpriteRenderer sprite;

    protected virtual void Awake()
    {
        sprite = GetComponent<SpriteRenderer>();
    }

    protected virtual void Update()
    {
        float a = Mathf.Abs(Mathf.Sin((Time.time * alphaSpeed) + alphaOffset) * alpha);
        sprite.color = Color.Lerp(ColorA, ColorB, a);
    }
}
