/*
 * Shows only the child of ObjectsParent whose name equals the hint id, or the boss's enemy type
 * when a boss config is given.
 */
using System;
using UnityEngine;


public class Hints3DPreview : MonoBehaviour
{
    public Transform ObjectsParent;

    public void SetMission(BossFightConfig bossFightConfig, string hintId)
    {
        if (bossFightConfig != null)
        {
            hintId = bossFightConfig.EnemyType.ToString();
        }
        for (int i = 0; i < ObjectsParent.childCount; ++i)
        {
            Transform childTransform = ObjectsParent.GetChild(i);
            // Names are compared exactly and case-sensitively, so if no child matches, every child
            // is hidden.
            childTransform.gameObject.SetActive(childTransform.name.Equals(hintId));
        }
    }
}
