using UnityEngine;

/// <summary>
/// Keeps this object height units straight above the player without any smoothing.
/// </summary>
public class FollowPlayer : MonoBehaviour
{
    public float height;
    private GameObject _player;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(_player == null)
        {
            // The player is looked up again each frame until the level controller has one, and the
            // position is set only from the frame after it is found.
            _player = LevelController.Instance.player;
        }

        else
        {
            transform.position = _player.transform.position + (Vector3.up * height);
        }
    }
}
