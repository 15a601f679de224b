/*
 * Binds the options menu's music and sound-effect sliders to the stored volumes and an AudioMixer.
 * Start loads the saved volumes into the sliders and the mixer. The slider callbacks store new
 * values and convert them to decibels for the mixer's MsxVolume and SfxVolume parameters.
 * SaveMsxAndSfxSliders persists player data, and the mute toggles flip the enabled flags and
 * refresh the mute icons.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class OptionsPanelAudioSlidersHandler : MonoBehaviour
{
    public Slider MsxSlider;
    public Slider SfxSlider;

    public AudioMixer AudioMixer;

    public Image MsxMuteImage;
    public Image SfxMuteImage;

    private float LastSfxSliderSoundPlayedTime;
    private bool StartSettingUpdated = false;

    public void SaveMsxAndSfxSliders()
    {
        GameData.Instance.savePlayerData();
    }

    public void MsxSliderValueChanged(float value)
    {
        GameData.Instance.SetMsxVolume(value);
        AudioMixer.SetFloat("MsxVolume", AudioManager.Instance.FloatToDb(value, 30));
    }

    public void SfxSliderValueChanged(float value)
    {
        GameData.Instance.SetSfxVolume(value);
        AudioMixer.SetFloat("SfxVolume", AudioManager.Instance.FloatToDb(value, 20));

        float currentTime = Time.realtimeSinceStartup;
        // StartSettingUpdated skips the preview sound on the first change, such as one Start can
        // cause by assigning SfxSlider.value. The 0.2s realtime gap then throttles previews: after
        // a preview at 5.0s, a change at 5.1s is silent and one at 5.25s plays.
        if (StartSettingUpdated && currentTime - LastSfxSliderSoundPlayedTime >= 0.2f)
        {
            AudioManager.Instance.playSound(SoundIds.SOUND_PLAYER_WEAPON);
            LastSfxSliderSoundPlayedTime = currentTime;
        }

        StartSettingUpdated = true;
    }

    private void Start()
    {
        float msxVolume = GameData.Instance.GetMsxVolume();
        MsxSlider.value = msxVolume;
        // Assigning a slider value can fire its change callback. The mixer is also set here, so it
        // matches the saved volume even when the slider value does not change.
        AudioMixer.SetFloat("MsxVolume", AudioManager.Instance.FloatToDb(msxVolume, 30));

        float sfxVolume = GameData.Instance.GetSfxVolume();
        SfxSlider.value = sfxVolume;
        AudioMixer.SetFloat("SfxVolume", AudioManager.Instance.FloatToDb(sfxVolume, 20));

        UpdateMuteImages();
    }

    public void UpdateMuteImages()
    {
        MsxMuteImage.gameObject.SetActive(!GameData.Instance.isMusicEnabled());
        SfxMuteImage.gameObject.SetActive(!GameData.Instance.isSoundEnabled());
    }

    public void ToggleMsxMute()
    {
        // setSoundOptions takes the sound flag first and the music flag second, so each toggle
        // passes the other flag through unchanged.
        GameData.Instance.setSoundOptions(GameData.Instance.isSoundEnabled(), !GameData.Instance.isMusicEnabled());

        UpdateMuteImages();
    }

    public void ToggleSfxMute()
    {
        GameData.Instance.setSoundOptions(!GameData.Instance.isSoundEnabled(), GameData.Instance.isMusicEnabled());

        UpdateMuteImages();
    }
}
