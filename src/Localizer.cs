/*
 * Keeps one string table for the whole game. The first Localizer to wake becomes the singleton,
 * survives scene loads and loads a semicolon-separated file from Resources/Localization. Lookups
 * go through getLocalizedText or the static text and LocalizeBracketsText helpers. setLangCmd,
 * also registered as the "setLang" console command, reloads the table and moves to MainMenu.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// ShortName is both the Resources file name and the id saved as the player language, LocalName is
/// the picker label, and ShownInList decides whether the picker offers it.
/// </summary>
public class LanguageName
{
	public string ShortName;
	public string LocalName;
	public bool ShownInList;

    public LanguageName(string InShortName, string InLocalName, bool InShownInList)
    {
		ShortName = InShortName;
		LocalName = InLocalName;
		ShownInList = InShownInList;
	}
}

public class Localizer : MonoBehaviour
{

	/// <summary>
	/// Chinese and ChineseSimplified share "zhCN"; the plain Chinese entry is hidden so the picker
	/// shows one zhCN button while a device reporting SystemLanguage.Chinese still resolves to that
	/// file.
	/// </summary>
	Dictionary<SystemLanguage, LanguageName> supportedLocales = new Dictionary<SystemLanguage, LanguageName>() {
		{ SystemLanguage.English, new LanguageName("en", "English", true) },
		{ SystemLanguage.French, new LanguageName("fr", "Français", true) },
		{ SystemLanguage.Italian,    new LanguageName("it", "Italiano", true) },
		{ SystemLanguage.German,    new LanguageName("de", "Deutsch", true) },
		{ SystemLanguage.Spanish, new LanguageName("es", "Español", true) },
		{ SystemLanguage.Portuguese, new LanguageName("pt", "Português", true) },
		{ SystemLanguage.Chinese, new LanguageName("zhCN", "Chinese", false) },
		{ SystemLanguage.ChineseSimplified, new LanguageName("zhCN", "中国", true) },
		{ SystemLanguage.ChineseTraditional, new LanguageName("zhHK", "中國", true) },
		{ SystemLanguage.Korean, new LanguageName("ko", "한국의", true) },
		{ SystemLanguage.Japanese, new LanguageName("ja", "日本語", true) },
		{ SystemLanguage.Russian, new LanguageName("ru", "Pусский", true) },
		{ SystemLanguage.Thai, new LanguageName("th", "ไทย", true) },
		{ SystemLanguage.Polish, new LanguageName("pl", "Polski", true) },
		{ SystemLanguage.Swedish, new LanguageName("sv", "Svenska", true) },
		{ SystemLanguage.Dutch, new LanguageName("nl", "Nederlands", true) },
		{ SystemLanguage.Danish, new LanguageName("dk", "Dansk", true) },
	};


	//Logic public class fields
	[Tooltip("If set, all strings will be replaced with ???, useful to see if some string are still hardcoded")]
	public bool replaceAll = false;

	//Logic private class fields
	const string LOCALIZATION_NOTFOUND = "#NOTFOUND#";
	Dictionary<string,string> localizedTexts;
	static Localizer instance;

	//Logic public properties
	public static Localizer Instance{
		get{
			return instance;
		}
	}
	
	
	//************************************************
	//******************** INIT  *********************
	//************************************************
	void Awake()
    {
		// Any later Localizer destroys its own GameObject, so Instance keeps returning the first
		// one and its table.
		if(instance != null)
        {
			Destroy(gameObject);
			return;
		}
		gameObject.hideFlags = HideFlags.HideInHierarchy;
		
		instance = this;
		DontDestroyOnLoad(gameObject);
		
		string playerLanguage = GameData.Instance.GetPlayerLanguage();
		loadStrings(playerLanguage);
		
		ConsoleCommandManager.RegisterConsoleCommand("setLang", setLangCmd, string.Empty);
	}
	
	public void setLangCmd(string args)
    {
		// Only the table is rebuilt; Text already replaced by LocalizeThis keeps its old string,
		// so only components whose Awake runs afterwards show the new language.
		loadStrings(args);
		TransitionManager.Instance.transitionTo("MainMenu");
	}
	
	
	//******************************************************
	//******************** SERVICE  ************************
	//******************************************************
	public static string text(string id)
    {
		return Instance.getLocalizedText(id);
	}

	public static string LocalizeBracketsText(string text)
    {
		// Regex pattern caluse:
		// - \\{ a literal '{'
		// - .*? any characters zero or more times, but as few times as possible (ungreedy), non capturing.
		// - \\} a literal '}'
		var regexPattern = @"\{.*?\}";
		var regex = new Regex(regexPattern, RegexOptions.IgnoreCase);
    
		var match = regex.Match(text);
		var sanityCheckReplacements = 100;
		// Each pass cuts the first {...} and inserts the lookup of its inner key at the same
		// index, then searches again from the start, e.g. "Go {MENU_PLAY}!" becomes "Go " +
		// text("MENU_PLAY") + "!".
		while (match.Success) {
			// Translate content without bracket
			string replacementKey = text.Substring(match.Index + 1, match.Length - 2);
			// Remove bracket part from expression
			text = text.Remove(match.Index, match.Length);
			// Replace removed part with translated value
			text = text.Insert(match.Index, Localizer.text(replacementKey));

			match = regex.Match(text);

			// Err... Always check your input like this. Lets only take out as many tags as there are inside one string.
			sanityCheckReplacements--;
			// After 101 passes the loop logs an error and returns the text as it stands; braces
			// inside an inserted translation are matched again and count toward this cap.
			if (sanityCheckReplacements < 0) {
				Debug.LogError("Error while translating multiple strings");
				break;
			}
		}
		return text;
	}

	public string getLocalizedText(string id)
    {
		if(replaceAll)
			return "???";

		// A missing id yields the marker plus the id, e.g. "#NOTFOUND#MENU_PLAY", so untranslated
		// keys stay visible on screen.
		if(!localizedTexts.ContainsKey(id))
			return LOCALIZATION_NOTFOUND + id;

		return localizedTexts [id];
	}

	public string getLocalizedTextId(string localizedText)
	{
		// Linear reverse lookup; if several ids share the text, the first in enumeration order
		// wins, and null means no match.
		foreach (var text in localizedTexts) {
			if (text.Value == localizedText) {
				return text.Key;
			}
		}
		return null;
	}

	public void loadStrings(string languageId)
    {
		localizedTexts = new Dictionary<string, string>();
		string fallbackLanguageId = "en";
		string playerLanguage = languageId;


		SystemLanguage lang = Application.systemLanguage;

		TextAsset textFile = null;
		// File choice falls through the requested id, then the device language's short name if
		// supported, then "en"; a null or empty id skips the first step.
		if (languageId != null && languageId != string.Empty)
		{
			textFile = Resources.Load("Localization/" + languageId) as TextAsset;
		}

		if (textFile == null && supportedLocales.ContainsKey(lang))
		{
			textFile = Resources.Load("Localization/" + supportedLocales[lang].ShortName) as TextAsset;
		}

		if (textFile == null)
		{
			textFile = Resources.Load("Localization/" + fallbackLanguageId) as TextAsset;
		}

		// The requested id is saved even when another file was loaded in its place.
		GameData.Instance.SetPlayerLanguage(playerLanguage);

		var englishTextAsset = Resources.Load("Localization/en") as TextAsset;

		Dictionary<string, string> englishTranslations = new Dictionary<string, string>();
		// Skip(1) drops the header row; lines are id;text, only the first two fields are used,
		// lines without ';' are ignored, and a duplicate id throws from Add.
		List<string> rows = englishTextAsset.text.Split(new char[] { '\n' }).Skip(1).ToList();
		
		rows.ForEach(row => 
		{
			string[] values = row.Split(new char[] { ';' });
			if(values.Length > 1)
			{
				// Splitting on '\n' leaves a '\r' from Windows line endings, e.g. "TITLE;Hello\r"
				// gives "Hello".
				values[1] = values[1].Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
				englishTranslations.Add(values[0], values[1]);
			}
		});

		int AndroidSdkLevel = Utils.GetSDKLevel();

		var LocalPushIds = new List<string>() { "MESSAGE_27", "MESSAGE_26", "MESSAGE_24", "BASE_BUILDING_UPGRADED", "LIVE_EVENTS_NOTIFICATION", "MESSAGE_HORDE_END" };
		rows = textFile.text.Split(new char[] { '\n' }).Skip(1).ToList();
		rows.ForEach(row => 
		{
			string[] values = row.Split (new char[] { ';' });
			if(values.Length > 1)
			{
				var id = values[0];
				var translation = values[1];
				// "x" and "string" are display modes that turn every entry into "XXXX" or into its
				// own id; rows still come from whichever file was loaded above.
				if("x".Equals(playerLanguage))
				{
					translation = "XXXX";
				}
				else if("string".Equals(playerLanguage)){
					translation = id;
				}else{
					translation = translation.Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
				}

				// On Android SDK levels 1 to 22 the listed push-message ids use the English text
				// with characters above 127 removed, e.g. "Café" becomes "Caf".
				if(AndroidSdkLevel>0 && AndroidSdkLevel < 23 && LocalPushIds.Contains(id))
				{
					var englishTranslation = englishTranslations[id];
					translation = new string(englishTranslation.Where(c => c <= sbyte.MaxValue).ToArray());
				}
				else if (translation.Length == 0 && englishTranslations.ContainsKey(id))
				{
					// Cells left blank fall back to the English text for that id when the English
					// file has one.
					translation = (string) englishTranslations[id];
				}
			    localizedTexts.Add(id, translation);
			}
		});
	}

	public Dictionary<SystemLanguage, LanguageName> GetSupportedLocales()
	{
		return supportedLocales;
	}
}
