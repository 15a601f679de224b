/*
 * Plays configured sounds when the object is enabled or disabled, skipping SOUND_NONE entries.
 */
using UnityEngine;

public class EnableDisableSoundPlayer : MonoBehaviour
{
    public ScriptableObjectEnableDisableSoundConfig EnableDisableSoundConfig;

    void OnEnable()
    {
        // The null check lets objects be enabled or disabled without an AudioManager instance,
        // playing nothing then.
        if (AudioManager.Instance == null)
        {
            return;
        }

        if (EnableDisableSoundConfig.EnableSoundId != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(EnableDisableSoundConfig.EnableSoundId);
        }
    }

    void OnDisable()
    {
        if (AudioManager.Instance == null)
        {
            return;
        }

        if (EnableDisableSoundConfig.DisableSoundId != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(EnableDisableSoundConfig.DisableSoundId);
        }
    }
}
