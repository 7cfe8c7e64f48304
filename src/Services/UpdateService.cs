using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace PelneVel.Services;

/// <summary>
/// Self-update: a JSON manifest names the newest version, its notes, the installer's address and
/// its SHA-256. PELNEVEL_UPDATE_URL points the check at another manifest (stubs/update).
/// </summary>
public static class UpdateService
{
    private const string DefaultManifestUrl = "https://zalraria.tr/pelnevel/update.json";

    private static string ManifestUrl =>
        Environment.GetEnvironmentVariable("PELNEVEL_UPDATE_URL") is { Length: > 0 } url ? url : DefaultManifestUrl;

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(5) };

    public static Version CurrentVersion => typeof(UpdateService).Assembly.GetName().Version;

    public sealed class UpdateInfo
    {
        public string Version { get; set; } = "";
        public string Notes { get; set; } = "";
        public string NotesEn { get; set; } = "";
        public string Url { get; set; } = "";
        public string Sha256 { get; set; } = "";
    }

    /// <summary>The manifest's version when it is newer than this build, else null.</summary>
    public static async Task<UpdateInfo?> CheckAsync()
    {
        var json = await Http.GetStringAsync(ManifestUrl);
        var info = JsonSerializer.Deserialize<UpdateInfo>(json);
        if (info == null || !System.Version.TryParse(info.Version, out var v)) return null;
        return v > CurrentVersion ? info : null;
    }

    /// <summary>Saves the installer under %TEMP%\PelneVel and checks its SHA-256; returns its path.</summary>
    public static async Task<string> DownloadAsync(UpdateInfo info)
    {
        string dir = Path.Combine(Path.GetTempPath(), "PelneVel");
        Directory.CreateDirectory(dir);
        var uri = new Uri(new Uri(ManifestUrl), info.Url);
        string path = Path.Combine(dir, Path.GetFileName(uri.LocalPath));
        var bytes = await Http.GetByteArrayAsync(uri);
        using (var sha = SHA256.Create())
        {
            string hash = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "");
            if (!hash.Equals(info.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(Loc.T("upd.hashMismatch"));
        }
        File.WriteAllBytes(path, bytes);
        return path;
    }

    public static void StartInstaller(string path) =>
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
}
