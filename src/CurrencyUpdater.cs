/*
 * Polls the coin count each frame and rewrites the label only when it changes; the starting -1
 * makes the first frame write it unless coins are -1.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyUpdater : MonoBehaviour
{
    public Text coinsText;

    private int _coinsValue = -1;

    // Update is called once per frame
    void Update()
    {
        if (_coinsValue != GameData.Instance.getCoins())
        {
            _coinsValue = GameData.Instance.getCoins();
            coinsText.text = string.Empty + _coinsValue;
        }
    }
}
