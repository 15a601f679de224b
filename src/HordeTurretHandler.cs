/*
 * Turns a turret into a repairable objective. When its health runs out, it plays destroyed
 * particles, disables shooting and AI, hides its health bar, and shows a repair circle, progress
 * bar and text. While the turret is destroyed, each frame with the circle activated fills the
 * progress bar; at full, it restores max health and the turret's normal state.
 */
using UnityEngine;
using UnityEngine.UI;

public class HordeTurretHandler : MonoBehaviour
{
    /// <summary>
    /// Seconds of activated circle needed to fill the bar from 0 to 1; each frame adds deltaTime /
    /// timeToHeal, so the default of 10 takes 10 s.
    /// </summary>
    public float timeToHeal = 10.0f;
    public GameObject destroyedParticlesParent = null;
    public GameObject progressBase = null;
    public Image progressFill = null;

    [Header("Names")]
    public string DisplayText = null;
    public string ProgressText = null;

    private HealthHandler _healthHandler;
    private Image _turretHealthbar;
    private ObjectiveCircle _objectiveCircle;
    private IngameTextHandler textHandler;
    private ParticleSystem[] particles;
    private bool _destroyed;

    void Start()
    {
        _healthHandler = GetComponent<HealthHandler>();
        // Kept so the health bar can be detached while the turret is destroyed (healthbar set to
        // null) and put back on repair.
        _turretHealthbar = _healthHandler.healthbar;
        _objectiveCircle = GetComponentInChildren<ObjectiveCircle>();

        SetActiveProgressBar(false);
        SetCircleActive(false);

        textHandler = GetComponent<IngameTextHandler>();
        textHandler.textBase.gameObject.SetActive(false);

        _healthHandler.addOnDeathCallback(onDeath);

        particles = destroyedParticlesParent.GetComponentsInChildren<ParticleSystem>();
        _destroyed = false;
    }
    void SetCircleActive(bool activateCircle)
    {
        _objectiveCircle.gameObject.SetActive(activateCircle);
    }
    // Update is called once per frame
    void Update()
    {
        if (_destroyed)
        {
            checkState();
        }
    }

    private void checkState()
    {
        // The text switches between ProgressText while the circle is activated and DisplayText
        // otherwise, localized every frame.
        if (_objectiveCircle.isActivated())
        {
            textHandler.showText(Localizer.text(ProgressText), 0f);
            healTurret(Time.deltaTime / timeToHeal);
        }
        else
        {
            textHandler.showText(Localizer.text(DisplayText), 0f);
        }
    }

    private void healTurret(float healAmount)
    {
        if (progressFill.fillAmount < 1)
        {
            progressFill.fillAmount += Time.deltaTime / timeToHeal;
        }
        else
        {
            _healthHandler.setHealth(_healthHandler.getMaxHealth());
            _healthHandler.healthbar = _turretHealthbar;

            setDestroyState(false);

            _objectiveCircle.Shrink(0);
            SetActiveProgressBar(false);
            textHandler.textBase.gameObject.SetActive(false);

            _turretHealthbar.transform.parent.gameObject.SetActive(true);
        }
    }

    void SetParticlesActive(bool isActive)
    {
        // Calls Play on every system and switches emission on or off, so turning it off leaves the
        // systems playing with no new particles emitted.
        foreach (var particleS in particles)
        {
            particleS.Play();
            var em = particleS.emission;
            em.enabled = isActive;
        }
    }

    void setDestroyState(bool destroyed)
    {
        SetParticlesActive(destroyed);
        GetComponent<TurretShootingHandler>().enabled = !destroyed;
        GetComponent<TurretAI>().enabled = !destroyed;
        _healthHandler.healthbar = (!destroyed ? _turretHealthbar : null);
        _healthHandler.addOnDeathCallback(onDeath);
        _destroyed = destroyed;
    }

    private void onDeath()
    {
        setDestroyState(true);

        progressFill.fillAmount = 0;
        // The health bar's parent object stays hidden while the turret is destroyed and is shown
        // again in healTurret.
        _turretHealthbar.transform.parent.gameObject.SetActive(false);

        SetActiveProgressBar(true);
        _objectiveCircle.SetEnableCircle(true);
        _objectiveCircle.Shrink(4.0f);
        SetCircleActive(true);
        textHandler.textBase.gameObject.SetActive(true);
    }

    void SetActiveProgressBar(bool isActive)
    {
        progressBase.SetActive(isActive);
    }
}
