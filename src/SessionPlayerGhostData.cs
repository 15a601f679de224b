/// <summary>
/// Another player joining the session as a ghost: the name and level shown on its beacon.
/// </summary>
public class SessionPlayerGhostData
{
    public string name;
    public int level;

    public SessionPlayerGhostData(string name, int level)
    {
        this.name = name;
        this.level = level;
    }
}
