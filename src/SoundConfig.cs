using System;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Sound entry whose sources array is filled at startup from the pool, one AudioSource per pooled
/// object.
/// </summary>
[Serializable]
public class SoundSpecs : IListItem<SoundIds> {
    public AudioClip[] sounds;
    [HideInInspector]
    public AudioSource[] sources;
    public AudioMixerGroup audioMixerGroup;
    public float Pitch = 1.0f;
    public float PitchShiftRangeFrom = 1.0f;
    public float PitchShiftRangeTo = 1.0f;

    private int _currentIndex;

    /// <summary>
    /// Round-robin over the pooled sources: with 3 sources, calls hand out indices 1, 2, 0, 1. The
    /// clip is overwritten, so a source still playing is cut off when its turn comes again.
    /// </summary>
    public AudioSource getSource(AudioClip clip) {
        _currentIndex++;
        // An empty sources array leaves index 0 out of range and the next line throws.
        if (_currentIndex >= sources.Length) {
            _currentIndex = 0;
        }
        sources[_currentIndex].clip = clip;
        return sources[_currentIndex];
    }
}

public class SoundConfig : ListConfig<SoundSpecs, SoundIds> {
    /// <summary>
    /// Only the first instance initialises; later copies skip pool creation and source setup.
    /// </summary>
    protected override void Awake() {
        if (instance == null) {
            base.Awake();
            init();
        }
    }

    private void init() {
        createPools(null);
        // Reads specs and pool from the singleton instance, which is this component after
        // base.Awake.
        var config = instance.GetComponent<SoundConfig>();
        foreach (var specs in config.specs) {
            specs.sources = new AudioSource[config.pool[specs.id].Length];
            for (var i = 0; i < specs.sources.Length; i++) {
                specs.sources[i] = config.pool[specs.id][i].GetComponent<AudioSource>();
                specs.sources[i].outputAudioMixerGroup = specs.audioMixerGroup;

                // Device settings in player settings is desactivated, so source must be active in master scene.
                // If source is bundled, it is not copied by instance.Copy(specs) in createPools(transform). 
                // That's why it don't have parent, and first clip is not played with slow-motion 
                // For audio settings and changes to work, code has been refactored and +- unconfigured audio sources moved to the SoundConfig component in Configs prefab which is persistent for all scenes.

                specs.sources[i].gameObject.SetActive(true);
                // Reparenting under the persistent config object keeps the sources alive across
                // scene loads.
                specs.sources[i].transform.SetParent(gameObject.transform);
            }
        }
    }
}
