using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Names the planets that have no name of their own: a beginning and an ending picked by the planet
/// number, so a planet keeps its name. It keeps its own random source and leaves the game's shared
/// one alone.
/// </summary>
[CreateAssetMenu(fileName = "RandomNameGenerator", menuName = "Config/Galaxy/RandomNameGenerator")]
public class RandomNameGenerator : ScriptableObject
{
    public List<string> NameBeginnings;
    public List<string> NameEndings;

    public string GetRandomName(int seed)
    {
        System.Random random = new System.Random(seed);
        string beginning = NameBeginnings != null && NameBeginnings.Count > 0 ? NameBeginnings[random.Next(NameBeginnings.Count)] : string.Empty;
        string ending = NameEndings != null && NameEndings.Count > 0 ? NameEndings[random.Next(NameEndings.Count)] : string.Empty;
        return beginning + ending;
    }
}
