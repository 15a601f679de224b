/*
 * Shows the coin or gem 3D model, hides the other, and replays a pop-in scale tween on the shown
 * one.
 */
using UnityEngine;

public class Currency3DHandler : MonoBehaviour
{
    public GameObject coin;
    public GameObject hc;

    public void ShowCurrencyModel(GameCurrency currency)
    {
        switch (currency)
        {
            case GameCurrency.COINS:
                coin.SetActive(true);
                hc.SetActive(false);
                scaleModel(coin);
                break;
            case GameCurrency.GEMS:
                coin.SetActive(false);
                hc.SetActive(true);
                scaleModel(hc);
                break;
        }
    }

    /// <summary>
    /// Resetting to full scale after stopping the tween makes a repeated call restart cleanly;
    /// ScaleFrom then grows the model from half size over 0.25s.
    /// </summary>
    private static void scaleModel(GameObject model)
    {
        iTween.Stop(model);
        model.transform.localScale = Vector3.one;
        iTween.ScaleFrom(model, iTween.Hash("scale", Vector3.one * 0.5f, "time", 0.25f, "easeType", iTween.EaseType.easeOutBack, "delay", 0.02f));
    }
}
