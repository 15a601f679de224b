/*
 * Shows one chest model from a list by matching its GameObject name and hides all others, then
 * plays a short elastic grow from half size; an unknown name leaves every model hidden and logs a
 * warning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class Chests3DHandler : MonoBehaviour
{
    public List<GameObject> chests;

    public void Show(string name)
    {
        var len = chests.Count;
        for (int i = 0; i < len; i++)
        {
            chests[i].SetActive(false);
        }
        GameObject currentChestModel = chests.Find(x => x.name.Equals(name));
        if (currentChestModel != null)
        {
            currentChestModel.SetActive(true);
            scaleModel(currentChestModel);
        }
        else
        {
            Debug.LogWarning("Chest " + name + " doesn't exist");
        }
    }

    static void scaleModel(GameObject model)
    {
        iTween.Stop(model);
        // Resetting scale first makes ScaleFrom animate from half toward full size even if an
        // earlier tween was stopped midway.
        model.transform.localScale = Vector3.one;
        iTween.ScaleFrom(model, iTween.Hash(
            "scale", (Vector3.one) * 0.5f,
            "time", 0.25f,
            "easeType", iTween.EaseType.easeOutElastic,
            "delay", 0.02f
        ));
    }
}
