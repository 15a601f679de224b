/*
 * Spawns a flame particle effect on the boss and, for Duration seconds, damages each friendly
 * health handler inside a cone in front of it. StartAction picks the prefab by session planet,
 * configures the particle system, starts the damage loop as a coroutine on
 * LevelController.Instance and may shake the camera. The loop ends when Duration runs out or the
 * particle object is gone. It then stops the particles, schedules their delayed destruction and
 * reports the end through callActionEnded. StopAction instead cancels the loop and destroys the
 * particles at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/ConeBreathAction")]
public class ConeBreathAction : BossAction
{
    /// <summary>
    /// Length of the damage loop and the particle system's main duration, and the camera shake
    /// length unless overridden.
    /// </summary>
    public float Duration;

    [Tooltip("This means how much damage will be applied in a cone of breath for each DamageInterval")]
    public float DamagePerSecond;

    [Header("Additional settings")]
    public bool CameraShake;

    public float CameraShakeStrength;

    [Tooltip("0 means that shake will last the whole action duration")]
    public float OverrideActionDurationWithTimeLimitedShake;

    [Header("Required prefabs/configs")]
    public GameObject FlameParticlesDesertPrefab;
    public GameObject FlameParticlesJunglePrefab;
    public GameObject FlameParticlesArcticPrefab;
    /// <summary>
    /// The current flame instance, shared by the damage loop as the cone origin and by the delayed
    /// destroy routine.
    /// </summary>
    private GameObject flameParticles;

    [Tooltip("0 to Destroy immediatelly")]
    [Range(0, 5)]
    public float StopParticlesAndDestroyAfterDelay;

    [Header("Skill configuration")]
    [Range(5, 10)]
    public float ConeLength = 5;

    [Range(10, 60)]
    public float ConeAngle = 30;

    private Coroutine coroutine;
    private ParticleSystem ps;

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        // Any planet other than desert or jungle, including ice, gets the arctic prefab.
        switch (GameData.Instance.getSessionPlanet())
        {
            case PlanetIds.PLANET_DESERT:
                flameParticles = Instantiate(FlameParticlesDesertPrefab, parent.transform, false);
                break;

            case PlanetIds.PLANET_JUNGLE:
                flameParticles = Instantiate(FlameParticlesJunglePrefab, parent.transform, false);
                break;

            case PlanetIds.PLANET_ICE:
                flameParticles = Instantiate(FlameParticlesArcticPrefab, parent.transform, false);
                break;

            default:
                flameParticles = Instantiate(FlameParticlesArcticPrefab, parent.transform, false);
                break;
        }
        ps = flameParticles.GetComponent<ParticleSystem>();
        // Unity does not allow main.duration to be changed while the system plays, so it is
        // stopped first and restarted after.
        ps.Stop();
        ParticleSystem.MainModule psmain = ps.main;
        psmain.duration = Duration;
        ps.Play();
        ParticleSystem.ShapeModule shape = ps.shape;
        shape.length = ConeLength;
        shape.angle = ConeAngle;
        // Because the prefab is parented with worldPositionStays false, this offset sits one unit
        // ahead of and 0.3 above the parent's pivot.
        flameParticles.transform.localPosition = Vector3.forward + Vector3.up * 0.3f;

        // The handle is kept so StopAction can cancel the loop.
        coroutine = LevelController.Instance.StartCoroutine(applyBreathDamage(parent));

        if (CameraShake && CameraShakeStrength > 0)
        {
            float shakeDuration = Duration;
            if (OverrideActionDurationWithTimeLimitedShake > 0)
                shakeDuration = OverrideActionDurationWithTimeLimitedShake;
            GameObject.FindWithTag("MainCamera").GetComponent<CameraFollow>().shake(shakeDuration, CameraShakeStrength, parent.transform.position);
        }
    }

    private IEnumerator applyBreathDamage(GameObject parent)
    {
        float startTime = Time.time;
        // A destroyed Unity object tests false, so the loop also exits early if the flame object
        // was destroyed elsewhere.
        while (Time.time - startTime < Duration && flameParticles)
        {
            var objectsInCone = LevelInfo.Instance.GetObjectsInConeWithHealthHandler(flameParticles.transform, ConeAngle, ConeLength);
            for (int i = 0; i < objectsInCone.Count; i++)
            {
                var health = objectsInCone[i];
                // Only TYPE_FRIENDLY handlers are hit, with a zero hit direction and the boss
                // passed as the damage source.
                if (health.healthHandler.type == HealthType.TYPE_FRIENDLY)
                {
                    objectsInCone[i].healthHandler.getHit(Vector3.zero, DamagePerSecond * Time.deltaTime, DamageType.TYPE_DEFAULT, parent);
                }
            }
            yield return null;
        }

        // The check covers a particle system destroyed together with its object.
        if (ps)
            ps.Stop();
        // The routine copies flameParticles into a local before its first yield, so the pending
        // destroy keeps pointing at this run's instance.
        LevelController.Instance.StartCoroutine(DestroyFlameParticlesAfterDelay(StopParticlesAndDestroyAfterDelay));
        coroutine = null;
        callActionEnded();
    }

    private IEnumerator DestroyFlameParticlesAfterDelay(float delay)
    {
        GameObject particles = flameParticles;
        yield return new WaitForSeconds(delay);
        Destroy(particles);
    }

    public override void AnimationEvent(string param)
    {
    }

    /// <summary>
    /// Does not call callActionEnded and skips the configured destroy delay.
    /// </summary>
    public override void StopAction()
    {
        if (coroutine != null)
            LevelController.Instance.StopCoroutine(coroutine);
        if (flameParticles)
            Destroy(flameParticles);
    }
}
