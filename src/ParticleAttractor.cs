/*
 * Each late frame, pulls the live particles of the attached ParticleSystem toward a target
 * transform, so that each one arrives there as its lifetime ends.
 */
using UnityEngine;

public class ParticleAttractor : MonoBehaviour
{
    [SerializeField] private Transform _attractorTransform;

    private ParticleSystem _particleSystem;
    private ParticleSystem.Particle[] _particles = new ParticleSystem.Particle[250];

    public void Start()
    {
        _particleSystem = GetComponent<ParticleSystem>();
    }

    public void LateUpdate()
    {
        if (_particleSystem.isPlaying)
        {
            var count = _particleSystem.GetParticles(_particles);
            Vector3 attractorPosition = _attractorTransform.position;

            for (int i = 0; i < count; i++)
            {
                // Covers the remaining distance times frame time over remaining lifetime: 2 units
                // away, with 0.5 s left and a 0.02 s frame, the particle moves 0.08 units.
                _particles[i].position += (attractorPosition - _particles[i].position) / _particles[i].remainingLifetime * Time.unscaledDeltaTime;
            }
            _particleSystem.SetParticles(_particles, count);
        }
    }
}
