using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a prefab from Resources "Prefabs/Offers/" in a RawImage through the camera render texture
/// inside that prefab. Loads can overlap, so a finished load is kept only if its path still matches
/// currentlyRenderedObjectPath.
/// </summary>
public class RenderedToTextureObjectHandler : MonoBehaviour
{
    //rendered object parent
    public GameObject RenderedObjectsParent;

    public Vector3 RenderedObjectPosition;

    //rt raw image
    public RawImage TargetRawImage;

    public bool DestroyRenderedObjectOnDisable;

    public Action OnOfferObjectAsyncLoadingCompleted;

    public bool IsOnPopup;

    private GameObject renderedObject;

    private const string renderedObjectsPath = "Prefabs/Offers/";

    private ResourceRequest AsyncLoadedObj;

    //shop / inventory path store here path of the object displayed in rt image
    private string currentlyRenderedObjectPath = string.Empty;

    //the name of the prefab to show
    private string ObjectPathToLoad = string.Empty;

    //stored the name of the prefab which wasnt loaded completly
    private string NotFullyLoadedObjectPath = string.Empty;
    private bool ShowTriggered;

    public void OnEnable()
    {
        // Popups skip the reload on enable, because OnDisable destroys their object.
        if (ObjectPathToLoad != string.Empty && !IsOnPopup && renderedObject == null && currentlyRenderedObjectPath != ObjectPathToLoad)
        {
            Show();
        }
        if (renderedObject != null && !renderedObject.activeInHierarchy)
        {
            renderedObject.SetActive(true);
        }
    }

    public void ShowOfferObject(string objectPath)
    {
        if (objectPath != string.Empty)
        {
            //store path of the object to be displayed
            ObjectPathToLoad = objectPath;

            // Any old object is destroyed here, whether or not the handler is active.
            if (renderedObject != null)
            {
                //destory the object which is currently displayed in the RT and load the one from objectPath
                currentlyRenderedObjectPath = string.Empty;

                Destroy(renderedObject);
            }

            Show();

        }
    }

    private void Show()
    {
        currentlyRenderedObjectPath = ObjectPathToLoad;
        TargetRawImage.gameObject.SetActive(false);
        // The coroutine runs on GameData's object, so it keeps going while this object is
        // inactive; the path check after loading filters out stale results.
        GameData.Instance.StartCoroutine(OfferObjectAsyncLoadCoroutine(ObjectPathToLoad));
    }

    private IEnumerator OfferObjectAsyncLoadCoroutine(string objectPath)
    {
        if (IsOnPopup)
        {
            yield return new WaitForSeconds(.3f);
        }

        AsyncLoadedObj = Resources.LoadAsync(renderedObjectsPath + objectPath);

        while (!AsyncLoadedObj.isDone)
        {
            yield return null;
        }

        try
        {
            // Another ShowOfferObject or OnDisable changed the current path while this load ran,
            // so the result is dropped without being instantiated.
            if (currentlyRenderedObjectPath != objectPath)
            {
                yield break;
            }

            renderedObject = Instantiate(AsyncLoadedObj.asset as GameObject, RenderedObjectPosition, Quaternion.identity, RenderedObjectsParent.transform);
        }
        catch (Exception)
        {
        }

        TargetRawImage.gameObject.SetActive(true);
        // If the async result threw or gave nothing, the same path is loaded again synchronously.
        if (renderedObject == null)
        {
            if (currentlyRenderedObjectPath != objectPath)
            {
                yield break;
            }

            renderedObject = Instantiate(Resources.Load<GameObject>(renderedObjectsPath + objectPath), RenderedObjectPosition, Quaternion.identity, RenderedObjectsParent.transform);
        }
        if (renderedObject != null)
        {
            renderedObject.SetActive(true);
            TargetRawImage.texture = renderedObject.GetComponentInChildren<Camera>().targetTexture;
        }

        if (OnOfferObjectAsyncLoadingCompleted != null && renderedObject != null && renderedObject.activeInHierarchy)
        {
            OnOfferObjectAsyncLoadingCompleted();
            // Clearing the pending path stops OnEnable from loading the shown object again. This
            // only happens when a callback is set.
            ObjectPathToLoad = string.Empty;
        }

        yield break;
    }

    public void OnDisable()
    {
        if (renderedObject != null)
        {
            //clear the current path so that a pending load is discarded
            currentlyRenderedObjectPath = string.Empty;


            if (DestroyRenderedObjectOnDisable || IsOnPopup)
            {
                Destroy(renderedObject);
            }
            else
            {
                renderedObject.SetActive(false);
            }
        }
    }
}
