/*
 * Lays out a row of charge arrows, all pointed at one target, spaced PositionOffset apart with
 * staggered show delays, and switches them on or off as a group; Show does nothing while the row
 * is already active.
 */
using UnityEngine;

public class ChargeIndicatorArrows : MonoBehaviour
{
    public ChargeIndicatorArrow[] Arrows;

    bool IsActive = false;

    public float PositionOffset = 0.85f;
    public float ShowDelay = 0.15f;
    public float ShowTime = 0.7f;
    public float RotateToTargetSpeed = 5;

    public GameObject ChargeStunParticlesBoneMountObject;

    public void Show(GameObject target)
    {
        if (!IsActive)
        {
            Vector3 LookingPoint = target.transform.position + (target.transform.position - gameObject.transform.position).normalized * 100;

            float offset = PositionOffset/2;
            int timesToIncreaseOffset = 3;
            int currentOffsetChangePosition = 0 + 1;

            int NextOffsetChangePosition = currentOffsetChangePosition;

            for (int i = 0; i < Arrows.Length; i++)
            {
                if (Arrows[i] != null && target != null)
                {
                    Arrows[i].SetTarget(target);

                    // Indices 1, 4, 7 and so on get an extra half spacing: with 0.85, arrow 0 sits
                    // at 0.85, arrow 1 at 2.125 and arrow 2 at 2.55.
                    if(i == NextOffsetChangePosition)
                    {
                        NextOffsetChangePosition += timesToIncreaseOffset;
                        Arrows[i].SetPositionOffset((i + 1) * PositionOffset + offset);
                    }
                    else
                    {
                        Arrows[i].SetPositionOffset((i + 1) * PositionOffset);
                    }
                    
                    // Each arrow starts fading ShowDelay later than the one before, 0.15 seconds
                    // apart by default; this is set before activation because the arrow reads it
                    // on enable.
                    Arrows[i].SetDelay(i * ShowDelay);
                    Arrows[i].SetShowTime(ShowTime);
                    Arrows[i].gameObject.SetActive(true);
                    // Stays false if every arrow or the target is null, so a later Show can try
                    // again.
                    IsActive = true;
                }
            }
        }
    }

    public void Hide()
    {
        if (IsActive)
        {
            for (int i = 0; i < Arrows.Length; i++)
            {
                if (Arrows[i] != null)
                {
                    Arrows[i].gameObject.SetActive(false);
                    IsActive = false;
                }
            }
        }
    }
}
