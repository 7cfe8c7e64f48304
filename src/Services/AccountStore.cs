/*
 * Reads and writes the account list as an indented JSON array. Each non-empty password is
 * encrypted with ProtectedData and a fixed entropy before writing and decrypted after reading.
 * Both directions work on JsonNode trees, so only the Password value differs between the model and
 * the file.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using PelneVel.Models;

namespace PelneVel.Services;

/// <summary>
/// Accounts as JSON in %AppData%\PelneVel; passwords are kept encrypted for the current user with
/// ProtectedData, as the MSAL token cache is.
/// </summary>
public static class AccountStore
{
    /// <summary>
    /// Load and Save must use the same value; data protected with one entropy does not unprotect
    /// with another.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("PelneVel.accounts.v1");

    private static string FilePath
    {
        get
        {
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "PelneVel");
            // Runs on every access, so the folder exists before any read or write.
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "accounts.json");
        }
    }

    /// <summary>A missing or unreadable file gives an empty list.</summary>
    public static List<EmailAccount> Load()
    {
        // Any failure, such as bad JSON, bad base64 or a password protected for another user,
        // makes the whole load return an empty list.
        try
        {
            if (!File.Exists(FilePath)) return new();
            // A top-level value that is not an array gives an empty list.
            var array = JsonNode.Parse(File.ReadAllText(FilePath)) as JsonArray ?? new JsonArray();
            foreach (var node in array)
            {
                // Only non-empty string passwords are decrypted; empty ones stay empty.
                if (node?["Password"] is JsonValue v && v.GetValue<string>() is { Length: > 0 } stored)
                    node["Password"] = Encoding.UTF8.GetString(ProtectedData.Unprotect(
                        Convert.FromBase64String(stored), Entropy, DataProtectionScope.CurrentUser));
            }
            return array.Deserialize<List<EmailAccount>>() ?? new();
        }
        catch { return new(); }
    }

    public static void Save(List<EmailAccount> accounts)
    {
        var array = JsonSerializer.SerializeToNode(accounts)!.AsArray();
        foreach (var node in array)
        {
            var clear = node!["Password"]!.GetValue<string>();
            // An empty password is written as empty, which Load leaves untouched.
            node["Password"] = clear.Length == 0 ? "" : Convert.ToBase64String(ProtectedData.Protect(
                Encoding.UTF8.GetBytes(clear), Entropy, DataProtectionScope.CurrentUser));
        }
        // Each save overwrites the whole file with the complete list.
        File.WriteAllText(FilePath, array.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }
}
