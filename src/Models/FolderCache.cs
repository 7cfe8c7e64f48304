using System.Text.Json.Serialization;

namespace PelneVel.Models;

/// <summary>
/// Cached headers of one tree folder. A kind can span several server folders (All Mail is INBOX
/// plus Junk where the server has no \All folder), so paging state is kept per folder path.
/// </summary>
public class FolderCache
{
    public string AccountId { get; set; } = "";
    public MailFolderKind Kind { get; set; }
    public int SchemaVersion { get; set; }
    public int UnreadCount { get; set; }
    public List<MailSummary> Messages { get; set; } = new();
    public Dictionary<string, FolderSyncState> Folders { get; set; } = new();

    // The list to show, newest first.
    [JsonIgnore]
    public List<MailSummary> View => Messages.OrderByDescending(m => m.Date).ThenByDescending(m => m.Uid).ToList();
}

public class FolderSyncState
{
    public uint UidValidity { get; set; }
    public uint OldestUid { get; set; }
    public uint NewestUid { get; set; }
}
