using System;
using UnityEngine;

/// <summary>
/// The base camera's touch control: one finger slides the camera over the base, two fingers pinch
/// to zoom; the tutorial can move the camera to a point. A drag beyond a few pixels counts as
/// panning, so the tap that ends it does not select a slot.
/// </summary>
public class BaseBuildingPinchToZoomAndSlideToMove : MonoBehaviour
{
	public Camera TargetCamera;
	public BaseController BaseController;
	public float SlideSpeed = 0.05f;
	public float ZoomSpeed = 0.05f;
	public float MinZoom = 20f;
	public float MaxZoom = 60f;
	public float PanThresholdPixels = 10f;
	public Vector2 SlideLimitsX = new Vector2(-50f, 50f);
	public Vector2 SlideLimitsZ = new Vector2(-50f, 50f);

	// Raised once per drag, when a slide starts.
	public event Action OnCameraDragAction;

	private bool isPanning;
	private bool dragging;
	private Vector2 dragStart;
	private Vector2 lastPointer;
	private Vector3 startCameraPosition;
	private bool startPositionKept;

	private bool movingToTarget;
	private Vector3 moveFrom;
	private Vector3 moveTo;
	private float moveDuration;
	private float moveElapsed;

	private Camera Cam
	{
		get { return TargetCamera != null ? TargetCamera : Camera.main; }
	}

	void Start()
	{
		if (Cam != null)
		{
			startCameraPosition = Cam.transform.position;
			startPositionKept = true;
		}
	}

	public bool GetIsPanning()
	{
		return isPanning;
	}

	public void ResetIsPanning()
	{
		isPanning = false;
	}

	/// <summary>Stops the slide under way (the finger must lift and touch again to slide).</summary>
	public void ClearSlide()
	{
		dragging = false;
		isPanning = false;
	}

	/// <summary>Moves the camera over the point (keeping its height and view offset) in the given seconds.</summary>
	public void MoveTutorialCameraToPosition(Vector3 position, float duration)
	{
		Camera cam = Cam;
		if (cam == null)
		{
			return;
		}
		Vector3 center = startPositionKept ? BaseBuildingConfig.Instance.BaseCenter : Vector3.zero;
		Vector3 offset = (startPositionKept ? startCameraPosition : cam.transform.position) - center;
		moveFrom = cam.transform.position;
		moveTo = new Vector3(position.x + offset.x, cam.transform.position.y, position.z + offset.z);
		moveDuration = Mathf.Max(0.0001f, duration);
		moveElapsed = 0f;
		movingToTarget = true;
	}

	/// <summary>The camera goes back to where it started.</summary>
	public void ResetCameraSlidePosition()
	{
		if (startPositionKept && Cam != null && !movingToTarget)
		{
			Cam.transform.position = startCameraPosition;
		}
		ClearSlide();
	}

	private bool SwipeLocked
	{
		get { return BaseController != null && (BaseController.GetIsTutorialSwipeLocked() || BaseController.IsUiPanelShown()); }
	}

	void Update()
	{
		Camera cam = Cam;
		if (cam == null)
		{
			return;
		}
		if (movingToTarget)
		{
			moveElapsed += Time.unscaledDeltaTime;
			float t = Mathf.Clamp01(moveElapsed / moveDuration);
			cam.transform.position = Vector3.Lerp(moveFrom, moveTo, t);
			movingToTarget = t < 1f;
			return;
		}

		if (Input.touchCount >= 2)
		{
			Touch first = Input.GetTouch(0);
			Touch second = Input.GetTouch(1);
			float previous = ((first.position - first.deltaPosition) - (second.position - second.deltaPosition)).magnitude;
			float current = (first.position - second.position).magnitude;
			Zoom((previous - current) * ZoomSpeed);
			dragging = false;
			isPanning = true;
			return;
		}

		bool pointerDown = Input.touchCount == 1 || Input.GetMouseButton(0);
		Vector2 pointer = Input.touchCount == 1 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
		if (!pointerDown)
		{
			dragging = false;
			return;
		}
		if (!dragging)
		{
			dragging = true;
			isPanning = false;
			dragStart = pointer;
			lastPointer = pointer;
			return;
		}
		if (SwipeLocked)
		{
			lastPointer = pointer;
			return;
		}
		if (!isPanning && (pointer - dragStart).magnitude > PanThresholdPixels)
		{
			isPanning = true;
			if (OnCameraDragAction != null)
			{
				OnCameraDragAction();
			}
		}
		if (isPanning)
		{
			Vector2 delta = pointer - lastPointer;
			Vector3 position = cam.transform.position - new Vector3(delta.x, 0f, delta.y) * SlideSpeed;
			Vector3 center = BaseBuildingConfig.Instance != null ? BaseBuildingConfig.Instance.BaseCenter : Vector3.zero;
			Vector3 origin = startPositionKept ? startCameraPosition : center;
			position.x = Mathf.Clamp(position.x, origin.x + SlideLimitsX.x, origin.x + SlideLimitsX.y);
			position.z = Mathf.Clamp(position.z, origin.z + SlideLimitsZ.x, origin.z + SlideLimitsZ.y);
			cam.transform.position = position;
		}
		lastPointer = pointer;
	}

	private void Zoom(float amount)
	{
		Camera cam = Cam;
		if (SwipeLocked)
		{
			return;
		}
		if (cam.orthographic)
		{
			cam.orthographicSize = Mathf.Clamp(cam.orthographicSize + amount, MinZoom, MaxZoom);
		}
		else
		{
			cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + amount, MinZoom, MaxZoom);
		}
	}
}
