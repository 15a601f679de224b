/*
 * Expands a shock wave from its start scale to a uniform scale of radius over time seconds using
 * iTween, then destroys itself. init must be called after Awake, because it resets the transform
 * to the scale captured there before tweening. Every trigger or collision contact passes the other
 * object to collidedWith. collidedWith damages living HealthHandlers whose health type differs
 * from the one given to init.
 */
using System.Collections;
using UnityEngine;

public class ShockWave : MonoBehaviour {

    private DamageType _damageType;

    private HealthType type;
    public ParticleSystem[] scaleableParticles;


    public Vector3 startScale { get; private set; }

    private float damage;
    private float BulletForce;

    private float radius;
    private float time;

    private void Awake()
    {
        startScale = transform.localScale;
    }

    public void OnComplete()
    {
        Destroy(gameObject);
    }

    public void init(float bulletForce, float damage, DamageType type, HealthType healthType, float radius, float time)
    {
        this.time = time;
        this.radius = radius;

        if (scaleableParticles != null)
        {
            for (int i = 0; i < scaleableParticles.Length; i++)
            {
                // Each later particle system starts 5% slower than the one before. For example,
                // radius 10 over 2 s gives speeds 5, 4.75 and 4.5, and every system lives as long
                // as the wave.
                scaleableParticles[i].startSpeed = (radius / time) * (1.0f - (float)i * 0.05f);
                scaleableParticles[i].startLifetime = time;
            }
        }

        this.damage = damage;
        this.BulletForce = bulletForce;
        this._damageType = type;
        this.type = healthType;
        transform.localScale = startScale;

        iTween.ScaleTo(gameObject, new Hashtable() {
            { "easeType", "Linear" },
            { "scale", new Vector3(radius, radius, radius) },
            { "time", time },
            { "oncomplete", "OnComplete" }
         });
    }

    /// <summary>
    /// Damage multiplier hook for subclasses; the base version returns 1.
    /// </summary>
    protected virtual float getDmgModifier(GameObject target)
    {
        return 1;
    }

    protected virtual void collidedWith(GameObject obj)
    {
        var type = HealthType.TYPE_NONE;

        var healthHandler = obj.GetComponent<HealthHandler>();
        if (healthHandler)
        {
            type = healthHandler.type;


            if (type != this.type)
            {
                
                var amountMultiplier = getDmgModifier(obj);

                // A multiplier above 1.1 switches the stored damage type to critical, and it then
                // stays critical for later hits from this wave.
                if (amountMultiplier > 1.1f && _damageType == DamageType.TYPE_DEFAULT)
                {
                    _damageType = DamageType.TYPE_CRITICAL;
                }

                if (!healthHandler.isDead())
                {
                    // The force is raised to at least 1, and the push along transform.forward is
                    // scaled by 500.
                    if (BulletForce < 1f)
                        BulletForce = 1f;

                    healthHandler.getHit(transform.forward * BulletForce * 500, damage * amountMultiplier, _damageType, null);
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        collidedWith(other.gameObject);
    }

    private void OnCollisionEnter(Collision other)
    {
        collidedWith(other.gameObject);
    }
}
