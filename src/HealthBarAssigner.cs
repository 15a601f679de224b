using UnityEngine;

/// <summary>
/// will take care of assigning a health bar element from the level controller and the caller.
/// </summary>
public class HealthBarAssigner : MonoBehaviour
{
    /// <summary>
    /// Each owner takes one pooled bar from LevelController and shows or hides it together with
    /// itself.
    /// </summary>
    private HealthBarElement _element;  //cache the element until OnDisable to also deactivate it when destroyed
    public bool ShowHealth = true;
	
    void Awake()
    {
        // Needs an object named LevelController in the scene before this Awake runs.
        LevelController controller = GameObject.Find("LevelController").GetComponent<LevelController>();
        _element = controller.requestHealthElement();
        _element.gameObject.SetActive(true);

        HealthHandler healthHandler = GetComponent<HealthHandler>();
        // The health part only shows when the object has a HealthHandler and ShowHealth is set.
        _element.healthBase.SetActive((healthHandler && ShowHealth));
        if (healthHandler && ShowHealth)
        {
            healthHandler.healthbar = _element.healthFill;
            healthHandler.healthBarRoot = _element.healthBase;
        }

        //power up effect UI handling
        _element.reloadBase.SetActive(false);
        PlayerSpawned player = GetComponent<PlayerSpawned>();
        if (player)
        {
            player.durationFillBase = _element.timerBase;
            player.durationFill = _element.timerFill;            
        }

        _element.textBase.gameObject.SetActive(false);
            
        // The bar follows this object and turns itself off once the object is gone.
        _element.assignOwner(gameObject);
    }

    /// <summary>
    /// deactivates the health bar together with this object
    /// </summary>
    void OnDisable()
    {
        if (_element)
        {
            _element.gameObject.SetActive(false); //deactivate health bar
        }
    }
	
	/// <summary>
	/// Deactivating the owner on its own is not enough, because the bar deactivates itself and
	/// needs this to come back.
	/// </summary>
	void OnEnable()
	{
		if (_element)
		{
			_element.gameObject.SetActive(true); //activate health bar
		}
	}
}
