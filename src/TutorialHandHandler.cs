using UnityEngine;
using UnityEngine.UI;

/* Hand placement will be defined by TutorialManager, then it will call the apropriate function on the tutorial hand script
 * there are two ways to set a tutorial hand position, either by directly setting its world space position, or by setting its 
 * position relatively to another gameobject defined in the scene. This later method is preferable since the tutorial hand
 * will follow the game object if the player changes resolution during the tutorial.
 */

/* ISSUE TO KEEP IN MIND: THIS SCRIPT ASSUMES THAT THE HAND CANVAS CAMERA WILL ALWAYS MAINTAIN THE SAME POSITION IN THE SCENE
 * EVEN THROUGH CHANGES OF RESOLUTION. IF IT DOES NOT, YOU MUST MANUALLY CALL SET WORLD POSITION ON THE TUTORIAL MANAGER. THIS
 * MAY LOOK RATHER BROKEN IN THE INSPECTOR, BUT BELIEVE ME, IT WASN'T EASILY DONE.
 */
public class TutorialHandHandler : MonoBehaviour 
{
	public Camera uiCamera;
	public Camera handCam;
	public GameObject handRoot;
	public GameObject handModel;
	public Vector3 handOffset; //this will be added to the final position
	private Vector3? _worldPosition = null;

    //will set the position of the hand directly using world space.
	public void setWorldPosition(Vector3 pos)
    {
        // Setting the stored position makes LateUpdate re-apply it every frame until the hand is
        // placed another way.
        handModel.SetActive(true);
        _worldPosition = pos;
        // The point is mapped through viewport space, so the hand lands over the same screen spot
        // even though handCam sits elsewhere in the scene.
        Vector3 normTar = CameraMain.main.WorldToViewportPoint(pos);
        handRoot.transform.position = handCam.ViewportToWorldPoint(normTar) + handOffset;
    }

    //set the position of the hand with the position of a gameobject inside the interface
	public void setUIPosition(GameObject uiItem, bool hideHand)
    {
        handModel.SetActive(true);
        _worldPosition = null;
        if(hideHand)
        {
            handRoot.SetActive(false);
        }
        else
        {
            handRoot.SetActive(true);
        }
        // Unlike TweenUIPosition, this snaps at once and never uses a relative offset.
        handRoot.transform.position = getTargetPosition(uiItem) + handOffset;
    }

    /* set the target position of the tutorial hand relatively to a gameobject inside the UI, and animates the hand
     * using iTween.
     */
    public void TweenUIPosition(GameObject uiTargetItem, Vector2 relativeOffset)
    {
        // This only tweens once to the target's current position.
        _worldPosition = null;
        iTween.MoveTo(
            handRoot,
            iTween.Hash(
                "easeType", iTween.EaseType.easeOutSine,
                "position", getTargetPosition(uiTargetItem, relativeOffset) + handOffset,
                "time", 0.3f));
    }

    // get target position relative to another game object on the UI
    private Vector3 getTargetPosition(GameObject uiTargetItem)
    {
        return getTargetPosition(uiTargetItem, Vector2.zero);
    }

    /// <summary>
    /// relativeOffset is a fraction of the target's rect size measured from its center. For a
    /// 200x100 rect, (0.5, 0) gives 100 units to the right, which is the right edge.
    /// </summary>
    private Vector3 getTargetPosition(GameObject uiTargetItem, Vector2 relativeOffset)
    {
        RectTransform rect = uiTargetItem.GetComponent<RectTransform>();
        Vector2 offset;
        offset = new Vector2(rect.rect.size.x * relativeOffset.x, rect.rect.size.y * relativeOffset.y);
        // The target is read through uiCamera and placed through handCam, because the hand is
        // drawn by a different camera than the interface.
        Vector3 normTar = uiCamera.WorldToViewportPoint(rect.TransformPoint(rect.rect.center  + offset));
        return handCam.ViewportToWorldPoint(normTar);
    }

    /* Usually, we use the double tap tutorial hand. This method allows you to execute this animation*/
    public void playDoubleTap()
    {
        handRoot.GetComponent<Animator>().Play("IDLE_DOUBLE_TAP");
    }

    /// <summary>
    /// This runs after Update, so the re-applied world position uses camera moves made in the same
    /// frame.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (_worldPosition != null)
        {
            // Calling setWorldPosition again re-activates handModel every frame while a world
            // position is stored.
            setWorldPosition((Vector3)_worldPosition);
        }
    }
}
