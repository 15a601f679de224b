using UnityEngine;

/// <summary>
/// Scriptable Object Vairable is ScriptableObject asset that holds non-changing inside values
/// which can be referenced in many scripts/monobehaviours.
/// </summary>

[CreateAssetMenu(fileName = "New Enable Disable Sound Config", menuName = "Scriptable Object Variables/EnableDisableSoundConfig")]
public class ScriptableObjectEnableDisableSoundConfig : ScriptableObject
{

	/// <summary>
	/// SOUND_NONE by default, so a new asset plays nothing until a sound is assigned.
	/// </summary>
	public SoundIds EnableSoundId = SoundIds.SOUND_NONE;
	public SoundIds DisableSoundId = SoundIds.SOUND_NONE;
}
