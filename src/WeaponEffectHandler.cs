using UnityEngine;

/// <summary>
/// Effects on the weapon model the player holds: its particle systems play while the player fires
/// and are sped up so that their particles reach the weapon's range within their lifetime.
/// </summary>
public class WeaponEffectHandler : MonoBehaviour
{
    public ParticleSystem[] effects;

    private float _range;
    private PlayerShootingHandler _shootingHandler;

    public void setRange(float range)
    {
        _range = range;
        if (effects == null || _range <= 0)
            return;
        foreach (ParticleSystem effect in effects)
        {
            if (effect == null)
                continue;
            var main = effect.main;
            if (main.startLifetimeMultiplier > 0)
            {
                main.startSpeedMultiplier = _range / main.startLifetimeMultiplier;
            }
        }
    }

    public void setShootingHandler(PlayerShootingHandler shootingHandler)
    {
        _shootingHandler = shootingHandler;
    }

    void Update()
    {
        if (effects == null || _shootingHandler == null)
            return;
        bool firing = _shootingHandler.isFiring();
        foreach (ParticleSystem effect in effects)
        {
            if (effect == null)
                continue;
            if (firing && !effect.isPlaying)
                effect.Play();
            else if (!firing && effect.isPlaying)
                effect.Stop();
        }
    }
}
