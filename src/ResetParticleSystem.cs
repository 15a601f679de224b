/*
 * Rewinds this object's ParticleSystem to time zero on reset, fetching it on first use.
 */
using UnityEngine;

public class ResetParticleSystem : MonoBehaviour, IResetable {
    ParticleSystem _particles;
    
    public void reset() {
        if (_particles == null) {
            _particles = GetComponent<ParticleSystem>();
        }
        _particles.time = 0;
    }
}
