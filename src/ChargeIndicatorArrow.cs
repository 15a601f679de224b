/*
 * Rotates one UI arrow to point at a target. Each time the arrow is enabled, it is reset to
 * transparent and, after a delay, a looping iTween fade up to full alpha starts. The delay and
 * show time are read on enable, so they must be set before the object is activated.
 */
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChargeIndicatorArrow : MonoBehaviour
{
    public RectTransform Arrow;
    GameObject Target = null;
    public bool UseTargetDirectionInsteadOfTargetPosition = false;
    Image _arrowImage;
    Color _targetColor;

    float StartDelay = 0;
    float ShowTime = 1f;

    void OnEnable()
    {
        if (_arrowImage == null)
        {
            _arrowImage = Arrow.GetComponent<Image>();
        }
        ResetAlpha();

        StartCoroutine(StartFadeing(StartDelay));
    }

	// Update is called once per frame
	void Update ()
    {
        if (Target != null)
        {
            UpdateRotation();
        }
    }

    void ResetAlpha()
    {
        var color = _arrowImage.color;
        color.a = 0;
        _arrowImage.color = color;
    }

    IEnumerator StartFadeing(float StartDelay)
    {
        yield return new WaitForSeconds(StartDelay);
        var t = new System.Collections.Hashtable();
        // Fades from the reset alpha of 0 to 1 over ShowTime; looptype loop restarts from the
        // start values each cycle, so the arrow fades in again and again.
        iTween.FadeTo(Arrow.gameObject, t =
        new System.Collections.Hashtable { { "looptype", iTween.LoopType.loop },
                                                 { "time", ShowTime },{ "alpha", 1} });
    }

    public void SetTarget(GameObject TargetObject)
    {
        Target = TargetObject;
    }

    public void SetDelay(float Delay)
    {
        StartDelay = Delay;
    }

    public void SetShowTime(float Time)
    {
        ShowTime = Time;
    }

    public void SetColor(Color color)
    {
        _targetColor = color;
        if (_arrowImage == null)
        {
            _arrowImage = Arrow.GetComponent<Image>();
        }
        _arrowImage.color = color;
    }

    public void SetPositionOffset(float offset)
    {
        var target_t_position = Arrow.gameObject.transform.localPosition;
        target_t_position.y = offset;
        Arrow.gameObject.transform.localPosition = target_t_position;
    }

    void UpdateRotation()
    {
        if (Target != null)
        {
            if (UseTargetDirectionInsteadOfTargetPosition)
            {
                // Aims at a far point along the direction to the target rather than at the target
                // itself.
                Vector3 LookingPoint = gameObject.transform.position + (Target.transform.position - gameObject.transform.position).normalized * 1000;

                transform.rotation = Quaternion.LookRotation(LookingPoint - transform.position);
            }
            else
            {
                transform.rotation = Quaternion.LookRotation(Target.gameObject.transform.position - transform.position);
            }

            // Replaces the look rotation with a flat 90 degree tilt about x, keeping only the yaw
            // read from Arrow's world angles.
            transform.rotation = Quaternion.Euler(90f, Arrow.transform.eulerAngles.y, 0);
        }
    }
}
