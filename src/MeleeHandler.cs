/*
 * Melee attack that can deal damage over time through a dpsEffect object. delayedAttack turns the
 * effect on for dpsEffectDuration seconds after the contact delay, and Update damages the target
 * each frame while the effect is on and the target is in reach. Without a dpsEffect, the base
 * attack runs.
 */
using System.Collections;
using UnityEngine;

public class MeleeHandler : AttackHandler
{
    // particle with a DPS damage component. Damage is applied to target while it is activeYe
    public GameObject dpsEffect;
    public float dpsEffectDuration;

    protected override void Start()
    {
        base.Start();
        if (!_specs.isMeleeAttack)
        {
            Debug.LogError("Assigned a ranged attack for a melee attack handler!");
        }
    }

    protected override void Update()
    {
        base.Update();
        if (dpsEffect && dpsEffect.activeSelf)
        {
            if (_attackTarget && Vector3.Distance(_attackTarget.transform.position, transform.position) < (_specs.range * 1.5f + _attackTargetColliderRadius + _selfColliderRadius))
            {
                // Example: damage 30, a duration of 3 and a modifier of 1 give 10 per second, so
                // the full damage is dealt over the duration. A duration of 0 applies the full
                // damage per second.
                float damagePerSecond = (dpsEffectDuration == 0) ? getDamage() * dmgModifier : (getDamage() / dpsEffectDuration) * dmgModifier;
                _attackTarget.GetComponent<HealthHandler>().getHit(Vector3.zero, damagePerSecond * Time.deltaTime, _specs.damageType, gameObject, false);
            }
        }
    }

    public override IEnumerator delayedAttack()
    {
        if (dpsEffect == null)
        {
            // Runs the base attack as its own coroutine, so this one ends at once.
            StartCoroutine(base.delayedAttack());
        }
        else
        {
            yield return new WaitForSeconds(_contactDelay);
            if (_attackTarget)
            {
                dpsEffect.SetActive(true);
                yield return new WaitForSeconds(dpsEffectDuration);
                dpsEffect.SetActive(false);
                if (attackCallback != null)
                    attackCallback();
            }
        }
    }

    public override void reset()
    {
        base.reset();
        if (dpsEffect)
        {
            dpsEffect.SetActive(false);
        }
    }

    private void OnValidate()
    {
        maxAngleDelta = -1f;
    }
}
