namespace PelneVel.Models;

public enum AuthMethod
{
    Password,
    MicrosoftOAuth,
}

/// <summary>
/// One mail account as saved by AccountStore; the tree and confirmations show ToString().
/// </summary>
public class EmailAccount
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string DisplayName { get; set; } = "";
    public string EmailAddress { get; set; } = "";

    public string ImapHost { get; set; } = "";
    public int ImapPort { get; set; } = 993;
    public bool ImapUseSsl { get; set; } = true;

    public string SmtpHost { get; set; } = "";
    public int SmtpPort { get; set; } = 587;
    public bool SmtpUseSsl { get; set; }

    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public AuthMethod Auth { get; set; } = AuthMethod.Password;
    public string OAuthUserId { get; set; } = "";

    // New-mail check interval in minutes; 0 turns it off.
    public int CheckIntervalMinutes { get; set; }

    public override string ToString() =>
        string.IsNullOrWhiteSpace(DisplayName) ? EmailAddress : $"{DisplayName} <{EmailAddress}>";
}
