using MailKit.Net.Smtp;
using MimeKit;
using PelneVel.Models;

namespace PelneVel.Services;

/// <summary>
/// SMTP sending. After a successful send a copy is appended to the Sent folder over IMAP,
/// except for Gmail.
/// </summary>
public static class SmtpService
{
    /// <summary>
    /// Throws when no SMTP host is configured; connection, auth or send failures propagate.
    /// </summary>
    public static async Task SendAsync(EmailAccount account, MimeMessage message, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(account.SmtpHost))
            throw new InvalidOperationException(Loc.T("smtp.notConfigured"));

        using var client = new SmtpClient();
        // UseSsl picks implicit TLS; otherwise STARTTLS is required and the connect fails when the
        // server does not offer it.
        await ImapService.SignInAsync(client, account, account.SmtpHost, account.SmtpPort, account.SmtpUseSsl,
            MicrosoftOAuthService.SmtpScopes, ct);
        await client.SendAsync(message, ct);
        // Disconnect ignores the caller's token so the session closes cleanly after a successful
        // send.
        await client.DisconnectAsync(true, CancellationToken.None);
        // Gmail already files a sent copy itself; other providers don't auto-save.
        if (!account.ImapHost.Contains("gmail", StringComparison.OrdinalIgnoreCase))
        {
            // Errors here are swallowed because the message has already been sent, and a missing
            // Sent copy must not look like a send failure.
            try { await ImapService.AppendToSentAsync(account, message, ct); } catch { }
        }
    }
}
