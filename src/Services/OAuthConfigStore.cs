/*
 * Stores one OAuthConfig object as a JSON file in the per-user application data folder. Load never
 * throws: a missing or unreadable file, or JSON that deserializes to null, yields a fresh default
 * config. Save overwrites the file in place and lets I/O errors reach the caller.
 */
using System.IO;
using System.Text.Json;

namespace PelneVel.Services;

/// <summary>OAuth settings (Microsoft client id override) stored as JSON in %AppData%.</summary>
public static class OAuthConfigStore
{
    /// <summary>
    /// Recomputed on every access and creates the folder first, so Save works on a first run.
    /// </summary>
    private static string FilePath
    {
        get
        {
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "PelneVel");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "oauth.json");
        }
    }

    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    public static Models.OAuthConfig Load()
    {
        try
        {
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<Models.OAuthConfig>(File.ReadAllText(FilePath)) ?? new();
        }
        catch { }
        return new();
    }

    public static void Save(Models.OAuthConfig config) =>
        File.WriteAllText(FilePath, JsonSerializer.Serialize(config, Options));
}
