/*
 * Checks a remote file service for a newer build of the running executable, asks the user, then
 * downloads an installer and launches it. The constructor reads the target framework and the API
 * base URL from configuration and adds user-agent entries to one shared static HttpClient.
 * CheckUpdate uses that URL to fetch a JSON list of FileData records. Only the first record is
 * considered, and it is compared by the last number of its version against the executable's file
 * private part. Downloads use a fresh HttpClient and stream the file into the installer folder
 * under the data root.
 */
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Versioning;
using System.Diagnostics;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Jalsanix_Cloud_Online_Orders_Cfg.Classes
{
    /// <summary>
    /// One record of the JSON list; an update is offered only when Version is present and Enabled
    /// equals 1.
    /// </summary>
    public class FileData
    {
        public int Id { get; set; }
        public int System { get; set; }
        public string? FileName { get; set; }
        public string? Version { get; set; }
        public long Size { get; set; }
        public string? Description { get; set; }
        public DateTime LastUpdateOn { get; set; }
        public int Enabled { get; set; }
        public string? Url { get; set; }
    }

    class UpdateApp
    {
        private static readonly HttpClient HttpClient = new HttpClient();
        public static int SystemApp = 33;
        public static string? UpdateApiUrl;

        public UpdateApp()
        {
            var targetFramework = "N/A";
            var assembly = Assembly.GetExecutingAssembly();
            var attribute = assembly.GetCustomAttribute<TargetFrameworkAttribute>();
            if (attribute != null)
            {
                // A framework name such as '.NETCoreApp,Version=v8.0' yields 'v8.0'; without '='
                // the value stays 'N/A'.
                if (attribute.FrameworkName.Contains('='))
                {
                    targetFramework = attribute.FrameworkName.Split('=')[1];
                }
            }

            //Get server url
            UpdateApiUrl = Program.Configuration["Api:Url"] ?? "https://files.updates.example";

            // These headers go on the shared static client, so they are sent with every later
            // CheckUpdate request.
            HttpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(".NET", targetFramework));
            HttpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(assembly.GetName().Name!, FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion));
            HttpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue($"(+{UpdateApiUrl})"));
        }

        public async void CheckUpdate(bool autorun = true)
        {
            try
            {
                List<FileData> filesData = new List<FileData>();
                bool res = false;

                // traemos archivos subidos
                string url = $"{UpdateApiUrl}/files/{SystemApp}";

                var response = await HttpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    filesData = JsonConvert.DeserializeObject<List<FileData>>(jsonResponse)!;
                    res = true;
                }

                if (!res)
                {
                    return;
                }

                if (filesData == null || filesData.Count <= 0)
                {
                    return;
                }

                // Only the first record is used, so the order the server returns decides which
                // file is offered.
                var fileData = filesData[0];
                if (fileData.Version == null)
                {
                    return;
                }
                if (fileData.Enabled != 1)
                {
                    return;
                }

                if (Environment.ProcessPath == null)
                {
                    return;
                }

                var version = FileVersionInfo.GetVersionInfo(Environment.ProcessPath);
                var verMain = version.FileVersion!;
                var verBuild = version.FilePrivatePart;

                var ver = fileData.Version.Split('.');
                var verBuildRemote = int.Parse(ver[^1]);
                if (verBuildRemote <= verBuild)
                {
                    MessageBox.Show($"Tiene la ultima version: {fileData.Version}", "Actualización", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                DialogResult dr = MessageBox.Show($"Se encuentra disponible una nueva version: {fileData.Version}. ¿Deseas actualizar a la ultima version disponible?", $"Version Actual: {verMain}", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr != DialogResult.Yes)
                {
                    return;
                }

                var installerDir = Path.GetFullPath(Path.Combine(VarGlobals.GlobalRootDocsPath, "installer"));
                Directory.CreateDirectory(installerDir);
                // A missing name falls back to the remote build number, e.g. 57.exe.
                fileData.FileName ??= $"{verBuildRemote}.exe";
                var downloadedFilePath = Path.GetFullPath(Path.Combine(installerDir, fileData.FileName));
                // Rejects a file name that would resolve outside the installer folder, such as one
                // with '..' segments or a rooted path, by comparing the resolved parent directory
                // case-insensitively.
                if (!string.Equals(Path.GetDirectoryName(downloadedFilePath), installerDir, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                if (fileData.Url == null)
                {
                    return;
                }

                await DownloadFileV2Async(fileData.Url, downloadedFilePath);
                // The installer is started and not awaited, so CheckUpdate ends while it runs;
                // StartProcess returns false instead of throwing when the launch fails.
                StartProcess(downloadedFilePath, "/VERYSILENT /SUPPRESSMSGBOXES /FORCECLOSEAPPLICATIONS");
            }
            catch (Exception ex)
            {
                // Any exception from the request, JSON parsing, version parsing or download ends
                // the check with this message.
                MessageBox.Show($"Error al revisar version - {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static async Task DownloadFileAsync(string fileUrl, string destinationPath)
        {
            using HttpClient httpClient = new();
            var response = await httpClient.GetAsync(fileUrl);
            response.EnsureSuccessStatusCode();

            var fileBytes = await response.Content.ReadAsByteArrayAsync();
            await File.WriteAllBytesAsync(destinationPath, fileBytes);
        }

        private static async Task DownloadFileV2Async(string fileUrl, string destinationPath)
        {
            using HttpClient httpClient = new();
            // ResponseHeadersRead returns once the headers arrive, so the body is copied as a
            // stream instead of being buffered whole in memory.
            var response = await httpClient.GetAsync(fileUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            using var contentStream = await response.Content.ReadAsStreamAsync();
            // FileMode.Create overwrites an earlier download of the same name; FileShare.None
            // blocks other opens until the copy ends.
            using var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, useAsync: true);
            await contentStream.CopyToAsync(fileStream);
        }

        private bool StartProcess(string filePath, string arguments)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            // UseShellExecute true is what lets the runas verb request elevation; the working
            // directory is the installer folder.
            var startInfo = new ProcessStartInfo
            {
                FileName = filePath,
                WorkingDirectory = Path.GetDirectoryName(filePath),
                Arguments = arguments,
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Minimized
            };

            try
            {
                Process.Start(startInfo);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
