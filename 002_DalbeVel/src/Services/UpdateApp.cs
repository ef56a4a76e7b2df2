/*
 * Asks the update server for a newer build of this program and, when there is one, downloads its
 * installer and starts it silently. CheckUpdate reads the files list for SystemApp from Api:Url,
 * compares builds, and saves the download under RootDataPath/installer. It reports every outcome,
 * failures included, as a message instead of throwing.
 */
using System.Diagnostics;
using System.Text.Json;
using DalbeVel.Interfaces;

namespace DalbeVel.Services;

/// <summary>
/// Update check of the service, as the configurator's: the files list of the system at Api:Url;
/// a newer build is downloaded to RootDataPath/installer and its installer started.
/// </summary>
public class UpdateApp : IUpdateApp
{
    private const int SystemApp = 33;
    private readonly IConfiguration _configuration;
    private readonly IHttpClientFactory _httpClientFactory;

    public UpdateApp(IConfiguration configuration, IHttpClientFactory httpClientFactory)
    {
        _configuration = configuration;
        _httpClientFactory = httpClientFactory;
    }

    public async Task<string> CheckUpdate()
    {
        try
        {
            var httpClient = _httpClientFactory.CreateClient();
            var updateApiUrl = _configuration["Api:Url"] ?? "https://files.updates.example";
            var response = await httpClient.GetAsync($"{updateApiUrl}/files/{SystemApp}");
            if (!response.IsSuccessStatusCode)
            {
                return $"Sin respuesta del servidor de actualizaciones ({(int)response.StatusCode})";
            }

            // Web options read camel-case names without regard to case. Only the first entry
            // counts, and it needs a version and Enabled equal to 1.
            var filesData = JsonSerializer.Deserialize<List<FileData>>(await response.Content.ReadAsStringAsync(), JsonSerializerOptions.Web);
            var fileData = filesData?.FirstOrDefault();
            if (fileData?.Version == null || fileData.Enabled != 1)
            {
                return "No hay actualizaciones disponibles";
            }

            var verBuild = FileVersionInfo.GetVersionInfo(typeof(UpdateApp).Assembly.Location).FilePrivatePart;
            var verBuildRemote = int.Parse(fileData.Version.Split('.')[^1]);
            if (verBuildRemote <= verBuild)
            {
                return $"Tiene la ultima version: {fileData.Version}";
            }

            var installerDir = Path.GetFullPath(Path.Combine(_configuration["RootDataPath"] ?? string.Empty, "installer"));
            Directory.CreateDirectory(installerDir);
            var downloadedFilePath = Path.GetFullPath(Path.Combine(installerDir, fileData.FileName ?? $"{verBuildRemote}.exe"));
            // A FileName with folder parts, such as ..\setup.exe, resolves outside installerDir
            // and is refused, as is an entry without Url.
            if (Path.GetDirectoryName(downloadedFilePath) != installerDir || fileData.Url == null)
            {
                return "El archivo de la actualizacion no es valido";
            }

            await using (var contentStream = await httpClient.GetStreamAsync(fileData.Url))
            await using (var fileStream = File.Create(downloadedFilePath))
            {
                await contentStream.CopyToAsync(fileStream);
            }

            // The installer starts with silent switches, and the method returns without waiting
            // for it.
            Process.Start(new ProcessStartInfo(downloadedFilePath, "/VERYSILENT /SUPPRESSMSGBOXES /FORCECLOSEAPPLICATIONS")
            {
                WorkingDirectory = installerDir,
                UseShellExecute = false
            });
            return $"Actualizando a version {fileData.Version}";
        }
        catch (Exception ex)
        {
            return $"Error al revisar version - {ex.Message}";
        }
    }

    private class FileData
    {
        public string FileName { get; set; }
        public string Version { get; set; }
        public int Enabled { get; set; }
        public string Url { get; set; }
    }
}
