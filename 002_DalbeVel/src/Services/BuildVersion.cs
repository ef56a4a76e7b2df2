namespace DalbeVel.Services;

/// <summary>
/// Version and build date of the running service.
/// </summary>
public class BuildVersion
{
    /// <summary>"version|build date" of this assembly.</summary>
    public string GetBuildVersionData()
    {
        var assembly = typeof(BuildVersion).Assembly;
        return $"{assembly.GetName().Version}|{File.GetLastWriteTime(assembly.Location):yyyy-MM-dd HH:mm}";
    }

    /// <summary>The line that the Swagger description ends with.</summary>
    public string GetBuildVersionText(bool inDocker, string environment)
    {
        var buildVersion = GetBuildVersionData().Split("|");
        return $"<br/>Version: {buildVersion[0]} build: {buildVersion[1]} - {environment}{(inDocker ? " (Docker)" : "")}";
    }
}
