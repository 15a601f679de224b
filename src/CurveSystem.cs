/*
 * Weapon attribute asset that samples an AnimationCurve at a time clamped between 0 and the last
 * key's time, returning 1 when the curve has no keys.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CurveSystem", menuName = "Config/WeaponsSystems/CurveSystem")]
public class CurveSystem : WeaponsAttributes
{
    public AnimationCurve curveValues;

    public override float GetValue(float time = 0)
    {
        float value = 1;
        if (curveValues.length > 0)
        {
            time = Mathf.Clamp(time, 0f, curveValues.keys[curveValues.length - 1].time);
            value = curveValues.Evaluate(time);
        }

        return value;
    }
}
