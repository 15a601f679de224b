/*
 * Drives one row of the objectives list, or a header row when no objective is set. It shows an
 * objective's name, colour marker, progress bar and checkmark, and shrinks the row's height to
 * hide it or grows it back. SetObjective must run before UpdateObjectiveStatus. Update then
 * refreshes the name and fill each frame. ChangeState decides when to hide or show: hide starts an
 * optionally delayed iTween from the current `_hidingProgress`, and show cancels a pending delayed
 * hide and tweens back. When a finished objective is hidden with the effect flag set, a completion
 * VFX prefab is loaded asynchronously and attached to the player.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveDisplay : MonoBehaviour
{
    public Image ObjectiveProgress;
    public Text ObjectiveName;
    public Image Checkmark;
    public Image ObjectiveColor;
    public GameObject ObjectiveCompleteEffect;
    
    /// <summary>
    /// Row heights for the hide tween: progress 0 gives 55 (fully shown) and progress 1 gives -4
    /// (collapsed).
    /// </summary>
    private float _minHeight = -4f;
    private float _maxHeight = 55f;

    private RectTransform _rectTransform;

    private Objective _objective;

    private Color _inactiveObjectiveColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    
    //an object is hidden at the moment of finishing it
    private bool _isHidden;
    /// <summary>
    /// Last tween value, from 0 to 1. Each new tween starts here, so reversing mid-animation
    /// continues from the current height instead of jumping.
    /// </summary>
    private float _hidingProgress;

    private float _hidingAnimationDuration = 0.3f;

    /// <summary>
    /// Only delayed hides are stored here, so show() can cancel one that has not started its tween
    /// yet.
    /// </summary>
    private IEnumerator _hideOnCompleteCoroutine;
    
    private ResourceRequest AsyncResourceRequest;

    

    protected virtual void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        // Setup is skipped entirely when no progress image is assigned. Otherwise the bar starts
        // empty and hidden, and the colour marker starts shown.
        if(ObjectiveProgress != null)
        {
            ObjectiveProgress.fillAmount = 0;
            ObjectiveColor.gameObject.SetActive(true);
            Checkmark.gameObject.SetActive(false);
            ObjectiveProgress.gameObject.SetActive(false);
        }
       
    }

    public void SetObjective(Objective objective)
    {
        _objective = objective;

        ObjectiveName.text = _objective.Handler.GetLocalizedName();
    }

    /// <summary>
    /// Assumes SetObjective was called, since `_objective` is read without a null check. A finished
    /// objective swaps the colour marker and bar for the checkmark. Partial progress shows the bar.
    /// Otherwise a mandatory objective hides its bar, while an optional one keeps the bar that was
    /// activated just above.
    /// </summary>
    public void UpdateObjectiveStatus()
    {
        if (_objective.Handler.IsActive())
        {
            ObjectiveName.color = Color.white;
            float progress = _objective.Handler.GetProgress();
            ObjectiveColor.gameObject.SetActive(true);
            ObjectiveColor.color = _objective.Handler.GetColor();
            ObjectiveProgress.gameObject.SetActive(true);

            if (_objective.Handler.IsFinished())
            {
                ObjectiveColor.color = Color.white;
                ObjectiveColor.gameObject.SetActive(false);
                Checkmark.gameObject.SetActive(true);
                ObjectiveProgress.gameObject.SetActive(false);
            }
            else if(progress > 0 && progress < 1)
            {
                ObjectiveProgress.gameObject.SetActive(true);
            }
            else if(_objective.IsOptional == false)
            {//optional are always active
                ObjectiveProgress.gameObject.SetActive(false);
            }
        }
        else
        {
            // An inactive objective keeps its bar and checkmark state and is only greyed out.
            ObjectiveColor.gameObject.SetActive(false);
            ObjectiveName.color = _inactiveObjectiveColor;
        }
    }

    /// <summary>
    /// Per-frame refresh of name and fill amount. The checkmark is left to UpdateObjectiveStatus.
    /// </summary>
    protected virtual void Update()
    {
        if (_objective != null)
        {
            float progress = 0;

            if (_objective.Handler != null && _objective.Handler.IsActive())
            {
                ObjectiveName.text = _objective.Handler.GetLocalizedName();
                
                progress = _objective.Handler.GetProgress();

                if (progress > 0 && progress < 1)
                {
                    ObjectiveColor.gameObject.SetActive(true);
                    ObjectiveProgress.gameObject.SetActive(true);
                    ObjectiveProgress.fillAmount = progress;
                }
                else if(_objective.Handler.IsFinished())
                {
                    ObjectiveColor.gameObject.SetActive(false);
                }
                else
                {
                    ObjectiveColor.gameObject.SetActive(true);
                    ObjectiveProgress.gameObject.SetActive(false);
                }
            }
        }
    }
    
    /// <summary>
    /// Passes canBeHidden() as the hide request. Rows that are inactive or finished get hidden, and
    /// other rows that were hidden get shown again.
    /// </summary>
    public void ShowIfActive()
    {
        ChangeState(canBeHidden(),true);
    }

    public void ChangeState(bool shouldHide, bool shouldPlayEffect, bool hideOnComplete = true)
    {
        // Coroutines cannot be started on an inactive GameObject, so nothing happens while the row
        // is out of the hierarchy.
        if (!gameObject.activeInHierarchy)
            return;
        
        // With hideOnComplete, the hide waits 2 seconds before collapsing. Header rows (no
        // objective) never get the completion effect. An eligible row that is not finished is
        // inactive and collapses at once.
        if ( shouldHide && !_isHidden && canBeHidden())
        {
            if(_objective == null)
            {
                if(hideOnComplete)
                {
                    _hideOnCompleteCoroutine = hide(2, false);
                    StartCoroutine(_hideOnCompleteCoroutine);
                }
                else
                {
                    StartCoroutine(hide(0, false));
                }
            }
            else if(_objective.Handler.IsFinished())
            {
                if(hideOnComplete)
                {
                    _hideOnCompleteCoroutine = hide(2, true);
                    StartCoroutine(_hideOnCompleteCoroutine);
                }
                else
                {
                    StartCoroutine(hide(0, true));
                }
                
                if (shouldPlayEffect)
                {
                    SpawnVFXRayOnPlayer();
                }
            }
            else
            {
                StartCoroutine(hide(0, false));
            }
        }
        else if (!shouldHide && _isHidden)
        {
            show();
        }
        else if(_objective != null && _objective.Handler.IsFinished())
        {
            ObjectiveCompleteEffect.SetActive(true);
        }
    }
    
    private IEnumerator hide(int delayTime, bool isEffectAvailable)
    {
        // Set before the delay so further hide requests during the wait are ignored.
        _isHidden = true;

        if (isEffectAvailable)
        {
            ObjectiveCompleteEffect.SetActive(true);
        }

        // Real-time wait, so the delay is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(delayTime);

        iTween.Stop(gameObject);
        // iTween calls updateHidingAnimation by name with each interpolated value over 0.3
        // seconds.
        iTween.ValueTo(gameObject,iTween.Hash("from", _hidingProgress, "to", 1f, "time", _hidingAnimationDuration, "onupdate", "updateHidingAnimation"));
    }

    private void show()
    {
        if (_hideOnCompleteCoroutine != null)
        {
            StopCoroutine(_hideOnCompleteCoroutine);
            _hideOnCompleteCoroutine = null;
        }

        _isHidden = false;

        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject,iTween.Hash("from", _hidingProgress, "to", 0f, "time", _hidingAnimationDuration, "onupdate", "updateHidingAnimation"));
    }

    private void updateHidingAnimation(float value)
    {
        // Example: value 0.5 gives Mathf.Lerp(55, -4, 0.5) = 25.5 height, while the width is kept
        // unchanged.
        _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, Mathf.Lerp(_maxHeight, _minHeight, value));
        _hidingProgress = value;
    }

    private bool canBeHidden()
    {
        // A header row with no objective can always be hidden. Otherwise only inactive or finished
        // objectives can.
        if (_objective == null)
            return true;

        bool isActive = _objective.Handler.IsActive();
        bool isFinished = _objective.Handler.IsFinished();
        return (isActive == false || isFinished);
    }
    
    private void SpawnVFXRayOnPlayer()
    {
		try{
            // The load is asynchronous, so the effect is created later in
            // VFXAsyncRequestCompleted.
            AsyncResourceRequest = Resources.LoadAsync("Effects/Particles/VFX_ObjectiveComplete_Gold");
            AsyncResourceRequest.completed += VFXAsyncRequestCompleted ;
		}
		catch (System.Exception e) {
            Debug.LogError("SpawnVFX ERROR: " + e);
		}
    }

    public void VFXAsyncRequestCompleted(AsyncOperation asyncOperation)
	{
            // Spawns the loaded prefab at the player and parents it there so it follows the
            // player. It then unsubscribes and clears the request.
            GameObject go = Instantiate(AsyncResourceRequest.asset) as GameObject;
            go.transform.position = LevelController.Instance.player.transform.position;
            go.transform.parent = LevelController.Instance.player.transform;
             
            AsyncResourceRequest.completed -= VFXAsyncRequestCompleted ;
            AsyncResourceRequest = null ;
	}

    void OnDisable()
    {
        // Drops a pending load's callback so no effect is instantiated after this row is disabled.
        if(AsyncResourceRequest != null){
            AsyncResourceRequest.completed -= VFXAsyncRequestCompleted ;
            AsyncResourceRequest = null ;
        }
    }
}
