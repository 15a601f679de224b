using System.Reflection;

/// <summary>
/// The source revision the build was made from, as the build stamped it into the assembly's
/// informational version ("version+revision"); the whole version when no revision was stamped.
/// </summary>
public static class SVNRevision
{
    public static string GetRevision()
    {
        var attribute = typeof(SVNRevision).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
        if (attribute == null || string.IsNullOrEmpty(attribute.InformationalVersion))
            return string.Empty;
        string version = attribute.InformationalVersion;
        int plus = version.IndexOf('+');
        return plus >= 0 ? version.Substring(plus + 1) : version;
    }
}
