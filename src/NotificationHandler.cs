/*
 * Base class for badge notifications. Awake starts endless ping-pong wobble and pulse tweens on
 * the badge image. Each frame, Update shows the image only while IsNotificationActive holds;
 * subclasses override that check, and this base always reports active.
 */
using UnityEngine;

public class NotificationHandler : MonoBehaviour
{
    public GameObject NotificationImage;

    protected virtual void Awake()
    {
        // Starting at -10 degrees and rotating to +10 with ping-pong looping gives a symmetric
        // swing between the two angles.
        NotificationImage.transform.rotation = Quaternion.Euler(0.0f, 0.0f, -10.0f);

        iTween.RotateTo(NotificationImage, iTween.Hash("z", 10.0f, "time", 0.5f, "islocal", true, "looptype", iTween.LoopType.pingPong, "easetype", iTween.EaseType.easeInOutSine));
        iTween.ScaleTo(NotificationImage, iTween.Hash("scale", new Vector3(0.8f, 0.8f, 0.8f), "time", 0.75f, "islocal", true, "looptype", iTween.LoopType.pingPong, "easetype", iTween.EaseType.easeInOutSine));
    }

    // Virtual functions
    public virtual bool IsNotificationActive()
    {
        return true;
    }

    protected virtual void Update()
    {
        NotificationImage.SetActive(IsNotificationActive());
    }
}
