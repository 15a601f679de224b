/*
 * Runs a two-stage objective. While active, it averages the progress of its child ShieldDisablers,
 * starts the enemy spawner once any progress appears, and dims the shield material whenever the
 * count of uncompleted disablers changes. When none remain, the shield is hidden and the central
 * circle and progress bar appear; standing in the circle builds a bomb-planting timer that drains
 * when left. When the timer fills, the spawner stops, a bomb is instantiated at the level player's
 * position, and a coroutine explodes the target, reports completion to MissionController and hides
 * the UI. Capture range and position point at the first uncompleted disabler, falling back to the
 * central circle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveDisableShield : MonoBehaviour, IObjectiveHandler
{
    public float captureTimeSeconds;
    public Image questProgress;
    public Image progressBase;
    public GameObject shieldPrefab;
    public float plantBombTime;
    public MeshRenderer shieldMeshRenderer;
    public GameObject objectToDestroy;
    public int objectiveExp;
    public AnimationCurve expCurve;
    public AudioSource ShieldDisabledAudioSource;

    private EnemySpawner _spawner;
    private bool _spawnerActivated;

    private ObjectiveCircle _objectiveCircle;
    private bool _isActive;
    private bool _shieldDownComplete;
    private bool _objectiveComplete;

    private float _currentPlantBombTime;

    private Material _shieldMaterial;
    private int _prevFrameActiveDisablers;

    private GameObject _player;
    private Color _indicatorColor;

    private Hashtable _scaleArgs;

    private ShieldDisabler[] shieldDisablers;

    private IngameTextHandler _ingameText;

    private string _textPlant;
    private string _textPlanting;

    void Awake()
    {
        questProgress.fillAmount = 0f;
        // Make the capture time shorter with level
        PioneerSkills pioneerSkillRef = GameData.Instance.getSkills();
        float durationSkill = 0f;
        if (!pioneerSkillRef.PassiveFasterObjectiveCompletion.IsLocked())
        {
            durationSkill = GameData.Instance.getSkillValue(pioneerSkillRef.PassiveFasterObjectiveCompletion.Id) / 100;
        }
        
        if (durationSkill > 0)
        {
            // The skill value is read as a percentage: 20 becomes 0.2, so a 60 s capture time
            // becomes 48 s.
            captureTimeSeconds *= 1f - durationSkill;
        }
        
        // The progress bar and central circle stay hidden until the shield is down.
        progressBase.gameObject.SetActive(false);

        //Ingame text
        _ingameText = GetComponent<IngameTextHandler>();
        _textPlant = Localizer.text("OBJECTIVE_PLANT_BOMB");
        _textPlanting = Localizer.text("OBJECTIVE_PLANTING_BOMB");

        shieldDisablers = GetComponentsInChildren<ShieldDisabler>();
        _objectiveCircle = GetComponentInChildren<ObjectiveCircle>();
        _objectiveCircle.gameObject.SetActive(false);
        _shieldMaterial = shieldMeshRenderer.material;
        // Starts at the full disabler count, so the first Update sees no change unless a disabler
        // is already completed.
        _prevFrameActiveDisablers = shieldDisablers.Length;

        _scaleArgs = new Hashtable
        {
            { "easeType", iTween.EaseType.easeOutElastic },
            { "y", 2f },
            { "time", .5f },
            { "islocal", true }
        };

        // Bomb placement uses this player reference, captured once here.
        _player = LevelController.Instance.player;

        _spawner = GetComponent<EnemySpawner>();
        _spawner.setActive(false);
        _spawnerActivated = false;
    }

    // Wait a moment, then hide the progress bar and the text
    private IEnumerator hideProgress()
    {
        yield return new WaitForSeconds(1.5f);

        // Collapses the progress bar height to 0 with the same elastic tween settings.
        _scaleArgs["y"] = 0;
        iTween.ScaleTo(progressBase.gameObject, _scaleArgs);

        _ingameText.hideText();
    }

    void Start()
    {
        for (int i = 0; i < shieldDisablers.Length; i++)
        {
            // Pushes the current indicator color to each disabler; SetColor does the same on later
            // changes.
            shieldDisablers[i].SetColor(GetColor());
        }
    }

    void Update()
    {
        if (_isActive)
        {
            // The average here only decides when the spawner starts; three disablers at 0, 0 and
            // 0.3 average 0.1, which is enough.
            float progress = 0f;
            if (shieldDisablers.Length > 0)
            {
                for (int i = 0; i < shieldDisablers.Length; i++)
                {
                    progress += shieldDisablers[i].GetProgress();
                }
                progress /= shieldDisablers.Length;

                if (progress > 0f && !_spawnerActivated)
                {
                    _spawnerActivated = true;
                    _spawner.setActive(true);
                }
            }

            // Any change in the uncompleted count since the last recorded value triggers one dim
            // step and the shutdown sound.
            if (getNumberOfActiveDisablers() != _prevFrameActiveDisablers)
            {
                // The number of disablers decreased one i a frame. shield should flicker a bit

                // Decrease the opacity a bit
                Color prevColor = _shieldMaterial.GetColor("_Color");
                // Each step lowers alpha by 0.2 and multiplies the rim by 0.75; after three steps
                // alpha is down 0.6 and the rim is about 0.42 of its start.
                prevColor.a -= 0.2f;

                // decrease the rim
                float prevRim = _shieldMaterial.GetFloat("_Rim");
                prevRim *= 0.75f;

                _shieldMaterial.SetColor("_Color", prevColor);
                _shieldMaterial.SetFloat("_Rim", prevRim);

                // Recorded so the dim and sound play once per change, not every frame.
                _prevFrameActiveDisablers = getNumberOfActiveDisablers();

                // Play the shutdown effect
                if (ShieldDisabledAudioSource != null)
                {
                    ShieldDisabledAudioSource.Play();
                }
                
            }

            // Check if shield is offline
            if (isShieldDisabled() && !_shieldDownComplete)
            {
                // Runs once: _shieldDownComplete blocks repeats.
                progressBase.gameObject.SetActive(true);
                _objectiveCircle.gameObject.SetActive(true);
                shieldPrefab.SetActive(false);
                _shieldDownComplete = true;
            }

            if (_shieldDownComplete && !_objectiveComplete)
            {
                // Check if user is in the circle
                if (_objectiveCircle.isActivated())
                {
                    _ingameText.setText(_textPlanting, true);
                    _currentPlantBombTime += Time.deltaTime;
                    // if yes add time
                    if (_currentPlantBombTime >= plantBombTime)
                    {
                        _objectiveComplete = true;
                        // The objective's capsule collider is turned off once planting finishes.
                        gameObject.GetComponent<CapsuleCollider>().enabled = false;
                        // We're done. Spawn the bomb. Make the range shrink.
                        _objectiveCircle.Shrink(0f);
                        _spawner.setActive(false);
                        StartCoroutine(delayedDestroyAnimation());

                        // Loaded synchronously and placed at the stored player's position, not at
                        // a player found inside the circle.
                        GameObject Bomb = Instantiate(Resources.Load("Prefabs/LevelPieces/Objectives/bomb"), transform) as GameObject;
                        Bomb.transform.position = _player.transform.position;
                        _ingameText.setText(Localizer.text("OBJECTIVE_DETONATING"), true);
                    }
                        
                }
                else
                {
                    _ingameText.setText(_textPlant, true);
                    _currentPlantBombTime -= Time.deltaTime;
                    // Draining is clamped at 0, so leaving the circle erodes progress gradually.
                    _currentPlantBombTime = Mathf.Max(0f, _currentPlantBombTime);
                }
                
                // if no remove progress
                questProgress.fillAmount = _currentPlantBombTime / plantBombTime;
            }
        }
    }

    private IEnumerator delayedDestroyAnimation()
    {
        //Wait for the explosion...
        yield return new WaitForSeconds(1.5f);

        GameObject fx = Instantiate(Resources.Load("Prefabs/Particles/ScaleableExplosion"), transform) as GameObject;
        fx.transform.localPosition = Vector3.zero;

        // The target is hidden, not destroyed.
        objectToDestroy.SetActive(false);
        MissionController.Instance.ObjectiveCompleted(this);
        _ingameText.showText(Localizer.text("OBJECTIVE_COMPLETE"), 0f);
        StartCoroutine(hideProgress());
    }

    public string GetName()
    {
        return "OBJECTIVE_DESTROY_FACTORY";
    }

    public string GetLocalizedName()
    {
        return Localizer.text("OBJECTIVE_DESTROY_FACTORY");
    }

    public void SetActive()
    {
        for (int i = 0; i < shieldDisablers.Length; i++)
        {
            shieldDisablers[i].SetActive();
        }
        _ingameText.showText(Localizer.text("OBJECTIVE_DISABLE_SHIELD"), 0f);
        _isActive = true;
    }

    public bool IsFinished()
    {
        // Finished when the weighted progress from GetProgress reaches 1.
        return GetProgress() >= 1f;
    }

    public bool IsActive()
    {
        return _isActive;
    }

    public float GetProgress()
    {
        float progress = 0;
        for (int i = 0; i < shieldDisablers.Length; i++)
        {
            // Disablers share 75% and planting 25%, with the divisor fixed at 3; three disablers
            // at 1.0 sum to 1, times 0.75 gives 0.75, and a full planting timer adds 0.25 for 1.0.
            progress += shieldDisablers[i].GetProgress() / 3;
        }
        progress *= 0.75f;

        progress += (_currentPlantBombTime / plantBombTime) * 0.25f;
        return progress;
    }

    public bool IsTargetedByEnemies()
    {
        return false;
    }

    public bool HasSpawnPosition()
    {
        return true;
    }

    public Color GetColor()
    {
        return _indicatorColor;
    }

    public void SetColor(Color color)
    {
        _indicatorColor = color;
        _objectiveCircle.SetActiveColor(color);
        for (int i = 0; i < shieldDisablers.Length; i++)
        {
            shieldDisablers[i].SetColor(color);
        }
    }

    private bool isShieldDisabled()
    {
        return getNumberOfActiveDisablers() == 0;
    }

    private int getNumberOfActiveDisablers()
    {
        int count = 0;
        for (int i = 0; i < shieldDisablers.Length; i++)
        {
            if (!shieldDisablers[i].IsCompleted())
            {
                count++;
            }
        }
        return count;
    }

    public void DebugFinish()
    {
        // A very large timer pushes GetProgress above 1, so IsFinished reports true; the bomb,
        // explosion and hide sequence are skipped.
        _currentPlantBombTime = 9999f;
        MissionController.Instance.ObjectiveCompleted(this, false);
    }

    public bool ShowIndicatorArrow()
    {
        return true;
    }

    public int GetObjectiveExp()
    {
        return objectiveExp + Mathf.RoundToInt(expCurve.Evaluate(GameData.Instance.getPlayerLevel()));
    }

    public float GetCaptureRange()
    {
        // Points at the first uncompleted disabler in child order; once all are done, the central
        // circle.
        for (int i = 0; i < shieldDisablers.Length; i++)
        {
            if (!shieldDisablers[i].IsCompleted())
            {
                // One unit inside the radius, as for the central circle.
                return shieldDisablers[i].objectiveCircle.Radius - 1f;
            }
        }
        return _objectiveCircle.Radius - 1f;
    }

    public Vector3 GetCapturePosition()
    {
    	for (int i = 0; i < shieldDisablers.Length; i++)
		{
			if(!shieldDisablers[i].IsCompleted())
			{
				return shieldDisablers[i].objectiveCircle.transform.position;
			}
		}
		return _objectiveCircle.transform.position;
    }
}
