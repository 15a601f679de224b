using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Forwards one drag gesture to another object through SendMessage, after the tutorial is
/// completed.
/// </summary>
public class DragSender : MonoBehaviour, IDragHandler, IEndDragHandler
{
	[Tooltip("GameObject that you want to send drag info to")]
	public GameObject targetGameObject;

	private bool suspendDrag;

	// Use this for initialization
	void Start()
	{
	
	}

	// Called when the game object is enabled in the hierarchy
	void OnEnable()
	{

	}

	// Update is called once per frame
	void Update()
	{
	
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (suspendDrag || !GameData.Instance.isTutorialCompleted())
		{
			return;
		}
		else
		{
			// Only the first OnDrag of a gesture is forwarded; later ones are dropped until
			// OnEndDrag clears the flag.
			suspendDrag = true;
		}

		if (targetGameObject.activeSelf)
		{
			targetGameObject.SendMessage("OnDrag", eventData);
		}

	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (targetGameObject.activeSelf)
		{
			targetGameObject.SendMessage("OnEndDrag", eventData);
		}
		// Cleared even when the target is inactive, so the next drag can be forwarded.
		suspendDrag = false;
	}
}
