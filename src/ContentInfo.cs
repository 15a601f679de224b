/*
 * Holds a localization id on a GameObject; AddOrGet returns the existing component or adds one, so
 * repeated calls share one instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentInfo : MonoBehaviour {
    public string LocalizedFromId;

    public static ContentInfo AddOrGet(GameObject obj) {
        ContentInfo info = obj.GetComponent<ContentInfo>();
        if (info == null) {
            info = obj.AddComponent<ContentInfo>();
        }

        return info;
    }

    
}
