/*
 * Fades a UI panel in and out through its CanvasGroup alpha, and keeps a list of companion objects
 * active only while the panel is shown. Show uses iTween to tween alpha from its current value to
 * 1 over animTime, and iTween calls updateAlphaValue on every update. ShowWithoutAnimation jumps
 * straight to 1, while Hide sets alpha to 0 and deactivates the panel at once. The isShown flag
 * turns a repeated Show or Hide into a no-op, so each call only takes effect after the other.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;



public class MenuPanel : MonoBehaviour {


    private CanvasGroup canvasGroup;

    /// <summary>
    /// Guards both show methods and Hide. It starts false because Awake leaves the panel invisible
    /// at alpha 0.
    /// </summary>
    private bool isShown = false;

    /// <summary>
    /// Fade duration in seconds for Show; Hide passes it as the wait time for its coroutine.
    /// </summary>
    private float animTime = 0.25f;

    private Coroutine delayedDisableCoroutine;

    public List<GameObject> ObjectsVisibleWithThisPanel;

    protected virtual void Awake(){
        canvasGroup  = GetComponent<CanvasGroup>();
        // Starting at alpha 0 makes the first Show fade in from fully transparent.
        canvasGroup.alpha = 0;

        HideRemoveAdsLogo();
    }


    public void Show(){

        if(isShown){
            return;
        }

        Debug.Log("sasa--MenuPanel--Show："+this.gameObject.name);

        // The match is on the exact GameObject name, so only the panel named "OptionsPanel" makes
        // this ad call, and renaming that object drops it.
        if(this.gameObject.name.Equals("OptionsPanel")){
          MyAdvertisementManager.OnShowInnerAds(5);
        }

        if (delayedDisableCoroutine != null) {
            StopCoroutine(delayedDisableCoroutine);
        }

        for (int i=0; i<ObjectsVisibleWithThisPanel.Count; i++) {
            ObjectsVisibleWithThisPanel[i].SetActive(true);
        }

        gameObject.SetActive(true);

        // Stopping the running tween keeps an older fade from competing for alpha. The new tween
        // starts from the current alpha, so a half-faded panel continues from where it is. iTween
        // finds updateAlphaValue by its string name, so renaming that method breaks the fade
        // without a compile error.
        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", canvasGroup.alpha,
            "to", 1.0f,
            "time", animTime,
            "onupdate", "updateAlphaValue"));

        isShown = true;
    }

    public void ShowWithoutAnimation(){
        if(isShown){
            return;
        }

        if (delayedDisableCoroutine != null) {
            StopCoroutine(delayedDisableCoroutine);
        }

        for (int i=0; i<ObjectsVisibleWithThisPanel.Count; i++) {
            ObjectsVisibleWithThisPanel[i].SetActive(true);
        }

        gameObject.SetActive(true);
        iTween.Stop(gameObject);
        isShown = true;
        canvasGroup.alpha = 1.0f;
    }

    public void Hide(){
        if(!isShown){
            return;
        }


        if (delayedDisableCoroutine != null) {
            StopCoroutine(delayedDisableCoroutine);
        }

        for (int i=0; i<ObjectsVisibleWithThisPanel.Count; i++) {
            ObjectsVisibleWithThisPanel[i].SetActive(false);
        }

        iTween.Stop(gameObject);

        // Hide does not fade: alpha drops to 0 and the object deactivates in the same call.
        canvasGroup.alpha = 0;
        isShown = false;
        delayedDisableCoroutine = StartCoroutine(delayedObjectDisable(animTime));
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The tween callback; its name must match the "onupdate" string in Show.
    /// </summary>
    protected void updateAlphaValue(float value){
        
        canvasGroup.alpha = value;
    }

    private IEnumerator delayedObjectDisable(float time){
        yield return new WaitForSeconds(time);
    }


    private void OnShowChild(Transform parent){

       for(int i=0;i<parent.childCount;i++){

            Debug.Log("父对象的名字是"+parent.name+"子对象的名字是"+parent.GetChild(i).name);

            OnShowChild(parent.GetChild(i));
            parent.GetChild(i).gameObject.SetActive(true);

       }

    }

    private void OnShowText(Transform parent){

        Text[] txt=parent.transform.GetComponentsInChildren<Text>();

        for(int i=0;i<txt.Length;i++){

            Debug.Log("字体父对象的名字是："+txt[i].transform.parent.name+"字体的名字是："+txt[i].transform.name+"字体是"+txt[i].text);
        }
    }


    private void HideRemoveAdsLogo()
    {
        Debug.Log("haha--隐藏removeads--logo");
        // The path is looked up relative to this panel. If no child is found nothing happens; if
        // one is found, a zero scale hides it while it stays active.
        if (transform.Find("InterstitialShopInformation/Text")!=null)
        {
            transform.Find("InterstitialShopInformation/Text").localScale = Vector3.zero;
        }
    }


}
