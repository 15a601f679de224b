/*
 * Checks the localizer: switching language by typed command or by the language picker, and saving
 * that choice per profile. It also covers translating labels, expanding bracketed ids, marking
 * missing ids, falling back for unknown languages, and building the English text of a mission star
 * condition. Each test starts the game first, and ButtonPrefab supplies the picker's two button
 * prefabs.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job24_LocalisationTests
{
    [Fact]
    public void TypedSetLangTranslatesTextsAndTheChoiceIsKeptForTheNextStart()
    {
        string profile = GameRun.NewProfileFolder();
        GameRun.Start(profile);
        Assert.Equal("Exit", Localizer.text("EXIT"));

        GameRun.Type("setLang de");
        // The switch is given sixty frames before texts are checked in German.
        EngineLoop.RunFrames(60);
        Assert.Equal("Beenden", Localizer.text("EXIT"));
        Assert.Equal("de", GameData.Instance.GetPlayerLanguage());

        var label = new GameObject("Label", typeof(Text));
        label.GetComponent<Text>().text = "NO";
        // Adding the component translates the label at once, using its current text as the id and
        // keeping that id in StringId.
        var localize = label.AddComponent<LocalizeThis>();
        Assert.Equal("Nein", label.GetComponent<Text>().text);
        Assert.Equal("NO", localize.StringId);

        // Starting again on the same profile folder reloads the saved language, so YES comes back
        // in German.
        GameRun.Start(profile);
        Assert.Equal("Ja", Localizer.text("YES"));
    }

    [Fact]
    public void LanguagePickerMarksTheCurrentLanguageAndAButtonSwitchesToItsLanguage()
    {
        GameRun.Start();
        var popup = new GameObject("LanguageSelectPopup").AddComponent<LanguageSelectPopupHandler>();
        popup.Content = new GameObject("Content");
        popup.LanguageButtonPrefab = ButtonPrefab("LanguageButton");
        popup.LanguageButtonSelectedPrefab = ButtonPrefab("LanguageButtonSelected");

        popup.GenerateLanguages();
        // Called twice, yet sixteen buttons remain, so regenerating replaces the earlier buttons
        // instead of adding more.
        popup.GenerateLanguages();

        var buttons = popup.Content.GetComponentsInChildren<DelayedButton>();
        Assert.Equal(16, buttons.Length);
        var english = System.Array.Find(buttons, b => b.GetComponentInChildren<Text>().text == "ENGLISH");
        // The current language's button cannot be clicked, while the others can.
        Assert.False(english.interactable);
        var deutsch = System.Array.Find(buttons, b => b.GetComponentInChildren<Text>().text == "DEUTSCH");
        Assert.True(deutsch.interactable);

        deutsch.onClick.Invoke();
        EngineLoop.RunFrames(60);
        Assert.Equal("Nein", Localizer.text("NO"));
        Assert.Equal("de", GameData.Instance.GetPlayerLanguage());
    }

    [Fact]
    public void MissingIdsAreMarkedBracketsExpandedAndUnknownLanguagesFallBack()
    {
        GameRun.Start();
        // An unknown id comes back as the id prefixed with #NOTFOUND#.
        Assert.Equal("#NOTFOUND#NO_SUCH_ID", Localizer.text("NO_SUCH_ID"));
        Assert.Equal("Yes or No?", Localizer.LocalizeBracketsText("{YES} or {NO}?"));

        // The code string makes the localizer return raw ids; an unknown code such as xx falls
        // back to English texts.
        GameRun.Type("setLang string");
        Assert.Equal("EXIT", Localizer.text("EXIT"));
        Assert.Equal("string", GameData.Instance.GetPlayerLanguage());
        GameRun.Type("setLang xx");
        Assert.Equal("Exit", Localizer.text("EXIT"));
    }

    [Fact]
    public void AMissionStarShowsItsConditionWithTheWeaponsNameInPlainEnglish()
    {
        GameRun.Start();
        var star = new GameObject("Star", typeof(MissionStarUIHandler)).GetComponent<MissionStarUIHandler>();
        star.StarConditionText = new GameObject("Description", typeof(Text)).GetComponent<Text>();
        star.CompletedStar = new GameObject("CompletedStar");
        star.EmptyStar = new GameObject("EmptyStar");
        // The value reads as weapon, minimum level and kill count, as the expected sentence shows:
        // 5 kills with the assault rifle at level 2 or higher.
        var condition = new StarCondition { starConditionScript = ScriptableObject.CreateInstance<KillsWithWeaponStarCondition>(), value = "ASSAULT_RIFLE 2 5" };

        star.SetStarCondition(condition, 1);

        Assert.Equal("Defeat 5 enemies with Assault rifle at level 2 or higher", star.StarConditionText.text);
    }

    static GameObject ButtonPrefab(string name)
    {
        var prefab = EngineLoop.CreatePrefab(name);
        prefab.AddComponent<DelayedButton>();
        // The label child starts empty; the picker fills it with each language's name, which the
        // finds above match on.
        var label = new GameObject("Text", typeof(Text));
        label.transform.SetParent(prefab.transform);
        return prefab;
    }
}
