/*
 * Weapon attribute asset that returns one fixed value, whatever time argument it is given.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ConstSystem", menuName = "Config/WeaponsSystems/ConstSystem")]
public class ConstSystem : WeaponsAttributes
{
    public float value;

	public override float GetValue(float time = 0f)
    {
        return value;
    }
}
