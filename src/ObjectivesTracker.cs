/*
 * Builds the objectives window at Start from the current mission. It clones TemplateDisplay once
 * per mandatory objective below the mandatory header and once per star condition not yet obtained
 * below the star header. On boss levels it skips mandatory rows and moves the window instead. It
 * subscribes to MissionController's ObjectivesStatusChanged to refresh every row. Three seconds
 * after start it collapses the list, unless the player has already toggled it.
 * ToggleHidingObjectives flips the collapsed state, rotates HideArrow and forwards the hide state
 * to each row's ChangeState.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectivesTracker : MonoBehaviour { //This is the small window at the top of the screen with the objectives

    public GameObject TemplateDisplay;
    public ObjectiveDisplay MandatoryObjectivesHeader;
    public ObjectiveDisplay OptionalObjectivesHeader;
    public GameObject StarConditionsHeader;
    public RectTransform HideArrow;
    public float BossFightTrackerYPosition;

    protected Mission _currentMisison;
    protected List<Objective> _mandatoryObjectives;
    protected List<Objective> _optionalObjectives;
    protected List<ObjectiveDisplay> _objectivesDisplays;

    protected bool _objectivesHidden = false; //true if the window is closed

    /// <summary>
    /// Read by hideListAfterDelay: any manual toggle before the delay ends cancels the automatic
    /// collapse.
    /// </summary>
    protected int _toggleCalledCount = 0; //counts how many times the window is opened/closed

    protected Coroutine _hideListAfterDelayCoroutine;

    protected virtual void Start()
    {
        _currentMisison = GameData.Instance.GetCurrentMission();
        
        _mandatoryObjectives = new List<Objective>();
        _optionalObjectives = new List<Objective>();
        
        _objectivesDisplays = new List<ObjectiveDisplay>();

        // Rows are inserted right after the header and the index is advanced each time, so rows
        // keep the mission's order.
        int siblingIndex = MandatoryObjectivesHeader.transform.GetSiblingIndex() + 1;

        int levelIndex = GameData.Instance.getSessionLevel();
        
        bool isBossLevel = GameData.Instance.isBossLevel(levelIndex); 
        
        MandatoryObjectivesHeader.gameObject.SetActive(!isBossLevel);
        
        if(!isBossLevel)
        {
            for(int i = 0; i < _currentMisison.Objectives.Count; i++)
            {
                if (_currentMisison.Objectives[i].IsOptional) //ignore optional objectives
                {
                    continue;
                }

                // Only mandatory objectives become rows in `_objectivesDisplays`. Star condition
                // rows are not tracked there and are never refreshed or hidden by this class.
                GameObject display = Object.Instantiate(TemplateDisplay, transform);
                ObjectiveDisplay objectiveDisplay = display.GetComponent<ObjectiveDisplay>();
                _objectivesDisplays.Add(objectiveDisplay);
                objectiveDisplay.SetObjective(_currentMisison.Objectives[i]);
                
                _mandatoryObjectives.Add(_currentMisison.Objectives[i]);
                display.transform.SetSiblingIndex(siblingIndex);
                siblingIndex++;
            }
        }
        else
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, BossFightTrackerYPosition);
        }
        
        // The star header stays hidden unless at least one unobtained condition adds a row below.
        StarConditionsHeader.SetActive(false);
        
        int starConditionSiblingIndex = StarConditionsHeader.transform.GetSiblingIndex() + 1;
        
        for(int i = 0; i < _currentMisison.starConditionsList.Count; i++)
        {
            bool result = GameData.Instance.isMissionStarObtained(levelIndex, i);
            
            if (result)
            {//don't show achieved star conditions
                continue;
            }

            GameObject display = Object.Instantiate(TemplateDisplay, transform);
            StarConditionHandler starConditionHandler = display.GetComponent<StarConditionHandler>();
            // `result` is always false here, since obtained conditions were skipped above.
            starConditionHandler.setStarCondition(_currentMisison.starConditionsList[i],result);
            
            display.transform.SetSiblingIndex(starConditionSiblingIndex);
            starConditionSiblingIndex++;
            StarConditionsHeader.SetActive(true);
        }

        // The optional header is destroyed when the optional list is empty.
        if (_optionalObjectives.Count == 0 && OptionalObjectivesHeader != null)
            Destroy(OptionalObjectivesHeader.gameObject);

        // Deactivated only after all clones are made, so the clones are instantiated from an
        // active template.
        TemplateDisplay.SetActive(false);

        _hideListAfterDelayCoroutine = StartCoroutine(hideListAfterDelay());

        // Subscribes before the first manual refresh so that later status changes also reach the
        // rows.
        MissionController.Instance.ObjectivesStatusChanged += updateObjectivesStatus;
        
        updateObjectivesStatus();
    }
    
    protected IEnumerator hideListAfterDelay()
    {
        // Scaled time, so a paused game delays the automatic collapse.
        yield return new WaitForSeconds(3);
        if (_toggleCalledCount == 0)
        {
            ToggleHidingObjectives();
        }
    }

    protected virtual void OnDestroy()
    {
        // The controller may already be gone during teardown, so it is checked before
        // unsubscribing.
        if (MissionController.Instance)
        {
            MissionController.Instance.ObjectivesStatusChanged -= updateObjectivesStatus;
        }
    }

    protected void updateObjectivesStatus()
    {
        // Status is refreshed first, so the ChangeState calls below act on current active and
        // finished states.
        for(int i = 0; i < _objectivesDisplays.Count; i++)
        {
            _objectivesDisplays[i].UpdateObjectiveStatus();
        }

        if (_objectivesHidden)
        {
            for(int i = 0; i < _objectivesDisplays.Count; i++)
            {
                // While collapsed, only active unfinished rows stay shown. Others collapse with
                // the delayed completion animation.
                _objectivesDisplays[i].ShowIfActive();
            }

            if(allOptionalObjectivesFinished())
            {
                OptionalObjectivesHeader.ChangeState(true, false);
            }
        }
        else
        {
            //needed to hide the display correctly, when it changes state non optional objectives do not trigger the animation because it is not active
            for(int i = 0; i < _objectivesDisplays.Count; i++)
            {
                _objectivesDisplays[i].ChangeState(false, false, false);
            }
        }

        // The toggle arrow only appears with two or more rows. For example, a mission with a
        // single mandatory objective has no arrow.
        HideArrow.gameObject.SetActive(_objectivesDisplays.Count > 1);
    }

    public void ToggleHidingObjectives()
    {
        _objectivesHidden = !_objectivesHidden;

        // 180 degrees while the list is open, 0 when collapsed, tweened over half a second.
        float angle = 180;

        if (_objectivesHidden)
        {
            angle = 0;
        }

        if (_objectivesHidden == false)
        {
            SWRVE.SendEvent("mission.objectiveList");
            SWRVE.SendUserAttributes();
        }

        iTween.Stop(HideArrow.gameObject);
        iTween.RotateTo(HideArrow.gameObject, new Hashtable{{"z", angle}, {"time", .5f}});

        for(int i = 0; i < _objectivesDisplays.Count; i++)
        {
            // hideOnComplete is false, so eligible rows collapse immediately without the 2-second
            // wait, and active unfinished rows stay visible.
            _objectivesDisplays[i].ChangeState(_objectivesHidden, false, false);
        }

        if(allOptionalObjectivesFinished())
        {
            OptionalObjectivesHeader.ChangeState(_objectivesHidden, false, false);
        }

        _toggleCalledCount++;
    }

    private bool allOptionalObjectivesFinished()
    {
        // True only for a non-empty list with no unfinished entry. For example, [finished,
        // finished] gives true and an empty list gives false.
        return _optionalObjectives.Count > 0 && _optionalObjectives.ConvertAll(objective => objective.Handler.IsFinished()).Contains(false) == false;
    }
}
