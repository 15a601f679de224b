/*
 * Turns a held UI press into repeated attack requests: OnPointerDown and OnPointerUp toggle a
 * pressed flag, and Update calls attack every frame while that flag is set and the Button is
 * interactable. attack finds the player's AttackHandler lazily through LevelController. It acts
 * only while the handler allows targeting, has no target and is not firing; it then picks the
 * closest target, or fires forward when none is found.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AttackButton : MonoBehaviour, IPointerUpHandler, IPointerDownHandler {

    // Private members
    private GameObject _player;
    private AttackHandler _attackHandler;
    private bool _attackPressed;
    private Button _button;
    /// <summary>
    /// Counts calls to attack, and Update makes one call per frame while the button is held, so
    /// this is not a count of distinct presses.
    /// </summary>
    private int _clickCount;
    //-----------------------------------------------------------------
    void Start()
    {
        _player = null;
        _attackHandler = null;
        _attackPressed = false;
        _button = GetComponent<Button>();
    }
    //-----------------------------------------------------------------
    void Update()
    {
        if (_attackPressed && _button.interactable)
        {
            attack();
        }
    }
    //------------------------------------------------------------
    public  void OnPointerDown(PointerEventData eventData)
    {
        GameData.Instance.countAttackButtonUse();
        _attackPressed = true;
    }
    //------------------------------------------------------------
    public  void OnPointerUp(PointerEventData eventData)
    {
        _attackPressed = false;
    }
   
    //------------------------------------------------------------
    // Attack
    public void attack()
    {
        _clickCount++;

        // Get the player object from level controller
        if (_player == null)
        {
            _player = LevelController.Instance.player;

            // With no player yet the handler stays null, and the lookup is tried again on the next
            // call.
            if (!_player)
            {
                return;
            }
                
            PlayerController playerController = _player.GetComponent<PlayerController>();
            _attackHandler = playerController.GetComponent<AttackHandler>();
        }

        if (_attackHandler && _attackHandler.isTargetingAllowed() && (_attackHandler.getTarget() == null) &&
           !_attackHandler.isFiring())
        {
            _attackHandler.setClosestTarget();  // Set the target of the player
            if (_attackHandler.getTarget() == null)     // I there is noting to target  - just fire in the direction we pointing forward
                _attackHandler.forceFire();
        }
    }
    //---------------------------------------------------
    public int getClickCount()
    {
        return _clickCount;
    }
    //--------------------------------------------------
    public bool isPressed()
    {
        // Matches the condition Update uses, so callers see the same held state that drives the
        // attacks.
        return _attackPressed && _button.interactable;
    }
    //--------------------------------------------------
    public void OnDisable()
    {
        // Clears the held state, so a press whose pointer-up came while disabled does not resume
        // attacking when enabled again.
        _attackPressed = false;
    }
}
