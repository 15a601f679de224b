/*
 * Keeps one fade object alive across scene loads; the first instance becomes Instance and later
 * ones destroy themselves. Scale is set to zero on wake, hiding it.
 */
using UnityEngine;

public class FadeManager : MonoBehaviour
{

    public static FadeManager Instance { get; private set; }

    public GameObject Fade;

    protected virtual void Awake()
    {
        Debug.Log("haha--FadeManager--Awake隐藏加载fade页面");
        transform.localScale = Vector3.zero;

        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

    }

    protected virtual void OnDestroy()
    {
        if (Instance == gameObject)
        {
            Instance = null;
        }
    }
}
