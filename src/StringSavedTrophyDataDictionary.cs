using System;

/// <summary>
/// The profile's trophy records by trophy id.
/// </summary>
[Serializable]
public class StringSavedTrophyDataDictionary : SerializableDictionary<string, SavedTrophyData>
{
}
