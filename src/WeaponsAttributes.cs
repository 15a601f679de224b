/*
 * Base asset for weapon values that may vary with a time argument.
 */
using UnityEngine;

public abstract class WeaponsAttributes : ScriptableObject
{
    public abstract float GetValue(float time = 0f);
}
