/*
 * Drives currency feedback effects. A gain turns on a particle emitter, and one second after the
 * latest gain a loop sound starts; the emitter stops 0.2 s later and the sound 1.2 s later.
 * Spending and running short each emit a fixed particle burst.
 */
using System.Collections;
using UnityEngine;

public class BaseCurrencyEffectsHandler : MonoBehaviour
{
    public ParticleSystem CurrencyGainedParticles;
    public ParticleSystem CurrencySpentParticles;
    public ParticleSystem NotEnoughCurrencyParticles;
    public ParticleSystem CurrencyFlyEndSpecialParticles;

    /// <summary>
    /// Handle of the pending disable coroutine. It is restarted on each gain, so rapid gains keep
    /// emission on until one second after the last one.
    /// </summary>
    private Coroutine delayedSoundAndParticlesDisable;

    public void CurrencyAmountIncreased()
    {
        if (CurrencyGainedParticles != null)
        {
            var psEmmision = CurrencyGainedParticles.emission;
            psEmmision.enabled = true;
            if (delayedSoundAndParticlesDisable != null)
            {
                StopCoroutine(delayedSoundAndParticlesDisable);
            }
            delayedSoundAndParticlesDisable = StartCoroutine(soundAndParticlesDisable());
        }
    }

    public void NotEnoughCurrency()
    {
        if (NotEnoughCurrencyParticles != null)
        {
            NotEnoughCurrencyParticles.Emit(1);
        }
        AudioManager.Instance.playSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_NOT_ENOUGH_CURRENCY), false, 1f);
    }

    public void CurrencyAmountDecreased()
    {
        // CurrencySpentParticles must be assigned, because this is the only effect used without a
        // null check.
        CurrencySpentParticles.Emit(5);
    }

    IEnumerator soundAndParticlesDisable()
    {
        yield return new WaitForSeconds(1f);                                     
        AudioManager.Instance.playSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP), false, 1f);
        // The sound stop runs as its own coroutine, so stopping delayedSoundAndParticlesDisable on
        // a new gain does not cancel a KillSound that has already started.
        StartCoroutine(KillSound());
        yield return new WaitForSeconds(0.2f);
        var psEmmision = CurrencyGainedParticles.emission;
        psEmmision.enabled = false;
    }

    IEnumerator KillSound()
    {
        yield return new WaitForSeconds(1.2f);
        AudioManager.Instance.stopSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP), false);        
    }

    public void CurrencySpecialParticles()
    {        
        if (CurrencyFlyEndSpecialParticles != null)
        {
            CurrencyFlyEndSpecialParticles.Play();
        }
    }
}
