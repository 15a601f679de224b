/*
 * Turns named animation events into sounds. An animation event calls SoundAnimationEvent with a
 * name, and every unmuted entry whose name matches either plays or stops its own AudioSource or,
 * if it has none, plays its sound id through AudioManager. Several entries may share one name, and
 * all of them fire.
 */
using UnityEngine;

[System.Serializable]
public class AnimationEventToSoundMappingElement
{
	public bool Mute = false;
	public string AnimationEventName;
	public SoundIds SoundIdToPlay = SoundIds.SOUND_NONE;
	[Tooltip("If AudioSource is Used, SoundIdToPlay is skipped")]
	public AudioSource AudioSourceToPlay = null;
	[Tooltip("use to stop the sound that is looped for example")]
	public bool StopInsteadOfPlaying = false;
}

public class AnimationEventToSoundMapper : MonoBehaviour
{
	public AnimationEventToSoundMappingElement[] SoundEvents;
	private GameObject Player;
	public bool ReportUnmappedEvents = false;

	public void SoundAnimationEvent(string param)
	{
		if (Player == null)
		{
			Player = LevelController.Instance.player;
		}

		// Becomes true once any matching entry played or stopped a sound, which lets unmatched
		// event names be told apart after the loop.
		bool FirstPlay = false;
		for (int i = 0; i < SoundEvents.Length; i++)
		{
			if (SoundEvents[i] != null && 
			    SoundEvents[i].AnimationEventName.Length > 0 && 
			    param.Equals(SoundEvents[i].AnimationEventName) && 
			    !SoundEvents[i].Mute)
			{
				if (SoundEvents[i].AudioSourceToPlay != null)
				{
					if (SoundEvents[i].StopInsteadOfPlaying)
					{
						SoundEvents[i].AudioSourceToPlay.Stop();
					}
					else
					{
						SoundEvents[i].AudioSourceToPlay.Play();
					}
                    FirstPlay = true;
				}
				else if (SoundEvents[i].SoundIdToPlay != SoundIds.SOUND_NONE)
				{
					AudioManager.Instance.playSound(SoundEvents[i].SoundIdToPlay);
                    FirstPlay = true;
				}
			}
		}

		if (ReportUnmappedEvents && !FirstPlay)
		{
			if (param.Length > 0)
			{
			}
			
		}
	}
}
