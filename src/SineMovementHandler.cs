using UnityEngine;
/// <summary>
/// A Sine Wave movement class adopted from LinearMovementHandler
/// </summary>
public class SineMovementHandler : LinearMovementHandler
{
    [Header("Sine Movement Variables")]
    ///<summary> This varaiable means how much in degress your
    ///forward vector will be rotated in plus and negative </summary>
    [Tooltip("This varaiable means how much in degress your forward vector will be rotated in plus and negative")]
    public float Amplitude = 60.0f;

    ///<summary> Amplitude in seconds</summary>
    [Tooltip("Amplitude in seconds")]
    public float Interval = 0.5f;

    private void Update()
    {
        // The stored direction is rotated about Y by a sine swing of period Interval seconds,
        // clamped to ±90 degrees, then moved speed units per second.
        Vector3 moveVector = this.transform.position + Quaternion.Euler(0,  Mathf.Clamp(Mathf.Sin(Time.time * Mathf.PI * 2.0f / Interval) * Amplitude, -90.0f, 90.0f), 0) * this._direction * Time.deltaTime * this.speed;
        this.transform.position = moveVector;
    }

}
