/*
 * Runs a timed area attack. The indicator scales in, then a radial timer fills over ExplosionTime
 * while the projectile travels back to the indicator's centre. When the timer ends, an explosion
 * effect spawns, friendly objects in range take damage, and the indicator scales out and destroys
 * itself. Start launches the coroutine and computes the difficulty-scaled damage that applyDamage
 * uses at the end.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AreaAttackIndicator : MonoBehaviour
{
  public Image TimerImage;
  public ParticleSystem CirclesParticleSystem;
  public ParticleSystem SmokeParticleSystem;
  public float ExplosionTime = 4.0f;
  public float Damage = 50.0f;
  public GameObject Projectile;

  private float scaledDamage;

  void Start()
  {
    StartCoroutine(areaAttackCoroutine());
    // scaledDamage is read only after several coroutine waits, so setting it after StartCoroutine
    // still happens before its use.
    scaledDamage = Damage * GameData.Instance.getDamageDifficultyMultiplier();
  }

  IEnumerator areaAttackCoroutine()
  {
    float s1 = 0.5f;
    float s2 = 0.5f;
    float s3 = 0.8f;
    transform.localScale = Vector3.zero;
    TimerImage.fillAmount = 0;
    Projectile.SetActive(false);
    iTween.ScaleTo(gameObject, new Hashtable { { "scale", new Vector3(1f, 1f, 1f) }, { "time", s1 }, { "islocal", true }, { "easetype", iTween.EaseType.easeOutBack }, { "delay", 0.02f } });
    yield return new WaitForSeconds(s1);
    Projectile.SetActive(true);
    iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", ExplosionTime, "easeType", iTween.EaseType.linear, "onupdate", "updateTimer"));
    // The projectile's 0.8 s flight is subtracted here so it lands as the timer completes; with
    // ExplosionTime 4 the flight starts 3.2 s after the projectile appears.
    yield return new WaitForSeconds(ExplosionTime - s3);
    iTween.MoveTo(Projectile, iTween.Hash("position", Vector3.zero, "easetype", iTween.EaseType.linear, "time", s3, "islocal", true));
    yield return new WaitForSeconds(s3);
    var em = CirclesParticleSystem.emission;
    em.enabled = false;
    em = SmokeParticleSystem.emission;
    em.enabled = false;
    GameObject explosion = Instantiate(Resources.Load("Prefabs/Particles/ScaleableExplosion"), LevelController.Instance.transform) as GameObject;
    explosion.transform.position = new Vector3(transform.position.x, 0.1f, transform.position.z);
    ScaleableEffect scaleableEffect = explosion.GetComponent<ScaleableEffect>();
    if (scaleableEffect)
    {
      scaleableEffect.setScale(1.25f);
    }
    applyDamage();
    AudioManager.Instance.playSound(SoundIds.SOUND_EXPLOSION);
    iTween.ScaleTo(gameObject, new Hashtable { { "scale", new Vector3(0f, 0f, 0f) }, { "time", s2 }, { "islocal", true }, { "easetype", iTween.EaseType.easeOutBack }, { "delay", 0.02f } });
    yield return new WaitForSeconds(s2);
    Destroy(explosion);
    yield return new WaitForSeconds(0.5f);
    Destroy(gameObject);


  }

  void applyDamage()
  {
    float size = 5;
    System.Collections.Generic.List<ObjectInfo> objects = LevelInfo.Instance.getObjectsInArea(transform.position, size);
    foreach (ObjectInfo o in objects)
    {
      // Only friendly health handlers within a radius of 5 are hit, each pushed with force 1000
      // along the direction away from the indicator's centre.
      if (o.healthHandler && o.healthHandler.type == HealthType.TYPE_FRIENDLY)
      {
        Vector3 normalVector = (o.obj.transform.position - transform.position).normalized;
        o.healthHandler.getHit(normalVector * 1000.0f, scaledDamage, DamageType.TYPE_DEFAULT, gameObject);
      }
    }
  }

  /// <summary>
  /// Called by name through iTween's onupdate callback with a 0-to-1 value, so the fill tracks the
  /// elapsed fraction of ExplosionTime.
  /// </summary>
  void updateTimer(float value)
  {
    TimerImage.fillAmount = value;
  }
}
