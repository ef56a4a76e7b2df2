namespace DalbeVel.Services;

/// <summary>
/// Paths of a folder served under a request path, such as wwwroot/service/db under /Db.
/// </summary>
public static class DirectoryFileService
{
    /// <summary>The full path of the folder served at requestPath.</summary>
    public static string GetDirPath(string requestPath, string rootPath) => Path.GetFullPath(rootPath);

    /// <summary>The request path of each file in the folder.</summary>
    public static List<string> GetFilesPath(string requestPath, DirectoryInfo dir) =>
        dir.GetFiles().Select(file => $"{requestPath}/{file.Name}").ToList();
}
