/*
 * Exercises the settings screens: the sound and music switches, the volume sliders wired to the
 * audio mixer, and the typed quality and resolution commands. The first two tests start on a new
 * profile folder, then start again on it at the end to check that the choices were saved.
 * SettingsPanel and Child<T> build the settings screen from UI children in code rather than from a
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job25_SettingsTests
{
    [Fact]
    public void SoundAndMusicSwitchesStopWhatPlaysAndAreKeptForTheNextStart()
    {
        string profile = GameRun.NewProfileFolder();
        GameRun.Start(profile);
        var settings = SettingsPanel();
        // The settings screen hides itself within its first frames, so it starts closed.
        EngineLoop.RunFrames(2);
        Assert.False(settings.gameObject.activeSelf);

        AudioSource jingle = AudioManager.Instance.playMusic(SoundIds.MUSIC_VICTORY_JINGLE);
        AudioSource shot = AudioManager.Instance.playSound(SoundIds.SOUND_PLAYER_WEAPON);
        Assert.True(jingle.isPlaying);
        Assert.True(shot.isPlaying);

        settings.openSettings();
        Assert.True(settings.gameObject.activeSelf);
        // Turning sound off stops the playing sound effect but leaves music playing. It greys the
        // button background, and playSound returns null while sound stays off.
        settings.toggleSounds();
        Assert.False(GameData.Instance.isSoundEnabled());
        Assert.True(settings.soundDisabledImage.gameObject.activeSelf);
        Assert.Equal(settings.disabledColor, settings.soundButtonBg.color);
        Assert.False(shot.isPlaying);
        Assert.True(jingle.isPlaying);
        Assert.Null(AudioManager.Instance.playSound(SoundIds.SOUND_PLAYER_WEAPON));

        // Music is switched separately, and switching it off stops the music already playing.
        settings.toggleMusic();
        Assert.False(GameData.Instance.isMusicEnabled());
        Assert.False(jingle.isPlaying);
        Assert.True(settings.musicDisabledImage.gameObject.activeSelf);

        settings.closeSettings();
        // Closing is not immediate: thirty frames pass before the panel is checked inactive.
        EngineLoop.RunFrames(30);
        Assert.False(settings.gameObject.activeSelf);

        GameRun.Start(profile);
        Assert.False(GameData.Instance.isSoundEnabled());
        Assert.False(GameData.Instance.isMusicEnabled());
    }

    [Fact]
    public void VolumeSlidersSetTheMixerAndTheSavedVolumes()
    {
        string profile = GameRun.NewProfileFolder();
        GameRun.Start(profile);
        var mixer = GameData.Instance.AudioMixerRef;
        var panel = new GameObject("OptionsPanel").AddComponent<OptionsPanelAudioSlidersHandler>();
        panel.AudioMixer = mixer;
        panel.MsxSlider = new GameObject("MsxSlider").AddComponent<Slider>();
        panel.SfxSlider = new GameObject("SfxSlider").AddComponent<Slider>();
        // The listeners are added here because sliders made in code have no scene wiring.
        panel.MsxSlider.onValueChanged.AddListener(panel.MsxSliderValueChanged);
        panel.SfxSlider.onValueChanged.AddListener(panel.SfxSliderValueChanged);
        panel.MsxMuteImage = new GameObject("MsxMute").AddComponent<Image>();
        panel.SfxMuteImage = new GameObject("SfxMute").AddComponent<Image>();
        EngineLoop.RunFrames(2);

        // With nothing saved, the music slider starts at 0.85, and the mixer gets 20·log10(0.85),
        // about -1.41 dB, checked to three decimals.
        Assert.Equal(0.85f, panel.MsxSlider.value);
        Assert.False(panel.MsxMuteImage.gameObject.activeSelf);
        float db;
        mixer.GetFloat("MsxVolume", out db);
        Assert.Equal(20f * Mathf.Log10(0.85f), db, 3);

        panel.MsxSlider.value = 0.5f;
        mixer.GetFloat("MsxVolume", out db);
        // 0.5 gives 20·log10(0.5), about -6.0206 dB.
        Assert.Equal(-6.0206f, db, 3);
        panel.SfxSlider.value = 0f;
        mixer.GetFloat("SfxVolume", out db);
        // Zero has no finite logarithm and is written as -80 dB.
        Assert.Equal(-80f, db);

        EngineLoop.RunFrames(10);
        panel.SfxSlider.value = 0.001f;
        mixer.GetFloat("SfxVolume", out db);
        Assert.Equal(-20f, db);
        var weapon = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_PLAYER_WEAPON);
        // Moving the effects slider plays the weapon sound, so at least one of its sources is
        // playing.
        Assert.Contains(weapon.sources, s => s.isPlaying);

        panel.ToggleMsxMute();
        Assert.True(panel.MsxMuteImage.gameObject.activeSelf);
        // Saving keeps the slider values and the mute toggled above. After the restart, the stored
        // music volume is still 0.5 while the music mixer reads -80 dB.
        panel.SaveMsxAndSfxSliders();
        EngineLoop.RunFrames(1);

        GameRun.Start(profile);
        Assert.Equal(0.5f, GameData.Instance.GetMsxVolume());
        Assert.Equal(0.001f, GameData.Instance.GetSfxVolume());
        GameData.Instance.AudioMixerRef.GetFloat("MsxVolume", out db);
        Assert.Equal(-80f, db);
    }

    [Fact]
    public void TypedQualityCommandsSetFrameRateShadersAndResolution()
    {
        GameRun.Start();
        new GameObject("MainCamera", typeof(CameraSettings));
        // A new start selects low quality at 25 frames per second. The typed commands switch to 30
        // and back, and low quality turns on the FANCY_OFF shader keyword and turns off FANCY_ON.
        Assert.Equal(QualityManager.LOW_QUALITY, QualityManager.GetSelectedQuality());
        Assert.Equal(25, Application.targetFrameRate);
        GameRun.Type("setHighQuality");
        Assert.Equal(30, Application.targetFrameRate);
        GameRun.Type("setLowQuality");
        Assert.Equal(25, Application.targetFrameRate);
        Assert.True(Shader.IsKeywordEnabled("FANCY_OFF"));
        Assert.False(Shader.IsKeywordEnabled("FANCY_ON"));

        try
        {
            // At 1280×720 the low-resolution command leaves the width unchanged; at 2560×1440 it
            // halves both sides to 1280×720. The finally block sets 1080×1920 again so later tests
            // do not run at a changed size.
            Screen.SetSize(1280, 720);
            GameRun.Type("setLowResolution");
            Assert.Equal(1280, Screen.width);
            Screen.SetSize(2560, 1440);
            GameRun.Type("setLowResolution");
            Assert.Equal(1280, Screen.width);
            Assert.Equal(720, Screen.height);
        }
        finally { Screen.SetSize(1080, 1920); }
    }

    static SettingsScreenHandler SettingsPanel()
    {
        var go = new GameObject("Settings", typeof(Image));
        var settings = go.AddComponent<SettingsScreenHandler>();
        settings.soundDisabledImage = Child<Image>(go, "SoundDisabled");
        settings.musicDisabledImage = Child<Image>(go, "MusicDisabled");
        settings.soundButtonBg = Child<Image>(go, "SoundBg");
        settings.musicButtonBg = Child<Image>(go, "MusicBg");
        settings.dimmerImage = Child<Image>(go, "Dimmer");
        // Grey is the colour the sound button background is expected to take once sound is off.
        settings.disabledColor = Color.grey;
        settings.buttonBase = Child<RectTransform>(go, "ButtonBase").gameObject;
        settings.syncStateText = Child<Text>(go, "SyncState");
        return settings;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        // A RectTransform is added with the component so each child is a UI element; SetParent
        // without a false flag keeps the world position.
        var go = new GameObject(name, typeof(RectTransform), typeof(T));
        go.transform.SetParent(parent.transform);
        return go.GetComponent<T>();
    }
}
