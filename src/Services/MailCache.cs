using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using PelneVel.Models;

namespace PelneVel.Services;

/// <summary>
/// Her hesap ve klasör için diske yazılan, header seviyesi bir önbellek.
/// </summary>
public static class MailCache
{
    // Şema sürümü farklı olan cache dosyaları yok sayılır; senkronizasyon klasörü sıfırdan çeker.
    private const int CurrentSchema = 2;

    /// <summary>
    /// Every call creates the folder, so callers can write straight into the returned path; the
    /// account id is sanitized first so it can serve as one directory name.
    /// </summary>
    private static string CacheDir(string accountId)
    {
        var dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "PelneVel", "cache", Sanitize(accountId));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// One file per folder kind, named after the enum value, e.g. AllMail.json.
    /// </summary>
    private static string FilePath(string accountId, MailFolderKind kind) =>
        Path.Combine(CacheDir(accountId), kind + ".json");

    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() }
    };

    // Dosya okuma/yazma işlemlerini sıraya sokar.
    private static readonly object FileLock = new();

    /// <summary>
    /// Never throws: a missing file, unreadable JSON or an older schema all yield an empty cache
    /// for the current schema, so sync starts from scratch.
    /// </summary>
    public static FolderCache Load(string accountId, MailFolderKind kind)
    {
        try
        {
            var path = FilePath(accountId, kind);
            string? json = null;
            lock (FileLock)
            {
                if (File.Exists(path))
                    json = File.ReadAllText(path);
            }
            // The file is read under the lock but parsed outside it, so a slow deserialize does
            // not hold up other reads and writes.
            if (json is not null)
            {
                var loaded = JsonSerializer.Deserialize<FolderCache>(json, Options);
                if (loaded is not null && loaded.SchemaVersion == CurrentSchema)
                {
                    // Account and kind come from the arguments, not from the file, so a file that
                    // was copied or renamed still loads under the right identity.
                    loaded.AccountId = accountId;
                    loaded.Kind = kind;
                    return loaded;
                }
            }
        }
        catch { /* bozuk cache yok sayılır, sync sıfırdan başlar */ }

        return new FolderCache { AccountId = accountId, Kind = kind, SchemaVersion = CurrentSchema };
    }

    /// <summary>
    /// Unlike Load, failures here propagate to the caller.
    /// </summary>
    public static void Save(FolderCache cache)
    {
        // Stamped on every save, so a file written by this code always passes the schema check in
        // Load.
        cache.SchemaVersion = CurrentSchema;
        var json = JsonSerializer.Serialize(cache, Options);
        var destination = FilePath(cache.AccountId, cache.Kind);
        lock (FileLock)
        {
            // Önce .tmp dosyasına yazılır, sonra taşınır; yazma yarıda kesilirse eski cache bozulmadan kalır.
            File.WriteAllText(destination + ".tmp", json);
            File.Delete(destination);
            File.Move(destination + ".tmp", destination);
        }
    }

    /// <summary>Account removed from the app - take its cache with it.</summary>
    public static void DeleteForAccount(string accountId)
    {
        try
        {
            var dir = CacheDir(accountId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, recursive: true);
        }
        catch { }
    }

    /// <summary>
    /// Only characters invalid in file names are replaced; an id of "." or ".." is left as it
    /// stands.
    /// </summary>
    private static string Sanitize(string value)
    {
        foreach (var c in Path.GetInvalidFileNameChars())
            value = value.Replace(c, '_');
        return value;
    }
}
