/*
 * Keeps a set of blocked sender addresses for each account as a JSON array file, and reads the
 * whole file again on every call. Add and Remove each load the set, change it, and rewrite the
 * file only when the set really changed. The file therefore stays a sorted list with no entries
 * that differ only in case.
 */
using System.IO;
using System.Text.Json;

namespace PelneVel.Services;

/// <summary>Blocked sender addresses, one JSON file per account under %AppData%\PelneVel\blacklist.</summary>
public static class BlacklistStore
{
    /// <summary>
    /// Creates the folder before returning the path, so Write never fails because the directory is
    /// missing. The account id is used as the file name exactly as given.
    /// </summary>
    private static string FilePath(string accountId)
    {
        var dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "PelneVel", "blacklist");
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, accountId + ".json");
    }

    /// <summary>Addresses compare ignoring case; a missing or unreadable file gives an empty set.</summary>
    public static HashSet<string> Load(string accountId)
    {
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Every failure is swallowed, bad JSON included. A JSON null is treated like an empty
        // list, so callers always get a usable set.
        try
        {
            var path = FilePath(accountId);
            if (File.Exists(path))
                set.UnionWith(JsonSerializer.Deserialize<List<string>>(File.ReadAllText(path)) ?? new());
        }
        catch { }
        return set;
    }

    public static void Add(string accountId, string address)
    {
        var set = Load(accountId);
        // Trimming lets padded input match stored entries. An address that differs from a stored
        // one only in case is rejected by the set's comparer, so nothing is written.
        if (set.Add(address.Trim())) Write(accountId, set);
    }

    public static void Remove(string accountId, string address)
    {
        var set = Load(accountId);
        if (set.Remove(address.Trim())) Write(accountId, set);
    }

    public static void DeleteForAccount(string accountId)
    {
        // Errors are ignored, so an account with no blacklist file is deleted without complaint.
        try { File.Delete(FilePath(accountId)); } catch { }
    }

    /// <summary>
    /// Sorting makes the same set always produce the same file.
    /// </summary>
    private static void Write(string accountId, HashSet<string> set) =>
        File.WriteAllText(FilePath(accountId), JsonSerializer.Serialize(set.OrderBy(a => a).ToList()));
}
