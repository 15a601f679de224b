/*
 * Enlarges an enemy by a growth factor while it is enabled and attaches a skull sprite. On disable
 * it restores the scale, destroys the sprite and removes this component.
 */
using UnityEngine;

public class SwarmEnemyHandler : MonoBehaviour
{ 
    private GameObject _skullSprite;
    private Vector3 _orginalScale;
    private float _sizeGrowth = 1.2f;
    
    void Awake()
    {
        _orginalScale = transform.localScale;
    }

    void OnEnable()
    {
        setSizeGrowth(_sizeGrowth);
        _skullSprite = Instantiate(Resources.Load("Prefabs/LevelPieces/Objectives/SwarmSkullSprite"), transform) as GameObject;
        // Dividing by the growth keeps the sprite its own size: the parent is scaled up 1.2 times,
        // then the sprite is divided by 1.2.
        _skullSprite.transform.localScale /= _sizeGrowth;
    }
    
    void OnDisable()
    {
        transform.localScale = _orginalScale;
        Destroy(_skullSprite);
        Destroy(this);
    }
    
    public void setSizeGrowth(float size)
    {
        _sizeGrowth = size;
        transform.localScale = _orginalScale * _sizeGrowth;
    }
}
