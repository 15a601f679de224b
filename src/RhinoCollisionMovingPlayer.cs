/*
 * Applies a timed push to a character. Start scales the direction by speed, flattens it, blocks
 * attacks and disables the player controller. Each physics step then moves the transform along
 * that direction until MovementTime passes. After that, control and attacks are restored and the
 * component removes itself.
 */
using UnityEngine;

public class RhinoCollisionMovingPlayer : MonoBehaviour {

    public float MovementTime = 0.5f;
    public float MovementSpeed = 5f;
    public Vector3 MovementDirection;

    private float CurrentTime;

    private UnityStandardAssets.Characters.ThirdPerson.ThirdPersonCharacter _controller;
    private AttackHandler _attackHandler;

    private PlayerController PC;

    void Start()
    {
        CurrentTime = 0f;
        if (_controller == null)
        {
            _controller = GetComponent<UnityStandardAssets.Characters.ThirdPerson.ThirdPersonCharacter>();
        }

        // Only x and z are scaled and y is zeroed below, so direction (1,1,0) with speed 5 moves 5
        // units per second along x.
        MovementDirection.Scale(new Vector3(MovementSpeed, 0f, MovementSpeed));

        if (_attackHandler == null)
        {
            _attackHandler = GetComponent<AttackHandler>();
        }

        _attackHandler.preventAttacks = true;
        _attackHandler.setTarget(null);

	    PC = GetComponent<PlayerController>();
        if (PC != null)
        {
            PC.disablePlayer();
        }
        MovementDirection.y = 0f;
    }

    void FixedUpdate()
    {
        if (_controller != null && _attackHandler != null)
        {
            // Time advances only when both components were found.
            CurrentTime += Time.fixedDeltaTime;
        }
        if (CurrentTime > MovementTime)
        {
            if (PC != null)
            {
                PC.enablePlayer();
            }
            _controller.Stop();
            _attackHandler.preventAttacks = false;
            // Removes only this component, not the GameObject.
            Destroy(this);
        }
        else
        {
            this.gameObject.transform.position += MovementDirection*Time.fixedDeltaTime;
        }
    }
}
