/*
 * Looks up mail server settings for an e-mail address from a fixed table keyed by domain. ForEmail
 * cuts the domain out of the address and returns its IMAP entry. SmtpForEmail starts from that
 * IMAP host, rewrites it into an SMTP host name, and picks the port by checking the rewritten name
 * against Smtp465. A domain missing from the table gives null from both methods, so callers need
 * their own fallback for it.
 */
namespace PelneVel.Services;

/// <summary>
/// Server settings looked up from the e-mail address's domain.
///
/// Everything here is standard IMAP over TLS:
///   gmail.com      imap.gmail.com          993
///   outlook.com    outlook.office365.com   993
///   yahoo.com      imap.mail.yahoo.com     993
///   icloud.com     imap.mail.me.com        993
///   aol.com        imap.aol.com            993
/// </summary>
public static class ProviderDefaults
{
    /// <summary>
    /// Keys compare ordinal and ignore case, so "Gmail.COM" matches. Only exact domains match:
    /// "sub.gmail.com" returns null. Every entry uses port 993 with implicit SSL.
    /// </summary>
    private static readonly Dictionary<string, ImapSettings> Map = new(StringComparer.OrdinalIgnoreCase)
    {
        // ---- Google ----
        ["gmail.com"] = new("imap.gmail.com", 993, true),
        ["googlemail.com"] = new("imap.gmail.com", 993, true),

        // ---- Microsoft (consumer) ----
        ["outlook.com"] = new("outlook.office365.com", 993, true),
        ["outlook.com.tr"] = new("outlook.office365.com", 993, true),
        ["hotmail.com"] = new("outlook.office365.com", 993, true),
        ["hotmail.co.uk"] = new("outlook.office365.com", 993, true),
        ["live.com"] = new("outlook.office365.com", 993, true),
        ["live.com.tr"] = new("outlook.office365.com", 993, true),
        ["msn.com"] = new("outlook.office365.com", 993, true),
        ["office365.com"] = new("outlook.office365.com", 993, true),

        // ---- Yahoo (smtp.mail.yahoo.com uses port 465 SSL, see Smtp465) ----
        ["yahoo.com"] = new("imap.mail.yahoo.com", 993, true),
        ["yahoo.co.uk"] = new("imap.mail.yahoo.com", 993, true),
        ["yahoo.de"] = new("imap.mail.yahoo.com", 993, true),
        ["yahoo.fr"] = new("imap.mail.yahoo.com", 993, true),
        ["yahoo.com.tr"] = new("imap.mail.yahoo.com", 993, true),
        ["ymail.com"] = new("imap.mail.yahoo.com", 993, true),
        ["rocketmail.com"] = new("imap.mail.yahoo.com", 993, true),

        // ---- AOL ----
        ["aol.com"] = new("imap.aol.com", 993, true),

        // ---- Apple ----
        ["icloud.com"] = new("imap.mail.me.com", 993, true),
        ["me.com"] = new("imap.mail.me.com", 993, true),
        ["mac.com"] = new("imap.mail.me.com", 993, true),

        // ---- Yandex ----
        ["yandex.com"] = new("imap.yandex.com", 993, true),
        ["yandex.ru"] = new("imap.yandex.ru", 993, true),
        ["yandex.com.tr"] = new("imap.yandex.com.tr", 993, true),
        ["ya.ru"] = new("imap.yandex.ru", 993, true),

        // ---- GMX / Web.de ----
        ["gmx.com"] = new("imap.gmx.com", 993, true),
        ["gmx.net"] = new("imap.gmx.net", 993, true),
        ["gmx.de"] = new("imap.gmx.net", 993, true),
        ["gmx.at"] = new("imap.gmx.net", 993, true),
        ["gmx.ch"] = new("imap.gmx.net", 993, true),
        ["web.de"] = new("imap.web.de", 993, true),

        // ---- Diğer ----
        ["mail.com"] = new("imap.mail.com", 993, true),
        ["zoho.com"] = new("imap.zoho.com", 993, true),
        ["zohomail.com"] = new("imap.zoho.com", 993, true),
        ["zoho.eu"] = new("imap.zoho.eu", 993, true),
        ["fastmail.com"] = new("imap.fastmail.com", 993, true),
        ["fastmail.fm"] = new("imap.fastmail.com", 993, true),
        ["mail.ru"] = new("imap.mail.ru", 993, true),
        ["bk.ru"] = new("imap.mail.ru", 993, true),
        ["inbox.ru"] = new("imap.mail.ru", 993, true),
        ["list.ru"] = new("imap.mail.ru", 993, true),
        ["internet.ru"] = new("imap.mail.ru", 993, true),
        ["163.com"] = new("imap.163.com", 993, true),
        ["126.com"] = new("imap.126.com", 993, true),
        ["qq.com"] = new("imap.qq.com", 993, true),
        ["naver.com"] = new("imap.naver.com", 993, true),
        ["daum.net"] = new("imap.daum.net", 993, true),
    };

    public static ImapSettings? ForEmail(string? email)
    {
        // Domain, son @ işaretinden sonraki kısımdır.
        if (string.IsNullOrWhiteSpace(email)) return null;
        var at = email.LastIndexOf('@');
        // No @ at all, or an @ as the final character (an empty domain), means there is nothing to
        // look up.
        if (at < 0 || at == email.Length - 1) return null;
        var domain = email[(at + 1)..].Trim();
        return Map.TryGetValue(domain, out var settings) ? settings : null;
    }

    /// <summary>
    /// Holds derived SMTP host names, not domains. An entry only matches if it equals what
    /// SmtpForEmail builds from the IMAP host, for example imap.mail.yahoo.com becomes
    /// smtp.mail.yahoo.com.
    /// </summary>
    private static readonly HashSet<string> Smtp465 = new(StringComparer.OrdinalIgnoreCase)
    {
        "smtp.mail.yahoo.com",
        "smtp.aol.com",
        "smtp.mail.me.com",
        "smtp.qq.com",
        "smtp.163.com",
        "smtp.126.com",
        "smtp.mail.ru",
        "smtp.naver.com"
    };

    /// <summary>
    /// Outbound counterpart to ForEmail. Most providers use a dedicated smtp.* host
    /// on port 587 with STARTTLS; a handful of providers (Yahoo, AOL, iCloud, QQ,
    /// NetEase, Mail.ru, Naver) use SSL on port 465.
    ///
    ///   gmail.com    smtp.gmail.com         587  STARTTLS
    ///   outlook.com  smtp.office365.com     587  STARTTLS
    ///   yahoo.com    smtp.mail.yahoo.com    465  SSL
    ///   icloud.com   smtp.mail.me.com       465  SSL
    ///   aol.com      smtp.aol.com           465  SSL
    /// </summary>
    public static SmtpSettings? SmtpForEmail(string? email)
    {
        var imap = ForEmail(email);
        if (imap is null) return null;

        // The Microsoft host needs its own case because it has no "imap." prefix. Otherwise the
        // first five characters "imap." are swapped for "smtp.", so imap.gmx.net becomes
        // smtp.gmx.net. A host without that prefix is used unchanged.
        var host = imap.Host.Equals("outlook.office365.com", StringComparison.OrdinalIgnoreCase)
            ? "smtp.office365.com"
            : imap.Host.StartsWith("imap.", StringComparison.OrdinalIgnoreCase)
                ? "smtp." + imap.Host[5..]
                : imap.Host;

        // For example, gmail.com gives smtp.gmail.com, which is not in the set, so port 587 with
        // UseSsl false. yahoo.com gives smtp.mail.yahoo.com, which is in the set, so port 465 with
        // UseSsl true.
        return Smtp465.Contains(host)
            ? new SmtpSettings(host, 465, UseSsl: true)
            : new SmtpSettings(host, 587, UseSsl: false);
    }

    /// <summary>
    /// Positional records, so two settings with the same host, port and flag compare equal.
    /// </summary>
    public record ImapSettings(string Host, int Port, bool UseSsl);
    public record SmtpSettings(string Host, int Port, bool UseSsl);
}
