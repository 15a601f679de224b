/*
 * Builds a language picker popup. On enable it springs in from 2.5× scale. GenerateLanguages fills
 * Content with a button for each locale Localizer marks as listed. The current language gets the
 * selected prefab; every other button reloads strings through Localizer.setLangCmd. The current
 * language is the saved player language. When none is saved, it is the system language's short
 * name if that language is supported, else "en".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LanguageSelectPopupHandler : MonoBehaviour
{
    public GameObject Content;
    public GameObject LanguageButtonPrefab;
    public GameObject LanguageButtonSelectedPrefab;

    void OnEnable()
    {
        // ScaleFrom tweens back to whatever the scale is now, so resetting it to one first keeps
        // the end size at 1 even after an interrupted earlier pop-in.
        transform.localScale = Vector3.one;
        iTween.ScaleFrom(gameObject, iTween.Hash("easeType", iTween.EaseType.spring, "scale", new Vector3(2.5f, 2.5f, 2.5f), "time", 0.25f, "islocal", true, "movetopath", false, "ignoretimescale", true));
    }

    public void GenerateLanguages()
    {
        // Buttons are built only once; later calls find children already under Content and do
        // nothing.
        if(Content.transform.childCount == 0)
        {
            string Lang = GameData.Instance.GetPlayerLanguage();

            if (Lang == null || Lang == string.Empty)
            {
                SystemLanguage SystemLang = Application.systemLanguage;
                Dictionary<SystemLanguage, LanguageName> Locales = Localizer.Instance.GetSupportedLocales();

                if (Locales.ContainsKey(SystemLang))
                {
                    Lang = Locales[SystemLang].ShortName;
                }
                else
                {
                    Lang = "en";
                }
            }
            
            foreach (KeyValuePair<SystemLanguage, LanguageName> Lang2 in Localizer.Instance.GetSupportedLocales())
            {
                if(Lang2.Value.ShownInList == true)
                {
                    GameObject LangButton = Instantiate(Lang2.Value.ShortName != Lang ? LanguageButtonPrefab : LanguageButtonSelectedPrefab, Content.transform);
                    LangButton.GetComponentInChildren<Text>().text = Lang2.Value.LocalName.ToUpper();

                    DelayedButton delay = LangButton.GetComponent<DelayedButton>();

                    if (Lang2.Value.ShortName != Lang)
                    {
                        delay.onClick.AddListener(() => SetLanguage(Lang2.Value.ShortName));
                    }
                    else
                    {
                        delay.interactable = false;
                    }
                }
            }
        }
    }

    public void SetLanguage(string LanguageToSet)
    {
        Localizer.Instance.setLangCmd(LanguageToSet);
    }
}
