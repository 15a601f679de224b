/*
 * Shows, in upper case, the local name of the player's language on this object's Text. When no
 * language is stored, it falls back to the system language and then to "en".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LanguageButtonScript : MonoBehaviour
{
	Text TextRef;

	public void Awake()
	{
		// Requires a Text on the same object; Start writes to it.
		TextRef = this.GetComponent<Text>();
	}

	void Start ()
    {
		string LanguageName = GameData.Instance.GetPlayerLanguage();

		if(LanguageName == null || LanguageName == string.Empty)
		{
			SystemLanguage langName = Application.systemLanguage;
			
			Dictionary<SystemLanguage, LanguageName> supportedLocales = Localizer.Instance.GetSupportedLocales();
			
			if(supportedLocales.ContainsKey(langName))
			{
				LanguageName = supportedLocales[langName].ShortName; 
			}
			else
			{
				LanguageName = "en";
			}
		}
		
		// Only locales marked ShownInList can match; if none matches, the text stays unchanged.
		foreach(KeyValuePair<SystemLanguage, LanguageName> Lang in Localizer.Instance.GetSupportedLocales())
		{
			if(Lang.Value.ShownInList == true && Lang.Value.ShortName == LanguageName)
			{			
				TextRef.text = Lang.Value.LocalName.ToUpper();
			}
		}
	}

	void Update () {

	}
}
