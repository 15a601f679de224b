/*
 * Holds the chapter and mission configuration and extends it past the authored chapters with
 * generated ones of eight missions each. OnEnable numbers every authored mission from 1 across
 * chapters and builds lookups for mission to chapter, chapter to first mission, and mission to
 * boss fight. Each query checks whether the number falls inside the authored range; otherwise it
 * computes the answer by formula or asks MissionsGenerator or BossFightsGenerator, passing the
 * number. Player-progress queries combine these lookups with the star count and highest completed
 * level from GameData.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StarsRewardChest
{
    public int StarsAmount;
    public TokenCurrencyChest ChestReward;
}

[CreateAssetMenu (fileName = "GalaxyCampaign", menuName = "Config/Galaxy/GalaxyCampaign")]
public class GalaxyCampaign : ScriptableObject
{
    public List<Chapter> Chapters;
    public MissionsGenerator MissionsGenerator;
    public BossFightsGenerator BossFightsGenerator;
    public RandomNameGenerator RandomPlanetNamesGenerator;
    public List<StarsRewardChest> ChestRewards;

    /// <summary>
    /// Authored missions in play order; the index is the mission number minus 1.
    /// </summary>
    private List<Mission> planets;

    private Dictionary<int, int> missionsChapterNumbers;
    private Dictionary<int, BossFightConfig> missionsBossFights;
    private Dictionary<int, int> chaptersFirstMissionsNumbers;

	private void OnEnable()
    {
        planets = new List<Mission>();
        missionsChapterNumbers = new Dictionary<int, int>();
        missionsBossFights = new Dictionary<int, BossFightConfig>();
        chaptersFirstMissionsNumbers = new Dictionary<int, int>();

        // Example: chapters of 10 and 12 missions map chapter 1 to 1 and chapter 2 to 11, plus an
        // extra key, 3, mapped to 23, one past the last authored mission.
        int firstMissionNumber = 1;
        int missionNumber = 1;
        for (int chapterIterator = 0; chapterIterator < Chapters.Count; chapterIterator++)
        {
            for (int missionIterator = 0; missionIterator < Chapters[chapterIterator].Missions.Count; missionIterator++)
            {
                Mission mission = Chapters[chapterIterator].Missions[missionIterator];
                planets.Add(mission);
                missionsChapterNumbers.Add(missionNumber, chapterIterator + 1);
                missionNumber++;
            }

            chaptersFirstMissionsNumbers.Add(chapterIterator + 1, firstMissionNumber);
            firstMissionNumber += Chapters[chapterIterator].Missions.Count;
        }
        // This extra entry lets GetTotalDefinedMissions and GetChapterFirstPlanetNumber find where
        // generated chapters start without a special case.
        chaptersFirstMissionsNumbers.Add(Chapters.Count + 1, firstMissionNumber);

        missionNumber = 1;
        for (int chapterIterator = 0; chapterIterator < Chapters.Count; chapterIterator++)
        {
            // Boss configs are taken from the chapter's BossFights in order, one per boss mission,
            // so that list needs at least as many entries as the chapter has boss missions, or the
            // indexer throws.
            int bossFightIterator = 0;
            for (int missionIterator = 0; missionIterator < Chapters[chapterIterator].Missions.Count; missionIterator++)
            {
                if (Chapters[chapterIterator].Missions[missionIterator].IsBossFight())
                {
                    missionsBossFights.Add(missionNumber, Chapters[chapterIterator].BossFights[bossFightIterator]);
                    bossFightIterator++;
                }

                missionNumber++;
            }
        }
    }

    private Mission getDefinedMission(int planetNumber)
    {
        // No range check; callers pass a number from 1 to GetTotalDefinedMissions().
        int planetIndex = planetNumber - 1;
        return planets[planetIndex];
    }

    public Mission GetFirstMission()
    {
        return getDefinedMission(1);
    }

    public PlanetIds GetPlanetType(int planetNumber)
    {
        int definedPlanetsNumber = GetTotalDefinedMissions();
        if (planetNumber <= definedPlanetsNumber)
        {
            return getDefinedMission(planetNumber).PlanetType;
        }
        else
        {
            return MissionsGenerator.GetRandomPlanetType(planetNumber);
        }
    }

    public bool IsBossFight(int planetNumber)
    {
        int definedPlanetsNumber = GetTotalDefinedMissions();
        if (planetNumber <= definedPlanetsNumber)
        {
            return getDefinedMission(planetNumber).IsBossFight();
        }
        else
        {
            // For generated missions, every eighth one past the authored range is a boss, which is
            // the last mission of each generated chapter; with 22 authored missions, planets 30
            // and 38 are bosses.
            return (planetNumber - definedPlanetsNumber) % 8 == 0;
        }
    }

    public int GetMissionChapterNumber(int planetNumber)
    {
        if (missionsChapterNumbers.ContainsKey(planetNumber))
        {
            return missionsChapterNumbers[planetNumber];
        }
        else 
        {
            int definedPlanetsNumber = GetTotalDefinedMissions();
            // Example with 22 authored missions in 2 chapters: planet 30 gives (30 - 22 - 1) / 8 =
            // 0, so chapter 3; planet 31 gives 1, so chapter 4.
            return ((planetNumber - definedPlanetsNumber - 1) / 8) + GetDefinedChaptersAmount() + 1;
        }
    }

    public int GetMissionChapterPlanetsCount(int planetNumber)
    {
        int chapterNumber = GetMissionChapterNumber(planetNumber);
        if (chapterNumber <= Chapters.Count)
        {
            return Chapters[chapterNumber - 1].Missions.Count;
        }
        else
        {
            return 8;
        }
    }

    public int GetTotalDefinedMissions()
    {
        // The extra chapter's first number minus one: 23 - 1 = 22 in the example above.
        return GetChapterFirstPlanetNumber(GetDefinedChaptersAmount() + 1) - 1;
    }

    public BossFightConfig GetBossFightConfig(int planetNumber)
    {
        if (!IsBossFight(planetNumber))
        {
            return null;
        }

        // Authored bosses come from the table built in OnEnable; generated ones are produced on
        // demand from the planet number.
        if (missionsBossFights.ContainsKey(planetNumber))
        {
            return missionsBossFights[planetNumber];
        }
        else
        {
            return BossFightsGenerator.GenerateRandomBossFight(planetNumber);
        }
    }

    public int GetDefinedChaptersAmount()
    {
        return Chapters.Count;
    }

    public int GetChapterFirstPlanetNumber(int chapternumber)
    {
        if (chaptersFirstMissionsNumbers.ContainsKey(chapternumber))
        {
            return chaptersFirstMissionsNumbers[chapternumber];
        }
        else 
        {
            // With 2 authored chapters and an extra entry of 23, chapter 4 gives 1 * 8 + 23 = 31,
            // which matches GetMissionChapterNumber.
            int created_definedchapters = chapternumber - GetDefinedChaptersAmount() - 1;
            // Built from the first planet of the sentinel chapter that follows the last defined
            // chapter.
            int created_chaptersmissionsoffset = chaptersFirstMissionsNumbers[GetDefinedChaptersAmount() + 1];
            int chapters_firstplanetnumber = created_chaptersmissionsoffset + created_definedchapters * 8;
            return chapters_firstplanetnumber;
        }
    }

    public Chapter GetChapter(int chapterNumber)
    {
        if (chapterNumber <= Chapters.Count)
        {
            return Chapters[chapterNumber - 1];
        }
        else
        {
            return MissionsGenerator.GenerateRandomChapter(chapterNumber, GetChapterFirstPlanetNumber(chapterNumber));
        }
    }

    public string GetRandomMissionHint(int missionNumber)
    {
        // Seeding the global UnityEngine.Random with the mission number gives the same hint on
        // every call for that mission; it also resets the shared random sequence for any later
        // Random calls.
        Random.InitState(missionNumber * 12345);
        return MissionsGenerator.HintsIds[Random.Range(0, MissionsGenerator.HintsIds.Count)];
    }

    public string GetBossName(int missionNumber, bool localize)
    {
        // Seeding per mission keeps the boss name stable. Range with max + 1 draws indices 0 to
        // 29, the nick first and then the characteristic, so swapping the two draws would change
        // every name.
        int namesSeed = missionNumber - 1;
        int maxNameComponentIndex = 29;
        Random.InitState(namesSeed);
        int nickIndex = Random.Range(0, maxNameComponentIndex+1);
        int characteristicIndex = Random.Range(0, maxNameComponentIndex+1);

        string characteristic = "BOSS_NAME_CHARACTERISTIC_" + characteristicIndex;
        string nick = "BOSS_NAME_NICK_" + nickIndex;

        if (GameData.Instance.getCampaign().IsXeldarFightMission(missionNumber))
        {
            characteristic = "BOSS_NAME_CHARACTERISTIC_XELDAR";
            nick = "BOSS_NAME_NICK_XELDAR";
        }

        // The characteristic text serves as a format string with the nick as its argument; without
        // localization, the two keys are joined with an underscore.
        if (localize)
        {
            return string.Format(Localizer.text(characteristic), Localizer.text(nick));
        }
        else
        {
            return characteristic + "_" + nick;
        }
    }

    public int GetChapterMissionsCount(int chapterNumber)
    {
        if (chapterNumber <= Chapters.Count)
        {
            return Chapters[chapterNumber - 1].Missions.Count;
        }
        else
        {
            return 8;
        }
    }

    public bool IsXeldarFightMission(int missionNumber)
    {
        // Chapter 1 starts at mission 1, so its mission count is also the number of its last
        // mission; the second value is the last authored mission. Example: 10 and 22.
        int xeldarFight1 = Chapters[0].Missions.Count;
        int xeldarFight2 = GetChapterFirstPlanetNumber(Chapters.Count + 1) - 1;
        return missionNumber == xeldarFight1 || missionNumber == xeldarFight2;
    }

    public int GetNextChapterToUnlockWithStars()
    {
        int starsAmount = GameData.Instance.getStarsCount();
        int definedChaptersUnlockableChapterNumber = 0;

        // Returns the first authored chapter whose requirement exceeds the player's stars, as a
        // 1-based number.
        for (; definedChaptersUnlockableChapterNumber < Chapters.Count; definedChaptersUnlockableChapterNumber++)
        {
            if (Chapters[definedChaptersUnlockableChapterNumber].StarsNeededToUnlock > starsAmount)
            {
                return (definedChaptersUnlockableChapterNumber + 1);
            }
        }

        // Once every authored chapter is reachable, each generated chapter costs
        // GeneratedChaptersStarsRequirement more stars. Example: 3 chapters, the last needing 60,
        // a step of 20, and 95 stars give (95 - 60) / 20 = 1, so the result is 5.
        // GetAmountOfStarsToUnlockChapter gives 80 for chapter 4 and 100 for chapter 5, so chapter
        // 5 is the first still locked.
        int lastDefinedChapterStarsNeeded = Chapters[Chapters.Count-1].StarsNeededToUnlock;
        int starsOverDefinedChaptersRequirement = starsAmount - lastDefinedChapterStarsNeeded;
        return Chapters.Count + (starsOverDefinedChaptersRequirement / MissionsGenerator.GeneratedChaptersStarsRequirement) + 1;
    }

    public int GetAmountOfStarsToUnlockChapter(int chapterNumber)
    {
        if (chapterNumber > Chapters.Count)
        {
            return Chapters[Chapters.Count - 1].StarsNeededToUnlock + (MissionsGenerator.GeneratedChaptersStarsRequirement * (chapterNumber - Chapters.Count));
        }
        else
        {
            return Chapters[chapterNumber - 1].StarsNeededToUnlock;
        }
    }

    public bool IsChapterDiscovered(int chapterNumber)
    {
        int currentPlayerMissionNumber = GetPlayerCurrentMissionNumber();
        int currentMissionChapter = GetMissionChapterNumber(currentPlayerMissionNumber);
        return chapterNumber <= currentMissionChapter;
    }

    public bool IsMissionDiscovered(int missionNumber)
    {
        int chapterNumber = GetMissionChapterNumber(missionNumber);
        return IsChapterDiscovered(chapterNumber);
    }

    public string GetPlanetName(int planetNumber)
    {
        return RandomPlanetNamesGenerator.GetRandomName(planetNumber);
    }

    public Material GetChapterBackgroundMaterial(int chapterNumber)
    {
        if (chapterNumber > Chapters.Count)
        {
            return MissionsGenerator.GetRandomChapterBackgroundMaterial(chapterNumber);
        }

        return Chapters[chapterNumber - 1].BackgroundMaterial;
    }

    public Texture GetChapterGradientTexture(int chapterNumber)
    {
        if(chapterNumber > Chapters.Count)
        {
            return MissionsGenerator.GetRandomChapterBackgroundPalette(chapterNumber);
        }

        return Chapters[chapterNumber - 1].BackgroundGradientPalette;
    }

    public int GetPlayerCurrentMissionNumber()
    {
        int currentSelectableChapter = GetNextChapterToUnlockWithStars();
        // The candidate is getHighestCompletedLevel() + 2. It is returned only if its chapter is
        // below the next chapter to unlock; otherwise the mission before it is returned. Example:
        // 4 gives candidate 6, or 5 when mission 6 lies in a locked chapter.
        int nextMissionNumber = (GameData.Instance.getHighestCompletedLevel() + 1) + 1;
        int nextMissionChapter = GetMissionChapterNumber(nextMissionNumber);
        bool canSelectNextMission = nextMissionChapter < currentSelectableChapter;
        int currentMissionNumber = canSelectNextMission ? nextMissionNumber : nextMissionNumber - 1;
        return currentMissionNumber;
    }
}
