using System;
using System.Runtime.Serialization;

/// <summary>
/// One free chest slot in the profile: the time (in seconds, as Utils.getSystemTimestamp counts) at
/// which the chest can be opened, and whether it has been opened.
/// </summary>
[Serializable]
[DataContract]
public class FreeChestData
{
    [DataMember]
    public long timestamp;

    [DataMember]
    public bool isOpened;

    public FreeChestData(long timestamp)
    {
        this.timestamp = timestamp;
        isOpened = false;
    }

    /// <summary>
    /// Seconds until the chest can be opened; zero or less once it can.
    /// </summary>
    public long GetRemainingTime()
    {
        return timestamp - Utils.getSystemTimestamp();
    }
}
