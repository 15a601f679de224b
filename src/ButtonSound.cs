using UnityEngine;

/// <summary>
/// The sound a button makes when pressed (DelayedButton plays it on a press of an interactable
/// button).
/// </summary>
public class ButtonSound : MonoBehaviour
{
    public SoundIds sound = SoundIds.SOUND_BUTTONS;

    public void playSound()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.playSound(sound);
        }
    }
}
