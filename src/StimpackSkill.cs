/*
 * Timed skill that gives its owner a speed boost and invulnerability. activate attaches the skill
 * to the owner, multiplies the owner's movement speed modifier by a factor read once in Awake, and
 * starts the particle emission. Update keeps god mode on until the end time and stops emission in
 * the final half second. deactivate divides the factor back out and turns god mode off.
 */
using UnityEngine;

public class StimpackSkill : Activatable
{
    public ParticleSystem stimpackFx;

    private HealthHandler _healthHandler;
    private TapToMove _movementHandler;
    //robot speed modifier

    private float _speedModifier;

    protected override void Awake()
    {
        base.Awake();
        _speedModifier = getSpeedModifier();
    }

    private float getDurationTime()
    {
        var skillId = GameData.Instance.getSkills().Stimpack.Id;
        return GameData.Instance.getSkillValue(skillId, 0, GameData.Instance.getSkills().DurationIncreaseUpgrade);
    }

    private float getSpeedModifier()
    {
        var skillId = GameData.Instance.getSkills().Stimpack.Id;
        // Turns the percentage bonus into a multiplier, e.g. 30 gives 1.3.
        return (1 + GameData.Instance.getSkillValue(skillId, 0, GameData.Instance.getSkills().SpeedIncreaseUpgrade) / 100f);
    }

    public override void activate(float end)
    {
        if (_owner == null)
        {
            _owner = LevelController.Instance.player;
        }
        // Any end value passed in is replaced by the current time plus the skill's duration.
        end = Time.time + getDurationTime();
        _healthHandler = _owner.GetComponent<HealthHandler>();
        _movementHandler = _owner.GetComponent<TapToMove>();
        transform.SetParent(_healthHandler.gameObject.transform);
        transform.localPosition = Vector3.zero;
        var currentSpeed = _movementHandler.getMovementSpeedModifier();
        // The modifier is multiplied, not set, so other modifiers stay in effect; deactivate
        // divides by the same factor, so the two calls must stay paired.
        _movementHandler.setMovementSpeedModifier(currentSpeed * _speedModifier);

        //ACTIVATE STIMPACK FX EMISSION
        var emission = stimpackFx.emission;
        emission.enabled = true;

        base.activate(end);
    }

    public override void deactivate()
    {
        //stop the extra speed for the robot
        var currentSpeed = _movementHandler.getMovementSpeedModifier();
        _movementHandler.setMovementSpeedModifier(currentSpeed / _speedModifier);

        //Disable god mode
        _healthHandler.setGodMode(false);

        gameObject.SetActive(false);
	}

	public override Vector3[] getSpawnPosition()
    {
        return (new Vector3[] { new Vector3(0, 0, 0) });
    }

    protected override void Update()
    {
        base.Update();

        if (Time.time < _endTime)
        {
            //DEACTIVATE STIMPACK SKILL EMISSION
            var emission = stimpackFx.emission;
            // Emission stops 0.5 s before the end time so that no new particles appear as the
            // skill finishes.
            if (emission.enabled && (Time.time + 0.5f >= _endTime))
            {
                emission.enabled = false;
            }

            // God mode is set again on every frame until the end time.
            _healthHandler.setGodMode(true);
        }
    }
}
