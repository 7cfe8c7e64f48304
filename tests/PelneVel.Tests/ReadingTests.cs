/*
 * Tests reading mail: paging a large folder, opening a message, syncing the local cache against
 * the server, unread counts, and moving junk to trash. The UI tests seed alice's inbox and watch
 * the main window's view and private fields. The sync tests call ImapService.SyncFolderAsync with
 * a cache from MailCache, change the server behind its back through a raw IMAP client, and sync
 * again. Each later sync takes the cache returned by the one before.
 */
using System.IO;
using MailKit;
using MailKit.Search;
using MimeKit;
using PelneVel.Models;
using PelneVel.Services;
using static PelneVel.Tests.Harness;

namespace PelneVel.Tests;

public class ReadingTests
{
    [Fact]
    public async Task AFolderListsNewestFirstAndPagesInOlderMail()
    {
        var alice = Alice();
        await ResetAsync(alice);
        // Mail i is 100 - i minutes old, so Mail 60 is the newest and Mail 1 the oldest.
        await AppendAsync(alice, "INBOX", Enumerable.Range(1, 60).Select(i => Mail("bob@localhost", "Mail " + i, minutesAgo: 100 - i)).ToArray());
        RunForm(async form =>
        {
            await OpenFolder(form, 0, MailFolderKind.AllMail);
            // The first page holds 50 of the 60 mails, newest first, and more are flagged as
            // available.
            Assert.Equal(50, View(form).Count);
            Assert.Equal("Mail 60", View(form)[0].Subject);
            Assert.True(Field<bool>(form, "_moreAvailable"));
            // The folder label shows 60 unread inside its parentheses.
            Assert.Equal("60", Field<TreeView>(form, "treeAccounts").Nodes[0].Nodes[0].Text.Split('(', ')')[1]);
            await CallAsync(form, "LoadMoreAsync");
            await Until(() => View(form).Count == 60); // the list may have asked for the page itself
            Assert.Equal("Mail 1", View(form)[59].Subject);
            Assert.False(Field<bool>(form, "_moreAvailable"));
        }, alice);
    }

    [Fact]
    public async Task OpeningAMessageShowsItAndMarksItRead()
    {
        var alice = Alice();
        await ResetAsync(alice);
        await AppendAsync(alice, "INBOX", Mail("Bob <bob@localhost>", "With file", "Hello Alice", "notes.txt"));
        // A unique folder per run, so the saved attachment's path cannot clash with an earlier
        // run.
        string saveDir = Path.Combine(Path.GetTempPath(), "pv-save-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(saveDir);
        RunForm(async form =>
        {
            await OpenFolder(form, 0, MailFolderKind.AllMail);
            Select(form, 0);
            // Selecting opens the message in the background; the wait lasts until the message is
            // shown and its row is marked seen.
            await Until(() => Field<MimeMessage?>(form, "_openMessage") != null && View(form)[0].Seen);
            Assert.Contains("With file", Field<RichTextBox>(form, "txtHeaders").Text);
            Assert.Contains("bob@localhost", Field<RichTextBox>(form, "txtHeaders").Text);
            Assert.Equal("Hello Alice", Field<TextBox>(form, "txtBody").Text.Trim());
            Assert.Equal("notes.txt", Field<FlowLayoutPanel>(form, "flpAttachments").Controls[0].Text);
            var split = Field<SplitContainer>(form, "splitRight"); // at the default size the reading pane gets the larger part
            // The failure message reports both pane heights.
            Assert.True(split.Panel2.Height > split.Panel1.Height, $"list {split.Panel1.Height} px, reading pane {split.Panel2.Height} px");
            // With its only mail now read, the folder label shows no count.
            Assert.Equal(Loc.T("folder.allMail"), Field<TreeView>(form, "treeAccounts").Nodes[0].Nodes[0].Text);
            var parts = Field<MimeMessage>(form, "_openMessage").Attachments.OfType<MimePart>().ToList();
            // The attachments are saved straight into the given folder, and the status names the
            // written file.
            Call(form, "SaveAttachmentsTo", parts, saveDir);
            Assert.Equal("content of notes.txt", File.ReadAllText(Path.Combine(saveDir, "notes.txt")));
            Assert.Equal(Loc.T("att.saved", Path.Combine(saveDir, "notes.txt")), Status(form));
        }, alice);
        // The seen flag reached the server, not only the local view.
        Assert.True((await ListAsync(alice, "INBOX")).Single().Seen);
    }

    [Fact]
    public async Task SyncTrashesBlacklistedMailAndDropsWhatTheServerLost()
    {
        var alice = Alice();
        await ResetAsync(alice);
        await AppendAsync(alice, "INBOX", Mail("spam@example.com", "Blocked"), Mail("bob@localhost", "Kept"), Mail("bob@localhost", "Gone"));
        var blacklist = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "SPAM@example.com" };
        var progress = new List<string>();
        var cache = MailCache.Load(alice.Id, MailFolderKind.AllMail);
        var result = await ImapService.SyncFolderAsync(alice, MailFolderKind.AllMail, cache, ImapService.SyncMode.Refresh,
            blacklist, new SyncProgress(progress), null);
        Assert.Equal(new[] { "Gone", "Kept" }, result.Cache.View.Select(m => m.Subject).OrderBy(s => s));
        Assert.Equal("Blocked", (await ListAsync(alice, "Trash")).Single().Subject);
        Assert.Contains(Loc.T("im.prog.blHit", "alice@localhost", 1), progress);
        // Both remaining mails are unread; the trashed one does not count.
        Assert.Equal(2, result.Cache.UnreadCount);

        // Changes made on the server outside the program: Gone is expunged and Kept is flagged
        // seen.
        using (var client = await ImapAsync(alice))
        {
            var inbox = client.Inbox;
            await inbox.OpenAsync(FolderAccess.ReadWrite);
            var gone = (await inbox.SearchAsync(SearchQuery.SubjectContains("Gone"))).Single();
            await inbox.AddFlagsAsync(gone, MessageFlags.Deleted, true);
            await inbox.ExpungeAsync();
            var kept = (await inbox.SearchAsync(SearchQuery.SubjectContains("Kept"))).Single();
            await inbox.AddFlagsAsync(kept, MessageFlags.Seen, true);
        }
        result = await ImapService.SyncFolderAsync(alice, MailFolderKind.AllMail, result.Cache, ImapService.SyncMode.Refresh, blacklist, null, null);
        // The refresh drops the expunged mail and picks up the new seen flag.
        Assert.True(result.Cache.View.Single() is { Subject: "Kept", Seen: true });
        Assert.Equal(0, result.Cache.UnreadCount);

        // A changed UIDVALIDITY makes the cached mail meaningless: the folder starts over.
        result.Cache.Folders["INBOX"].UidValidity++;
        // A cached message the server never had, which the reset must drop along with everything
        // else.
        result.Cache.Messages.Add(new MailSummary { FolderPath = "INBOX", Uid = 999, Subject = "stale" });
        result = await ImapService.SyncFolderAsync(alice, MailFolderKind.AllMail, result.Cache, ImapService.SyncMode.Refresh, blacklist, null, null);
        Assert.Equal("Kept", result.Cache.View.Single().Subject);
    }

    [Fact]
    public async Task UnreadCountsComeOnePerKindAndAllMailTakesJunkAlong()
    {
        var alice = Alice();
        await ResetAsync(alice);
        await AppendAsync(alice, "INBOX", Mail("bob@localhost", "a"), Mail("bob@localhost", "b"));
        await AppendAsync(alice, "Junk", Mail("x@example.com", "junk"));
        await AppendAsync(alice, "Trash", Mail("bob@localhost", "old"));
        var counts = await ImapService.GetUnreadCountsAsync(alice);
        // One count per folder kind, in this order. All Mail counts the two inbox mails plus the
        // junk one.
        Assert.Equal(new[] { (MailFolderKind.AllMail, 3), (MailFolderKind.Sent, 0), (MailFolderKind.Archive, 0), (MailFolderKind.Trash, 1) },
            counts.ToArray());
        var cache = MailCache.Load(alice.Id, MailFolderKind.AllMail);
        var result = await ImapService.SyncFolderAsync(alice, MailFolderKind.AllMail, cache, ImapService.SyncMode.Refresh,
            new HashSet<string>(), null, null);
        // The All Mail view includes messages stored in Junk.
        Assert.Contains(result.Cache.View, m => m.FolderPath == "Junk");
        // One junk mail is moved, so Trash then holds it and the old mail.
        Assert.Equal(1, await ImapService.PurgeSpamToTrashAsync(alice));
        Assert.Equal(2, (await ListAsync(alice, "Trash")).Count);
    }
}

/// <summary>Collects progress texts as they are reported, with no thread hop.</summary>
internal sealed class SyncProgress : IProgress<string>
{
    private readonly List<string> _texts;
    public SyncProgress(List<string> texts) => _texts = texts;
    /// <summary>
    /// The lock keeps concurrent Report calls from adding to the list at the same time. The text is
    /// added on the calling thread.
    /// </summary>
    public void Report(string value) { lock (_texts) _texts.Add(value); }
}
