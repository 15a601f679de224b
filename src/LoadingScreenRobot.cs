/*
 * Drives the loading-screen robot: it plays the robot's animation, loads localized comment lines
 * and shows a random one through the Typewriter, replacing it every five seconds. It also writes
 * daily PlayerPrefs values and hides the version label.
 */
using UnityEngine;
using System.Collections;

public class LoadingScreenRobot : MonoBehaviour
{
    [Tooltip("Type here last ID's number, e.g.: 29")]
    public int LastIdNumber = 29;
    private string IdPrefix = "ROBO_COMMENTS_";

    public AnimationClip LoadingAnimation;
    public Typewriter Typewriter;

    private string[] _texts;

    protected virtual void Start()
    {
        Debug.Log("sasa--LoadingScreenRobot--Hide--Start==" + gameObject.name);
        // The key is built from the local year, month and day without padding. The first run on a
        // given day writes fixed values to three PlayerPrefs keys and then marks that key.
        string currentDateStr = System.DateTime.Now.Year.ToString()
        + System.DateTime.Now.Month.ToString()
        + System.DateTime.Now.Day.ToString();
        if (!PlayerPrefs.HasKey(currentDateStr))
        {
            PlayerPrefs.SetInt("GoldCount", 20);
            PlayerPrefs.SetInt("GemsCount", 10);
            PlayerPrefs.SetInt("FreeChestCount", 20);
            PlayerPrefs.SetInt(currentDateStr, 1);
        }

        GetComponentInChildren<Animation>().Play(LoadingAnimation.name);

        // Holds LastIdNumber + 1 texts, with IDs from suffix 0 through LastIdNumber inclusive.
        _texts = new string[LastIdNumber + 1];
        for (int i = 0; i <= LastIdNumber; ++i)
            _texts[i] = Localizer.Instance.getLocalizedText(IdPrefix + i);

        HideVersion();

        Typewriter.setText(Utils.randomFromArray(_texts));
        StartCoroutine(changeLoadingText());
    }

    private IEnumerator changeLoadingText()
    {
        // Loops for as long as the coroutine lives; Unity stops it when the object is deactivated
        // or destroyed.
        while(true)
        {
            yield return new WaitForSeconds(5.0f);
            Typewriter.setText(Utils.randomFromArray(_texts));
        }
    }

    private void HideVersion()
    {
        // Scales the label to zero instead of deactivating it. Nothing happens when MainCanvas is
        // absent, but if it exists, Image/VersionInfo must exist under it.
        if (GameObject.Find("MainCanvas"))
        {
            GameObject.Find("MainCanvas").
                transform.Find("Image/VersionInfo").
                    localScale = Vector3.zero;
        }
    }
}
