namespace PelneVel.Models;

/// <summary>The four folders the tree shows under each account.</summary>
public enum MailFolderKind
{
    AllMail,
    Sent,
    Archive,
    Trash,
}
