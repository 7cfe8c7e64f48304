/*
 * Talks to one account's mail server over IMAP. Every public method opens its own signed-in client
 * through ConnectAsync, finds the special folders with GetFoldersAsync, does its work and then
 * disconnects. Folders maps the tree's folder kinds onto server folders, which are found by
 * SPECIAL-USE flag or else by name. SyncFolderAsync fills a FolderCache step by step, using the
 * UID range it keeps for each server folder. The bulk actions go through ForEachFolderAsync, which
 * groups mail by folder and checks which UIDs still exist before acting.
 */
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using PelneVel.Models;

namespace PelneVel.Services;

/// <summary>
/// IMAP side of the client: folder sync into the cache, actions on mail, search and the Sent copy.
/// Each call opens its own connection, like SmtpService.
/// </summary>
public static class ImapService
{
    // Headers fetched per folder and step; the list pages by this many.
    private const int PageSize = 50;

    /// <summary>
    /// Refresh fetches mail newer than the cached range, or the newest page on a first sync.
    /// LoadMore fetches the next page below the oldest cached UID.
    /// </summary>
    public enum SyncMode { Refresh, LoadMore }

    /// <summary>
    /// MoreAvailable is true when any synced folder still has UIDs below its oldest cached one.
    /// Note carries the localized reason when the kind has no server folder.
    /// </summary>
    public sealed record SyncResult(FolderCache Cache, bool MoreAvailable, string? Note);
    /// <summary>
    /// A UID only means something inside its folder. The Message-ID is what lets the actions find
    /// the same mail in another folder, such as INBOX or Trash.
    /// </summary>
    public sealed record MailRef(string FolderPath, UniqueId UniqueId, string MessageId);
    /// <summary>
    /// Changed tells whether anything on the server was modified. Message is the localized summary
    /// built from the outcome counts.
    /// </summary>
    public sealed record MailActionResult(bool Changed, string Message);
    public sealed record SearchHit(EmailAccount Account, MailFolderKind Kind, MailSummary Mail);

    /// <summary>The account's special folders; Inbox always exists, the rest may be null.</summary>
    private sealed class Folders
    {
        /// <summary>
        /// Never stays null, because GetFoldersAsync always sets it from client.Inbox.
        /// </summary>
        public IMailFolder Inbox = null!;
        public IMailFolder? All, Sent, Archive, Trash, Junk;

        /// <summary>The server folders one tree folder shows; All Mail takes Junk along.</summary>
        public List<IMailFolder> ForKind(MailFolderKind kind)
        {
            // Every kind other than AllMail, Sent and Archive falls to Trash. AllMail falls back
            // to INBOX when the server has no All folder. A missing main folder gives an empty
            // list, which SyncFolderAsync reports as folder not found.
            IMailFolder? main = kind switch
            {
                MailFolderKind.AllMail => All ?? Inbox,
                MailFolderKind.Sent => Sent,
                MailFolderKind.Archive => Archive,
                _ => Trash,
            };
            var list = new List<IMailFolder>();
            if (main != null) list.Add(main);
            // Junk is added only for AllMail, so spam is listed and counted under All Mail.
            if (kind == MailFolderKind.AllMail && Junk != null) list.Add(Junk);
            return list;
        }

        /// <summary>
        /// Looks only among the special folders, comparing full names exactly. FolderOfAsync asks
        /// the server about any other path.
        /// </summary>
        public IMailFolder? Find(string path) =>
            new[] { Inbox, All, Sent, Archive, Trash, Junk }.FirstOrDefault(f => f != null && f.FullName == path);
    }

    private static async Task<ImapClient> ConnectAsync(EmailAccount account, CancellationToken ct)
    {
        var client = new ImapClient();
        try
        {
            await SignInAsync(client, account, account.ImapHost, account.ImapPort, account.ImapUseSsl,
                MicrosoftOAuthService.ImapScopes, ct);
            return client;
        }
        catch
        {
            // If the connection or sign-in fails, the client is disposed here and not leaked. On
            // success the caller owns the client and disposes it with using.
            client.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Connects an IMAP or SMTP client (implicit TLS, else STARTTLS) and signs in with the
    /// account's Microsoft token or its password.
    /// </summary>
    internal static async Task SignInAsync(MailService client, EmailAccount account, string host, int port, bool useSsl,
        string[] oauthScopes, CancellationToken ct)
    {
        // With useSsl, TLS starts at once. Otherwise the connection starts plain and must upgrade
        // with STARTTLS, and it fails if the server does not offer it.
        var security = useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls;
        await client.ConnectAsync(host, port, security, ct);
        if (account.Auth == AuthMethod.MicrosoftOAuth)
        {
            // A fresh token is asked for on every connection, using the scopes the caller passes
            // and the user id stored on the account.
            var token = await MicrosoftOAuthService.GetAccessTokenAsync(
                MicrosoftOAuthService.ResolveClientId(), account.OAuthUserId, oauthScopes, ct);
            // Signs in with the XOAUTH2 SASL mechanism, pairing the account's user name with the
            // token.
            await client.AuthenticateAsync(new SaslMechanismOAuth2(account.Username, token), ct);
        }
        else
        {
            await client.AuthenticateAsync(account.Username, account.Password, ct);
        }
    }

    /// <summary>Connects and signs in once; the account dialog's connection test.</summary>
    public static async Task TestConnectionAsync(EmailAccount account, CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        // The logout uses CancellationToken.None, so once the test has passed, cancelling cannot
        // cut off the disconnect.
        await client.DisconnectAsync(true, CancellationToken.None);
    }

    // Names tried when the server marks no SPECIAL-USE folder.
    private static readonly string[] SentNames = { "Sent", "Sent Items", "Sent Messages", "Sent Mail", "Gönderilenler" };
    private static readonly string[] ArchiveNames = { "Archive", "Archives", "Arşiv" };
    private static readonly string[] TrashNames = { "Trash", "Deleted Items", "Deleted Messages", "Bin", "Çöp Kutusu" };
    private static readonly string[] JunkNames = { "Junk", "Spam", "Junk E-mail", "Junk Email", "Bulk Mail", "Bulk" };
    private static readonly string[] AllNames = { "All Mail", "All" };

    /// <summary>
    /// Lists every folder in the first personal namespace, not just the subscribed ones. The false
    /// argument asks for all of them.
    /// </summary>
    private static async Task<Folders> GetFoldersAsync(ImapClient client, CancellationToken ct)
    {
        var f = new Folders { Inbox = client.Inbox };
        var all = await client.GetFoldersAsync(client.PersonalNamespaces[0], false, ct);
        // A SPECIAL-USE attribute wins over a name match. Failing that, the first folder in server
        // order whose leaf name matches any candidate, ignoring case, is taken. For example, a
        // folder flagged \Junk is picked before a plain one named Spam.
        IMailFolder? Pick(FolderAttributes attr, string[] names) =>
            all.FirstOrDefault(x => x.Attributes.HasFlag(attr))
            ?? all.FirstOrDefault(x => names.Any(n => string.Equals(x.Name, n, StringComparison.OrdinalIgnoreCase)));
        f.All = Pick(FolderAttributes.All, AllNames);
        f.Sent = Pick(FolderAttributes.Sent, SentNames);
        f.Archive = Pick(FolderAttributes.Archive, ArchiveNames);
        f.Trash = Pick(FolderAttributes.Trash, TrashNames);
        f.Junk = Pick(FolderAttributes.Junk, JunkNames);
        return f;
    }

    private static async Task<IMailFolder> OpenAsync(IMailFolder folder, CancellationToken ct)
    {
        // The folder is reopened when closed or opened read-only, since moves, flag changes and
        // expunge need write access. A folder already open for writing is reused without another
        // SELECT.
        if (!folder.IsOpen || folder.Access != FolderAccess.ReadWrite)
            await folder.OpenAsync(FolderAccess.ReadWrite, ct);
        return folder;
    }

    private static MailSummary ToSummary(IMessageSummary s, string path)
    {
        // FirstOrDefault on Mailboxes gives null for an empty From, and the fields below then fall
        // back to empty strings.
        var from = s.Envelope?.From.Mailboxes.FirstOrDefault();
        return new MailSummary
        {
            FolderPath = path,
            Uid = s.UniqueId.Id,
            MessageId = s.Envelope?.MessageId ?? "",
            From = from == null ? "" : string.IsNullOrWhiteSpace(from.Name) ? from.Address : from.Name,
            FromAddress = from?.Address ?? "",
            Subject = s.Envelope?.Subject ?? "",
            Date = s.Envelope?.Date ?? s.InternalDate ?? DateTimeOffset.Now,
            Seen = s.Flags?.HasFlag(MessageFlags.Seen) == true,
            HasAttachments = s.Attachments.Any(),
        };
    }

    private static async Task<List<MailSummary>> FetchSummariesAsync(IMailFolder folder, IList<UniqueId> uids, CancellationToken ct)
    {
        // An empty UID list skips the round trip to the server.
        if (uids.Count == 0) return new();
        // BodyStructure is fetched only so that ToSummary can tell whether there are attachments.
        var items = await folder.FetchAsync(uids, MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope
            | MessageSummaryItems.Flags | MessageSummaryItems.BodyStructure | MessageSummaryItems.InternalDate, ct);
        return items.Select(s => ToSummary(s, folder.FullName)).ToList();
    }

    /// <summary>
    /// Brings one tree folder's cache up to date with the server (Refresh) or adds the next older
    /// page (LoadMore). Mail from a blacklisted sender is moved to Trash instead of being listed.
    /// </summary>
    public static async Task<SyncResult> SyncFolderAsync(EmailAccount account, MailFolderKind kind, FolderCache cache,
        SyncMode mode, ISet<string> blacklist, IProgress<string>? progress, Action<FolderCache>? onCacheUpdated,
        CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        var paths = folders.ForKind(kind);
        // No server folder for this kind. The cache is emptied and reported, and LoadMore is
        // offered no further pages.
        if (paths.Count == 0)
        {
            cache.Messages.Clear();
            cache.Folders.Clear();
            cache.UnreadCount = 0;
            onCacheUpdated?.Invoke(cache);
            string note = kind switch
            {
                MailFolderKind.Archive => Loc.T("im.archiveNotFoundAcct"),
                MailFolderKind.Sent => Loc.T("im.sentNotFound"),
                _ => Loc.T("im.trashNotFound"),
            };
            return new SyncResult(cache, false, note);
        }
        // Folders that no longer belong to this kind (e.g. a renamed Junk) leave the cache.
        var known = paths.Select(p => p.FullName).ToHashSet();
        cache.Messages.RemoveAll(m => !known.Contains(m.FolderPath));
        foreach (var stale in cache.Folders.Keys.Where(k => !known.Contains(k)).ToList()) cache.Folders.Remove(stale);

        bool more = false;
        int unread = 0, blHits = 0;
        foreach (var folder in paths)
        {
            await OpenAsync(folder, ct);
            string path = folder.FullName;
            // A folder seen for the first time also gets a fresh state. Its zero UIDs mean nothing
            // is cached yet.
            if (!cache.Folders.TryGetValue(path, out var state) || state.UidValidity != folder.UidValidity)
            {
                // A new UIDVALIDITY makes every cached UID meaningless: start this folder over.
                cache.Messages.RemoveAll(m => m.FolderPath == path);
                state = new FolderSyncState { UidValidity = folder.UidValidity };
                cache.Folders[path] = state;
            }
            // Gets every UID in the folder. The paging below treats the last PageSize entries as
            // the newest, so it relies on this list being in ascending UID order.
            var onServer = await folder.SearchAsync(SearchQuery.All, ct);
            var serverSet = new HashSet<uint>(onServer.Select(u => u.Id));
            List<UniqueId> fetch;
            if (mode == SyncMode.Refresh)
            {
                // Mail gone from the server leaves the cache; flags of the cached range are refreshed.
                cache.Messages.RemoveAll(m => m.FolderPath == path && !serverSet.Contains(m.Uid));
                // Cached mail of this folder, keyed by UID, so the flag results below can be
                // matched back to it.
                var cached = cache.Messages.Where(m => m.FolderPath == path).ToDictionary(m => m.Uid);
                if (cached.Count > 0)
                {
                    // Only the flags are fetched again for cached mail. The envelope is not
                    // fetched again.
                    var flags = await folder.FetchAsync(cached.Keys.Select(u => new UniqueId(u)).ToList(),
                        MessageSummaryItems.UniqueId | MessageSummaryItems.Flags, ct);
                    foreach (var f in flags)
                        if (cached.TryGetValue(f.UniqueId.Id, out var m)) m.Seen = f.Flags?.HasFlag(MessageFlags.Seen) == true;
                }
                // A first sync (NewestUid 0) takes the newest PageSize UIDs. Later refreshes take
                // every UID above NewestUid, however many there are. For example, with 120 UIDs on
                // the server and a PageSize of 50, a first sync skips 70 and fetches the last 50.
                fetch = state.NewestUid == 0
                    ? onServer.Skip(Math.Max(0, onServer.Count - PageSize)).ToList()
                    : onServer.Where(u => u.Id > state.NewestUid).ToList();
            }
            else
            {
                // Takes up to PageSize UIDs just below OldestUid. With OldestUid 0 it works over
                // the whole folder, like a first sync. For example, with OldestUid 300 and 80 UIDs
                // below it, the 50 closest below 300 are fetched.
                var older = onServer.Where(u => state.OldestUid == 0 || u.Id < state.OldestUid).ToList();
                fetch = older.Skip(Math.Max(0, older.Count - PageSize)).ToList();
            }

            var fetched = await FetchSummariesAsync(folder, fetch, ct);
            // The filter never runs on Trash itself and needs a Trash folder to exist. Matching
            // uses the set's own comparer, which ignores case for a set from BlacklistStore.Load.
            if (folder != folders.Trash && folders.Trash != null && blacklist.Count > 0)
            {
                var hits = fetched.Where(m => blacklist.Contains(m.FromAddress)).ToList();
                if (hits.Count > 0)
                {
                    await folder.MoveToAsync(hits.Select(h => h.UniqueId).ToList(), folders.Trash, ct);
                    // Moved mail leaves the fetched list but stays in fetch, so the UID range
                    // below still advances past it.
                    fetched.RemoveAll(hits.Contains);
                    blHits += hits.Count;
                    progress?.Report(Loc.T("im.prog.blHit", account.EmailAddress, blHits));
                }
            }
            cache.Messages.AddRange(fetched);
            if (fetch.Count > 0)
            {
                // The range grows from every UID asked for, blacklisted ones included. The next
                // Refresh or LoadMore therefore starts beyond mail already handled.
                state.NewestUid = Math.Max(state.NewestUid, fetch.Max(u => u.Id));
                uint oldest = fetch.Min(u => u.Id);
                state.OldestUid = state.OldestUid == 0 ? oldest : Math.Min(state.OldestUid, oldest);
            }
            // With OldestUid still 0 (an empty folder) no UID is below it, so this folder adds
            // nothing to more.
            more |= onServer.Any(u => u.Id < state.OldestUid);
            // The unread count comes from a server search of the whole folder, not just the cached
            // pages.
            unread += (await folder.SearchAsync(SearchQuery.NotSeen, ct)).Count;
            // Reported after each folder, so listeners can show partial results while other
            // folders sync.
            onCacheUpdated?.Invoke(cache);
        }
        cache.UnreadCount = unread;
        onCacheUpdated?.Invoke(cache);
        await client.DisconnectAsync(true, CancellationToken.None);
        return new SyncResult(cache, more, null);
    }

    /// <summary>The server's unread count for each of the four tree folders.</summary>
    public static async Task<List<(MailFolderKind Kind, int Unread)>> GetUnreadCountsAsync(EmailAccount account, CancellationToken ct = default)
    {
        // STATUS reads each folder's unread count from the server. Because of ForKind, the AllMail
        // count includes Junk's unread mail.
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        var result = new List<(MailFolderKind, int)>();
        // Every MailFolderKind value gets an entry. A kind with no server folder reports 0.
        foreach (MailFolderKind kind in Enum.GetValues(typeof(MailFolderKind)))
        {
            int unread = 0;
            foreach (var f in folders.ForKind(kind))
            {
                await f.StatusAsync(StatusItems.Unread, ct);
                unread += f.Unread;
            }
            result.Add((kind, unread));
        }
        await client.DisconnectAsync(true, CancellationToken.None);
        return result;
    }

    /// <summary>Moves everything in the Junk folder to Trash; returns how many.</summary>
    public static async Task<int> PurgeSpamToTrashAsync(EmailAccount account, CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        // If either folder is missing, nothing is moved and the result is 0.
        if (folders.Junk == null || folders.Trash == null) return 0;
        await OpenAsync(folders.Junk, ct);
        var uids = await folders.Junk.SearchAsync(SearchQuery.All, ct);
        // The whole folder moves in one command, and the count returned is the number of UIDs
        // found before the move.
        if (uids.Count > 0) await folders.Junk.MoveToAsync(uids, folders.Trash, ct);
        await client.DisconnectAsync(true, CancellationToken.None);
        return uids.Count;
    }

    /// <summary>The whole message for the reading pane.</summary>
    public static async Task<MimeMessage> GetMessageAsync(EmailAccount account, string path, UniqueId uid, CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        // Looks the path up directly on the server, so it works for any folder, not just the
        // special ones.
        var folder = await client.GetFolderAsync(path, ct);
        await folder.OpenAsync(FolderAccess.ReadOnly, ct);
        var message = await folder.GetMessageAsync(uid, ct);
        await client.DisconnectAsync(true, CancellationToken.None);
        return message;
    }

    /// <summary>Which of the given UIDs still exist in the open folder.</summary>
    private static async Task<List<UniqueId>> PresentAsync(IMailFolder folder, IList<UniqueId> uids, CancellationToken ct) =>
        uids.Count == 0 ? new() : (await folder.SearchAsync(SearchQuery.Uids(uids), ct)).ToList();

    private static async Task<IMailFolder?> FolderOfAsync(ImapClient client, Folders folders, string path, CancellationToken ct)
    {
        // Special folders come back as the same objects GetFoldersAsync returned, so a folder
        // opened earlier on this connection is reused. Any other path is asked of the server, and
        // a missing one gives null.
        var f = folders.Find(path);
        if (f != null) return f;
        try { return await client.GetFolderAsync(path, ct); }
        catch (FolderNotFoundException) { return null; }
    }

    /// <summary>
    /// Runs the action, folder by folder, on the mail each folder still holds. Mail in the folder
    /// named by skip is counted apart; mail the server no longer has counts as missing.
    /// </summary>
    private static async Task<(int Done, int Skipped, int Missing)> ForEachFolderAsync(ImapClient client, Folders folders,
        IEnumerable<MailRef> refs, IMailFolder? skip, string progressKey, IProgress<string>? progress,
        Func<IMailFolder, IList<UniqueId>, IEnumerable<MailRef>, Task> act, CancellationToken ct)
    {
        // Each group is handled in its own folder because UIDs only mean something inside one
        // folder. For example, 3 refs in INBOX (1 already gone) and 2 in Trash, with skip set to
        // Trash, give done 2, missing 1 and skipped 2.
        int done = 0, skipped = 0, missing = 0;
        foreach (var group in refs.GroupBy(r => r.FolderPath))
        {
            var uids = group.Select(r => r.UniqueId).ToList();
            // The skip check comes before any server call, so mail already at the destination
            // costs nothing.
            if (group.Key == skip?.FullName) { skipped += uids.Count; continue; }
            var folder = await FolderOfAsync(client, folders, group.Key, ct);
            if (folder == null) { missing += uids.Count; continue; }
            progress?.Report(Loc.T(progressKey, folder.Name, uids.Count));
            await OpenAsync(folder, ct);
            var present = await PresentAsync(folder, uids, ct);
            // UIDs the folder no longer holds count as missing. A folder left with none is skipped
            // without calling act.
            missing += uids.Count - present.Count;
            if (present.Count == 0) continue;
            // act gets only the present UIDs, plus the group's full refs, so it can map those UIDs
            // back to their Message-IDs.
            await act(folder, present, group);
            done += present.Count;
        }
        return (done, skipped, missing);
    }

    /// <summary>Deletes the given mail of the open folder for good.</summary>
    private static async Task ExpungeUidsAsync(IMailFolder folder, IList<UniqueId> uids, CancellationToken ct)
    {
        // EXPUNGE removes only mail flagged \Deleted, so the flag has to come first. Passing the
        // UIDs limits the expunge to these messages, not everything flagged in the folder.
        await folder.AddFlagsAsync(uids, MessageFlags.Deleted, true, ct);
        await folder.ExpungeAsync(uids, ct);
    }

    /// <summary>
    /// Gives an empty string for a zero count, so only outcomes that happened appear in the
    /// message.
    /// </summary>
    private static string Counted(string key, int count) => count > 0 ? Loc.T(key, count) : "";

    public static async Task<MailActionResult> MarkManySeenAsync(EmailAccount account, IEnumerable<MailRef> refs, bool seen,
        IProgress<string>? progress, CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        // No folder is skipped. The true argument makes the flag change silent, so the server
        // sends no flag echo back.
        var (done, _, missing) = await ForEachFolderAsync(client, folders, refs, null, "im.prog.marking", progress,
            (folder, uids, _) => seen
                ? folder.AddFlagsAsync(uids, MessageFlags.Seen, true, ct)
                : folder.RemoveFlagsAsync(uids, MessageFlags.Seen, true, ct), ct);
        await client.DisconnectAsync(true, CancellationToken.None);
        // Counts every present mail, even one that already had the requested state.
        return new MailActionResult(done > 0, Loc.T("im.res.marked", done, Loc.T(seen ? "im.res.markedRead" : "im.res.markedUnread"))
            + Counted("im.res.notFound", missing));
    }

    /// <summary>
    /// Moves the mail to Trash. Mail already in Trash and mail the server no longer has are
    /// counted apart.
    /// </summary>
    public static async Task<MailActionResult> MoveManyToTrashAsync(EmailAccount account, IEnumerable<MailRef> refs,
        IProgress<string>? progress, CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        // Without Trash nothing is touched, and the result says so.
        if (folders.Trash is not { } trash) return new MailActionResult(false, Loc.T("im.trashNotFound"));
        // With Trash as skip, mail already in Trash is not moved onto itself but counted as
        // inTrash.
        var (moved, inTrash, missing) = await ForEachFolderAsync(client, folders, refs, trash, "im.prog.trashing", progress,
            (folder, uids, _) => folder.MoveToAsync(uids, trash, ct), ct);
        await client.DisconnectAsync(true, CancellationToken.None);
        return new MailActionResult(moved > 0, Loc.T("im.res.trashed", moved)
            + Counted("im.res.inTrash", inTrash) + Counted("im.res.notFound", missing));
    }

    /// <summary>
    /// Moves the mail to the Archive folder. With no Archive folder but an \All folder (Gmail),
    /// archiving takes the mail out of INBOX, found there by Message-ID.
    /// </summary>
    public static async Task<MailActionResult> ArchiveManyAsync(EmailAccount account, IEnumerable<MailRef> refs,
        IProgress<string>? progress, CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        // Made into a list because the INBOX branch both searches the refs and counts them.
        var list = refs.ToList();
        MailActionResult result;
        if (folders.Archive is { } archive)
        {
            var (done, inArchive, missing) = await ForEachFolderAsync(client, folders, list, archive, "im.prog.archiving", progress,
                (folder, uids, _) => folder.MoveToAsync(uids, archive, ct), ct);
            result = new(done > 0, Loc.T("im.res.archived", done)
                + Counted("im.res.inArchive", inArchive) + Counted("im.res.notFound", missing));
        }
        else if (folders.All != null)
        {
            // With an All folder, mail stays in All and only its INBOX copy is removed. Refs from
            // other folders are matched in INBOX by Message-ID.
            var inInbox = await FindInInboxAsync(folders.Inbox, list, ct);
            if (inInbox.Count == 0) return new MailActionResult(false, Loc.T("im.noNeedArchiveMany"));
            progress?.Report(Loc.T("im.prog.removingFromInbox", inInbox.Count));
            await ExpungeUidsAsync(folders.Inbox, inInbox, ct);
            // Refs with no INBOX copy are reported as skipped.
            result = new(true, Loc.T("im.res.archivedRemoved", inInbox.Count) + Counted("im.res.skipped", list.Count - inInbox.Count));
        }
        else return new MailActionResult(false, Loc.T("im.archiveNotFound"));
        await client.DisconnectAsync(true, CancellationToken.None);
        return result;
    }

    private static async Task<List<UniqueId>> FindInInboxAsync(IMailFolder inbox, IEnumerable<MailRef> refs, CancellationToken ct)
    {
        await OpenAsync(inbox, ct);
        var found = new List<UniqueId>();
        foreach (var r in refs)
        {
            // A ref already in INBOX is checked by UID. Any other ref is searched for by its
            // Message-ID header, and one with no Message-ID is passed over.
            if (r.FolderPath == inbox.FullName) found.AddRange(await PresentAsync(inbox, new[] { r.UniqueId }, ct));
            else if (!string.IsNullOrEmpty(r.MessageId))
                found.AddRange(await inbox.SearchAsync(SearchQuery.HeaderContains("Message-ID", r.MessageId), ct));
        }
        // Distinct removes a UID found twice, for example through an INBOX ref and another
        // folder's ref to the same mail.
        return found.Distinct().ToList();
    }

    /// <summary>
    /// Deletes the mail for good. Where the server keeps mail in an \All folder (Gmail), mail is
    /// first moved to Trash and removed from there, since deleting elsewhere only drops a label.
    /// </summary>
    public static async Task<MailActionResult> DeleteManyAsync(EmailAccount account, IEnumerable<MailRef> refs,
        IProgress<string>? progress, CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        // Collects the Message-IDs of mail moved to Trash, so it can be found there once the move
        // has given it new UIDs.
        var viaTrash = new List<string>();
        var (deleted, _, missing) = await ForEachFolderAsync(client, folders, refs, null, "im.prog.deleting", progress,
            async (folder, uids, group) =>
            {
                // With an All folder, expunging elsewhere would leave the mail in All, so it goes
                // to Trash first and is expunged there. Mail already in Trash, or on a server with
                // no All folder, is expunged where it is.
                if (folders.All != null && folders.Trash != null && folder != folders.Trash)
                {
                    // Only present UIDs with a Message-ID are remembered, because Trash can be
                    // searched only by that header.
                    viaTrash.AddRange(group.Where(r => uids.Contains(r.UniqueId) && r.MessageId.Length > 0).Select(r => r.MessageId));
                    await folder.MoveToAsync(uids, folders.Trash, ct);
                }
                else
                {
                    await ExpungeUidsAsync(folder, uids, ct);
                }
            }, ct);
        if (viaTrash.Count > 0)
        {
            progress?.Report(Loc.T("im.prog.trashPurge", viaTrash.Count));
            // Trash cannot be null here, because viaTrash is filled only when a Trash folder
            // exists.
            await OpenAsync(folders.Trash!, ct);
            var inTrash = new List<UniqueId>();
            // One header search per Message-ID. Every Trash mail that carries one of these IDs is
            // collected for the expunge.
            foreach (var id in viaTrash)
                inTrash.AddRange(await folders.Trash!.SearchAsync(SearchQuery.HeaderContains("Message-ID", id), ct));
            if (inTrash.Count > 0)
            {
                await ExpungeUidsAsync(folders.Trash!, inTrash, ct);
            }
        }
        await client.DisconnectAsync(true, CancellationToken.None);
        // Mail sent through Trash is counted as deleted, since the purge above follows the move.
        return new MailActionResult(deleted > 0, Loc.T("im.res.deleted", deleted) + Counted("im.res.notFound", missing));
    }

    /// <summary>Archives one message; the result text says why nothing changed.</summary>
    public static async Task<MailActionResult> ArchiveAsync(EmailAccount account, string path, UniqueId uid, string messageId,
        CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        MailActionResult result;
        if (folders.Archive != null)
        {
            var folder = await FolderOfAsync(client, folders, path, ct);
            // Mail already in Archive is reported and left alone. A missing folder or UID gives
            // the not-on-server text.
            if (path == folders.Archive.FullName) result = new(false, Loc.T("im.msgAlreadyArchived"));
            else if (folder == null || (await PresentAsync(await OpenAsync(folder, ct), new[] { uid }, ct)).Count == 0)
                result = new(false, Loc.T("im.msgNotOnServer"));
            else
            {
                await folder.MoveToAsync(uid, folders.Archive, ct);
                result = new(true, Loc.T("im.archived"));
            }
        }
        else if (folders.All != null)
        {
            // Uses the same INBOX lookup as the bulk action, with a single ref.
            var inInbox = await FindInInboxAsync(folders.Inbox, new[] { new MailRef(path, uid, messageId) }, ct);
            if (inInbox.Count == 0)
                result = new(false, Loc.T(path == folders.Inbox.FullName ? "im.msgNotInInbox" : "im.noNeedArchive"));
            else
            {
                await ExpungeUidsAsync(folders.Inbox, inInbox, ct);
                result = new(true, Loc.T("im.archivedRemoved"));
            }
        }
        else result = new(false, Loc.T("im.archiveNotFound"));
        await client.DisconnectAsync(true, CancellationToken.None);
        return result;
    }

    /// <summary>Moves one message to Trash; the result text says why nothing changed.</summary>
    public static async Task<MailActionResult> MoveToTrashAsync(EmailAccount account, string path, UniqueId uid,
        CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        MailActionResult result;
        // The folder is looked up before the checks, but it is used only after Trash is known to
        // exist.
        var folder = await FolderOfAsync(client, folders, path, ct);
        if (folders.Trash == null) result = new(false, Loc.T("im.trashNotFound"));
        else if (path == folders.Trash.FullName) result = new(false, Loc.T("im.msgAlreadyTrash"));
        else if (folder == null || (await PresentAsync(await OpenAsync(folder, ct), new[] { uid }, ct)).Count == 0)
            result = new(false, Loc.T("im.msgNotOnServer"));
        else
        {
            await folder.MoveToAsync(uid, folders.Trash, ct);
            result = new(true, Loc.T("im.trashed"));
        }
        await client.DisconnectAsync(true, CancellationToken.None);
        return result;
    }

    /// <summary>The sender's address as the server has it; empty when the mail has none.</summary>
    public static async Task<string> GetSenderAddressAsync(EmailAccount account, string path, UniqueId uid, string messageId,
        CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folder = await client.GetFolderAsync(path, ct);
        await folder.OpenAsync(FolderAccess.ReadOnly, ct);
        // Tries the UID first. If that UID is gone, it searches the same folder by Message-ID, and
        // it gives up when there is no ID.
        var uids = (await PresentAsync(folder, new[] { uid }, ct)) is { Count: > 0 } p ? p
            : string.IsNullOrEmpty(messageId) ? new List<UniqueId>()
            : (await folder.SearchAsync(SearchQuery.HeaderContains("Message-ID", messageId), ct)).ToList();
        // Only the first match's envelope is fetched.
        var summary = uids.Count == 0 ? null
            : (await folder.FetchAsync(uids.Take(1).ToList(), MessageSummaryItems.Envelope, ct)).FirstOrDefault();
        await client.DisconnectAsync(true, CancellationToken.None);
        // Gives the first mailbox address in From, or an empty string when there is no match or no
        // From.
        return summary?.Envelope?.From.Mailboxes.FirstOrDefault()?.Address ?? "";
    }

    /// <summary>
    /// Moves spam back to INBOX: every mail from the sender in that spam folder, or the one mail
    /// when the sender is unknown. Returns how many were moved.
    /// </summary>
    public static async Task<int> MarkNotSpamAsync(EmailAccount account, string? sender, string path, UniqueId uid,
        IProgress<string>? progress, CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        // An unknown source path throws instead of returning 0.
        var folder = await FolderOfAsync(client, folders, path, ct)
            ?? throw new InvalidOperationException(Loc.T("im.srcNotFound", path));
        await OpenAsync(folder, ct);
        // With a sender, every mail whose From contains that text moves; this is a substring match
        // done by the server. Without one, only the given UID moves, if it is still present.
        var uids = sender != null
            ? (await folder.SearchAsync(SearchQuery.FromContains(sender), ct)).ToList()
            : await PresentAsync(folder, new[] { uid }, ct);
        if (uids.Count > 0)
        {
            progress?.Report(Loc.T("im.prog.movingToInbox", uids.Count));
            // INBOX is the target whichever folder held the spam.
            await folder.MoveToAsync(uids, folders.Inbox, ct);
        }
        await client.DisconnectAsync(true, CancellationToken.None);
        return uids.Count;
    }

    /// <summary>Moves the sender's mail in All Mail, Junk and Archive to Trash; returns how many.</summary>
    public static async Task<int> BlacklistPurgeAsync(EmailAccount account, string sender, IProgress<string>? progress,
        CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        // Throws, unlike PurgeSpamToTrashAsync, which returns 0 when Trash is missing.
        if (folders.Trash == null) throw new InvalidOperationException(Loc.T("im.trashNotFound"));
        int moved = 0;
        // AllMail gives the All folder (or INBOX) plus Junk, and Archive adds the archive folder
        // if there is one. Sent and Trash are never searched.
        var sources = folders.ForKind(MailFolderKind.AllMail).Concat(folders.ForKind(MailFolderKind.Archive));
        foreach (var folder in sources)
        {
            await OpenAsync(folder, ct);
            // FromContains is a server-side substring match on the From header, so it can also
            // catch addresses that only contain the sender text.
            var uids = await folder.SearchAsync(SearchQuery.FromContains(sender), ct);
            if (uids.Count == 0) continue;
            progress?.Report(Loc.T("im.prog.trashing", folder.Name, uids.Count));
            await folder.MoveToAsync(uids, folders.Trash, ct);
            moved += uids.Count;
        }
        await client.DisconnectAsync(true, CancellationToken.None);
        return moved;
    }

    /// <summary>Files a sent message in the Sent folder, marked read.</summary>
    public static async Task AppendToSentAsync(EmailAccount account, MimeMessage message, CancellationToken ct = default)
    {
        using var client = await ConnectAsync(account, ct);
        var folders = await GetFoldersAsync(client, ct);
        if (folders.Sent == null) throw new InvalidOperationException(Loc.T("im.sentNotFound"));
        // Appended with \Seen, so the user's own copy does not count as unread.
        await folders.Sent.AppendAsync(message, MessageFlags.Seen, ct);
        await client.DisconnectAsync(true, CancellationToken.None);
    }

    /// <summary>
    /// Server-side search of the accounts' four tree folders by subject and/or sender. An account
    /// that fails is reported and skipped; the others go on.
    /// </summary>
    public static async Task<List<SearchHit>> SearchAsync(IEnumerable<EmailAccount> accounts, string text, bool subject,
        bool from, IProgress<string>? progress, CancellationToken ct = default)
    {
        // Subject and from together give an OR query. With neither set, the query falls through to
        // a From search.
        SearchQuery query = subject && from ? SearchQuery.SubjectContains(text).Or(SearchQuery.FromContains(text))
            : subject ? SearchQuery.SubjectContains(text) : SearchQuery.FromContains(text);
        var hits = new List<SearchHit>();
        foreach (var account in accounts)
        {
            progress?.Report(Loc.T("im.prog.searchAccount", account.EmailAddress));
            try
            {
                using var client = await ConnectAsync(account, ct);
                var folders = await GetFoldersAsync(client, ct);
                // Walks every kind, so All Mail's Junk folder is searched too, and INBOX is
                // searched when there is no All folder.
                foreach (MailFolderKind kind in Enum.GetValues(typeof(MailFolderKind)))
                    foreach (var folder in folders.ForKind(kind))
                    {
                        // Read-only access is enough, since search and fetch change nothing.
                        await folder.OpenAsync(FolderAccess.ReadOnly, ct);
                        var uids = await folder.SearchAsync(query, ct);
                        foreach (var m in await FetchSummariesAsync(folder, uids, ct))
                            hits.Add(new SearchHit(account, kind, m));
                    }
                await client.DisconnectAsync(true, CancellationToken.None);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex) { progress?.Report(Loc.T("im.prog.searchFail", account.EmailAddress, ex.Message)); }
        }
        // Hits from all accounts and folders are merged and sorted newest first.
        return hits.OrderByDescending(h => h.Mail.Date).ToList();
    }
}
