// Test helper shared by the test projects: runs the SQL Server stand-in of stubs/SqlServer on a free
// loopback port with a new data folder, and stops it on Dispose.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

public sealed class SqlStandIn : IDisposable
{
    private readonly Process _process;

    public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));

    /// <summary>Server part of a connection string, ending in ';' as the settings hold it.</summary>
    public string ConnectionString { get; }

    /// <param name="scripts">database=script.sql pairs, loaded at start; paths relative to the repository.</param>
    public SqlStandIn(params string[] scripts)
    {
        var dll = Directory.GetFiles(Path.Combine(RepoRoot, "stubs", "SqlServer", "bin"), "SqlServerStandIn.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        var args = string.Join(" ", new[] { Quote(dll), "0", Quote(DataPath) }.Concat(scripts.Select(s => Quote(s.Split('=')[0] + "=" + Path.Combine(RepoRoot, s.Split('=')[1])))));
        _process = Process.Start(new ProcessStartInfo("dotnet", args) { RedirectStandardOutput = true, UseShellExecute = false });
        string line;
        while ((line = _process.StandardOutput.ReadLine()) != null && !line.StartsWith("Listening on ")) { }
        if (line == null) throw new InvalidOperationException("The SQL Server stand-in did not start");
        var port = line.Substring(line.LastIndexOf(':') + 1).Trim();
        ConnectionString = $"Server=127.0.0.1,{port};User ID=sa;Password=standin;Encrypt=False;";
    }

    public static string RepoRoot
    {
        get
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Program.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }

    private static string Quote(string s) => "\"" + s + "\"";

    public void Dispose()
    {
        try { _process.Kill(); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
