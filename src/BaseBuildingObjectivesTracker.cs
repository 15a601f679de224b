/*
 * Rebuilds the current mission's objective list on demand. Restart removes earlier rows, clones
 * the hidden template once per objective, and places mandatory rows under their header and
 * optional rows under the optional header. It then starts the delayed hide and subscribes to
 * MissionController status changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseBuildingObjectivesTracker : ObjectivesTracker {

	/// <summary>
	/// Overrides the base Start with an empty body, so no list is built until Restart is called.
	/// </summary>
	protected override void Start () {
		
	}
	
	public void Restart() {
		TemplateDisplay.SetActive(false);
		if (_hideListAfterDelayCoroutine != null)
		{
			StopCoroutine(_hideListAfterDelayCoroutine);
		}

		if (_objectivesDisplays != null)
		{
			foreach (ObjectiveDisplay item in _objectivesDisplays)
			{
				// DestroyImmediate removes the old rows at once, because a deferred Destroy would
				// leave them as children and shift the sibling indexes computed below.
				DestroyImmediate(item.gameObject);
			}
		}

		this.gameObject.SetActive(true);

		_currentMisison = GameData.Instance.GetCurrentMission();

		_mandatoryObjectives = new List<Objective>();
		_optionalObjectives = new List<Objective>();

		_objectivesDisplays = new List<ObjectiveDisplay>();
		int mandatoryObjectivesIndex, optionalObjectivesIndex;
		mandatoryObjectivesIndex = MandatoryObjectivesHeader.transform.GetSiblingIndex() + 1;
		optionalObjectivesIndex = 0;
		if (OptionalObjectivesHeader != null)
		{
			OptionalObjectivesHeader.gameObject.SetActive(true);
			optionalObjectivesIndex = OptionalObjectivesHeader.transform.GetSiblingIndex() + 1;
		}

		for (int i = 0; i < _currentMisison.Objectives.Count; i++)
		{
			GameObject gameObject = Instantiate(TemplateDisplay, this.transform);
			ObjectiveDisplay objectiveDisplay = gameObject.GetComponent<ObjectiveDisplay>();

			// Clones of the inactive template start inactive, so each one is switched on here.
			objectiveDisplay.gameObject.SetActive(true);
			_objectivesDisplays.Add(objectiveDisplay);

			objectiveDisplay.SetObjective(_currentMisison.Objectives[i]);

			if (_currentMisison.Objectives[i].IsOptional)
			{
				if (OptionalObjectivesHeader != null)
				{
					_optionalObjectives.Add(_currentMisison.Objectives[i]);
					gameObject.transform.SetSiblingIndex(optionalObjectivesIndex);
					optionalObjectivesIndex++;
				}
			}
			else
			{
				_mandatoryObjectives.Add(_currentMisison.Objectives[i]);
				gameObject.transform.SetSiblingIndex(mandatoryObjectivesIndex);
				mandatoryObjectivesIndex++;
				// Each mandatory row goes in above the optional header and pushes it down one
				// place. For example, headers at siblings 0 and 3 give indexes 1 and 4; after one
				// mandatory row the optional header sits at 4, so optional rows start at 5.
				optionalObjectivesIndex++;
			}
		}

		// The header is hidden when there are no optional objectives and shown again on a later Restart.
		if (_optionalObjectives.Count == 0 && OptionalObjectivesHeader != null)
		{
			OptionalObjectivesHeader.gameObject.SetActive(false);
		}

		StartCoroutine(hideListAfterDelay());
		// Removed before subscribing, so repeated Restarts keep a single handler.
		MissionController.Instance.ObjectivesStatusChanged -= updateObjectivesStatus;
		MissionController.Instance.ObjectivesStatusChanged += updateObjectivesStatus;
		updateObjectivesStatus();
	}
	
}
