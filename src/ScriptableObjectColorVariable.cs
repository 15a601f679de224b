using UnityEngine;

/// <summary>
/// Scriptable Object Vairable is ScriptableObject asset that holds non-changing inside values
/// which can be referenced in many scripts/monobehaviours.
/// For example -> UI color presets - instead of storing the color variables in many scripts, you can create one color
/// scriptable object in the editor, and use references to it.
/// If you want to change the color in the whole project you only change the color in the Scriptable Object
/// </summary>
[CreateAssetMenu(fileName = "New Color Variable", menuName = "Scriptable Object Variables/Color")]
public class ScriptableObjectColorVariable : ScriptableObject
{
    /// <summary>
    /// Changing this asset's value changes it for every script that references the asset.
    /// </summary>
    public Color Value;
}
