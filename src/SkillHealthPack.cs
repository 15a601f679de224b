/*
 * Heal-over-time skill that attaches itself to its owner, or to the level's player when no owner
 * is set. It heals a percentage of the owner's max health, spread evenly over a duration taken
 * from skill data, and pays any remainder once that duration has passed. activate sets the
 * HealthHandler, amount and timing that Update relies on; deactivate only hides the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillHealthPack : Activatable
{
    public float baseHealthIncreasePercentage;
    private HealthHandler _healthHandler;
    public float baseHealingTime;

    //balance vars
    private float _actualHealAmount;
    private float _actualHealingTime;
    private float _startHealingTime;

    private float _howMuchAlreadyHealed;

    //GameObjects for "visual layer"
    private GameObject _robotFriend;

    public float getHealthIncreasePercentage()
    {
        var skillId = GameData.Instance.getSkills().HealthPack.Id;
        // The skill value is a percentage, so 25 becomes 0.25 of max health.
        return GameData.Instance.getSkillValue(skillId, 0, GameData.Instance.getSkills().HealIncreaseUpgrade) / 100f;
    }

    public float getActualHealingTime()
    {
        var skillId = GameData.Instance.getSkills().HealthPack.Id;
        return GameData.Instance.getSkillValue(skillId, 0, GameData.Instance.getSkills().FasterHealingUpgrade);
    }

    public override Vector3[] getSpawnPosition()
    {
        return (new [] { new Vector3(0,0,0) });
    }

    public override void activate(float end)
    {
        if (_owner == null)
        {
            _owner = LevelController.Instance.player;
        }

        _healthHandler = _owner.GetComponent<HealthHandler>();
        transform.SetParent(_healthHandler.gameObject.transform);
        transform.localPosition = new Vector3(0, 0, 0) + (new Vector3(0f, 1.25f, 0f));

        _actualHealAmount = _healthHandler.getMaxHealth() * getHealthIncreasePercentage();
        _actualHealingTime = getActualHealingTime();
        // Any end value passed in by the caller is overwritten here before the base class receives
        // it.
        end = Time.time + _actualHealingTime + 1f; //ADDED 1 SECOND TO HEALING TIME FOR THE ANIMATIONS
        base.activate(end);
        if (_effect)
        {
            //ADJUST PARTICLE DURATION TIME ACCORDING TO ACTUAL HEALING TIME
            var particle = _effect.GetComponent<ParticleSystem>();
            var main = particle.main;
            particle.Stop();
            main.duration = _actualHealingTime;
            particle.Play();
        }
        _howMuchAlreadyHealed = 0;
        _startHealingTime = Time.time;
    }

    protected override void Update()
    {
        base.Update();

        // The heal runs at amount divided by time per second; e.g. 100 HP over 5 s gives 20 HP per
        // second, scaled by each frame's deltaTime.
        if (_actualHealingTime > (Time.time - _startHealingTime))
        {
            //HEALING OVER TIME
            float howMuchToHeal = (_actualHealAmount / _actualHealingTime) * Time.deltaTime;
            _howMuchAlreadyHealed += howMuchToHeal;
            // Healing goes through getHit as negative damage with the heal type.
            _healthHandler.getHit(Vector3.zero, -howMuchToHeal, DamageType.TYPE_HEAL, null, false, string.Empty);
        }
        else
        {
            //ENSURE TO HEAL THE TOTAL OF HEALTH POINTS
            if ((_actualHealAmount - _howMuchAlreadyHealed) > 0)
            {
                _healthHandler.getHit(Vector3.zero, -(_actualHealAmount - _howMuchAlreadyHealed), DamageType.TYPE_HEAL, null, false, string.Empty);
                _howMuchAlreadyHealed = _actualHealAmount;
            }
        }
    }

    public override void deactivate()
    {
        gameObject.SetActive(false);
    }
}
