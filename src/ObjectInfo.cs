using UnityEngine;

/// <summary>
/// An object registered with LevelInfo, with the handlers the queries read looked up once at
/// registration and the radius its collider adds to distance checks. A value type: LevelInfo
/// writes an edited copy back into its list.
/// </summary>
public struct ObjectInfo
{
    public GameObject obj;
    public HealthHandler healthHandler;
    public StatusEffectHandler statusEffectHandler;
    public IObjectiveHandler objectiveHandler;
    public AttackTarget attackTarget;
    public AttackHandler attackHandler;
    public AIHandler aiHandler;
    public float colliderRadius;
}
