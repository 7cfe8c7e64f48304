/*
 * Holds the header fields of one message and is serialized with System.Text.Json; only the raw Uid
 * is stored, and UniqueId rebuilds the MailKit value from it.
 */
using System.Text.Json.Serialization;
using MailKit;

namespace PelneVel.Models;

/// <summary>Header-level view of one message, as listed and cached.</summary>
public class MailSummary
{
    public string FolderPath { get; set; } = "";
    public uint Uid { get; set; }
    [JsonIgnore] public UniqueId UniqueId => new(Uid);
    public string MessageId { get; set; } = "";
    public string From { get; set; } = "";
    public string FromAddress { get; set; } = "";
    public string Subject { get; set; } = "";
    public DateTimeOffset Date { get; set; }
    public bool Seen { get; set; }
    public bool HasAttachments { get; set; }
}
