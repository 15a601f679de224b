/*
 * Copies a reference CanvasGroup's alpha onto this object's CanvasGroup every frame while active,
 * and resets it to fully transparent whenever the object is enabled or disabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class SoftEnable : MonoBehaviour
{
    public CanvasGroup ReferenceCanvasGroup;

    private CanvasGroup canvasGroup;

    public float animTime = 0.2f;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    void OnEnable()
    {
        canvasGroup.alpha = 0;
    }
    void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            canvasGroup.alpha = ReferenceCanvasGroup.alpha;
        }
    }

    void OnDisable()
    {
        canvasGroup.alpha = 0;
    }
}
