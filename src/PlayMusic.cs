using UnityEngine;

/// <summary>
/// Plays a music piece (e.g. a results jingle) through AudioManager each time it is enabled.
/// </summary>
public class PlayMusic : MonoBehaviour
{
	public SoundIds Music = SoundIds.MUSIC_VICTORY_JINGLE;

	void OnEnable()
	{
		if (AudioManager.Instance != null)
		{
			AudioManager.Instance.playMusic(Music);
		}
	}
}
