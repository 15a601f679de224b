/*
 * GenerateRandomChapter builds a Chapter asset in memory, sets its background material and palette
 * through the two chapter-seeded getters, then fills it with mission clones whose template and
 * planet type are picked by reseeding UnityEngine.Random with each mission number. The finished
 * chapter is cached by chapter number. Every getter here calls Random.InitState, so any later draw
 * from UnityEngine.Random follows the seed these methods last set.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the chapters past the campaign's defined ones: eight missions each, the last one a boss
/// fight, copied from the templates. Every pick is seeded by the mission or chapter number, so a
/// generated chapter looks the same each time it is shown.
/// </summary>
[CreateAssetMenu(fileName = "MissionsGenerator", menuName = "Config/Galaxy/MissionsGenerator")]
public class MissionsGenerator : ScriptableObject
{
    const int MissionsPerChapter = 8;

    public List<Mission> MissionTemplates;
    public List<Mission> BossMissionTemplates;
    public List<PlanetIds> PlanetTypes;
    public List<Material> ChapterBackgroundMaterials;
    public List<Texture> ChapterBackgroundPalettes;
    public List<string> HintsIds;
    [Tooltip("Stars needed for each generated chapter above the last defined chapter's requirement")]
    public int GeneratedChaptersStarsRequirement = 1;

    /// <summary>
    /// Keyed by chapter number only: a repeated call returns the cached chapter even when
    /// firstPlanetNumber differs, as long as the Chapter object still exists.
    /// </summary>
    private Dictionary<int, Chapter> _generatedChapters = new Dictionary<int, Chapter>();

    public PlanetIds GetRandomPlanetType(int missionNumber)
    {
        // With no planet types listed, the enum's default value is used.
        if (PlanetTypes == null || PlanetTypes.Count == 0)
            return default(PlanetIds);
        Random.InitState(missionNumber);
        return PlanetTypes[Random.Range(0, PlanetTypes.Count)];
    }

    public Chapter GenerateRandomChapter(int chapterNumber, int firstPlanetNumber)
    {
        Chapter chapter;
        if (_generatedChapters.TryGetValue(chapterNumber, out chapter) && chapter != null)
            return chapter;

        chapter = CreateInstance<Chapter>();
        chapter.name = "GeneratedChapter" + chapterNumber;
        chapter.Missions = new List<Mission>();
        chapter.BossFights = new List<BossFightConfig>();
        chapter.BackgroundMaterial = GetRandomChapterBackgroundMaterial(chapterNumber);
        chapter.BackgroundGradientPalette = GetRandomChapterBackgroundPalette(chapterNumber);

        // Mission numbers run on from firstPlanetNumber. For example, 17 gives missions 17 to 24,
        // and i = 7 (mission 24) is the boss.
        for (int i = 0; i < MissionsPerChapter; i++)
        {
            int missionNumber = firstPlanetNumber + i;
            bool isBoss = i == MissionsPerChapter - 1;
            // Boss missions fall back to the ordinary templates when no boss template is set.
            List<Mission> templates = isBoss && BossMissionTemplates != null && BossMissionTemplates.Count > 0 ? BossMissionTemplates : MissionTemplates;
            Random.InitState(missionNumber);
            // The template is cloned, so the edits below leave the template asset unchanged.
            Mission mission = Instantiate(templates[Random.Range(0, templates.Count)]);
            mission.name = "GeneratedMission" + missionNumber;
            mission.PlanetType = GetRandomPlanetType(missionNumber);
            // Per Mission's tooltips, the empty name and hint make the popup show a generated name
            // and a random hint.
            mission.PlanetName = string.Empty;
            mission.HintId = string.Empty;
            mission.BossFight = isBoss;
            chapter.Missions.Add(mission);
        }

        _generatedChapters[chapterNumber] = chapter;
        return chapter;
    }

    public Material GetRandomChapterBackgroundMaterial(int chapterNumber)
    {
        if (ChapterBackgroundMaterials == null || ChapterBackgroundMaterials.Count == 0)
            return null;
        Random.InitState(chapterNumber);
        return ChapterBackgroundMaterials[Random.Range(0, ChapterBackgroundMaterials.Count)];
    }

    public Texture GetRandomChapterBackgroundPalette(int chapterNumber)
    {
        if (ChapterBackgroundPalettes == null || ChapterBackgroundPalettes.Count == 0)
            return null;
        Random.InitState(chapterNumber);
        return ChapterBackgroundPalettes[Random.Range(0, ChapterBackgroundPalettes.Count)];
    }
}
