/*
 * Holds an editor-assigned array of live-event background handlers.
 */
using UnityEngine;

public class LiveEventsAllBackgroundsHandler : MonoBehaviour
{
    public LiveEventsBackgroundHandler[] Backgrounds;
}
