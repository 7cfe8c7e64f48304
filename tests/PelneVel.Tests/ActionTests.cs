/*
 * Exercises the mail actions (mark read, archive, trash, delete, blacklist, not-spam) both through
 * the main window and through ImapService directly, then checks the folders on the test server. A
 * typical test seeds alice's inbox, opens the All Mail view, ticks or selects messages by subject,
 * and queues the answer to the confirmation prompt. It then clicks a toolbar or menu item and
 * waits for the status text reporting the result. The expected status strings use the same Loc
 * keys and counts as the program, so they also pin how many messages each action touched.
 */
using MailKit;
using PelneVel.Forms;
using PelneVel.Models;
using PelneVel.Services;
using static PelneVel.Tests.Harness;

namespace PelneVel.Tests;

public class ActionTests
{
    /// <summary>
    /// Resets the server mailbox and appends the mails aged 10, 9, 8 and so on minutes, so later
    /// entries are newer; with four mails, D is the newest.
    /// </summary>
    private static async Task<EmailAccount> AliceWithInboxAsync(params (string From, string Subject)[] mails)
    {
        var alice = Alice();
        await ResetAsync(alice);
        await AppendAsync(alice, "INBOX", mails.Select((m, i) => Mail(m.From, m.Subject, minutesAgo: 10 - i)).ToArray());
        return alice;
    }

    /// <summary>
    /// Sorts the subjects so comparisons do not depend on the order the server lists messages in.
    /// </summary>
    private static List<string> Subjects(List<(string Subject, bool Seen)> list) => list.Select(m => m.Subject).OrderBy(s => s).ToList();

    [Fact]
    public async Task BulkMarkReadArchiveTrashAndDeleteReachTheServer()
    {
        var alice = await AliceWithInboxAsync(("bob@localhost", "A"), ("bob@localhost", "B"), ("bob@localhost", "C"), ("bob@localhost", "D"));
        RunForm(async form =>
        {
            await OpenFolder(form, 0, MailFolderKind.AllMail);
            Tick(form, "A", "B");
            await ClickAndWait(form, "tsbBulkMarkRead", Loc.T("im.res.marked", 2, Loc.T("im.res.markedRead")));
            // Takes the unread count from between the first pair of parentheses in the folder
            // label; a label ending in (2) yields "2", which is four unread minus the two just
            // marked.
            Assert.Equal("2", Field<TreeView>(form, "treeAccounts").Nodes[0].Nodes[0].Text.Split('(', ')')[1]);

            Tick(form, "A");
            // Each destructive action asks first, so its Yes is queued before the click.
            Answer(DialogResult.Yes);
            await ClickAndWait(form, "tsbBulkArchive", Loc.T("im.res.archived", 1));
            Tick(form, "B");
            Answer(DialogResult.Yes);
            await ClickAndWait(form, "tsbBulkTrash", Loc.T("im.res.trashed", 1));
            Tick(form, "C");
            Answer(DialogResult.Yes);
            await ClickAndWait(form, "tsbBulkDelete", Loc.T("im.res.deleted", 1));
            Assert.Equal(new[] { "D" }, View(form).Select(m => m.Subject));
            // The saved cache must agree with the list on screen.
            Assert.Equal(new[] { "D" }, MailCache.Load(alice.Id, MailFolderKind.AllMail).View.Select(m => m.Subject));
        }, alice);
        // A was marked read before it was archived, so it arrives in Archive as seen.
        Assert.Equal(new[] { ("A", true) }, await ListAsync(alice, "Archive"));
        Assert.Equal(new[] { ("B", true) }, await ListAsync(alice, "Trash"));
        // D is the top message after the delete, so it is opened and read.
        Assert.Equal(new[] { ("D", true) }, await ListAsync(alice, "INBOX"));
    }

    [Fact]
    public async Task TheSelectedMessageIsArchivedTrashedOrDeletedAfterAsking()
    {
        var alice = await AliceWithInboxAsync(("bob@localhost", "A"), ("bob@localhost", "B"), ("bob@localhost", "C"));
        RunForm(async form =>
        {
            await OpenFolder(form, 0, MailFolderKind.AllMail);
            Select(form, IndexOf(form, "A"));
            Answer(DialogResult.Yes);
            await ClickAndWait(form, "tsbDetailArchive", Loc.T("im.archived"));
            Select(form, IndexOf(form, "B"));
            // Answering No must change nothing: the two messages left after archiving A are still
            // listed.
            Answer(DialogResult.No);
            Field<ToolStripItem>(form, "miTrash").PerformClick();
            Assert.Equal(2, View(form).Count);
            Answer(DialogResult.Yes);
            await ClickAndWait(form, "miTrash", Loc.T("im.trashed"));
            Select(form, IndexOf(form, "C"));
            Answer(DialogResult.Yes);
            await ClickAndWait(form, "tsbDetailDelete", Loc.T("im.res.deleted", 1));
        }, alice);
        Assert.Equal(new[] { "A" }, Subjects(await ListAsync(alice, "Archive")));
        Assert.Equal(new[] { "B" }, Subjects(await ListAsync(alice, "Trash")));
        Assert.Empty(await ListAsync(alice, "INBOX"));
    }

    [Fact]
    public async Task BlacklistingOneSenderTrashesAllTheirMailAndUnblacklistingForgetsThem()
    {
        var alice = await AliceWithInboxAsync(("spam@example.com", "S1"), ("spam@example.com", "S2"), ("bob@localhost", "Keep"));
        RunForm(async form =>
        {
            await OpenFolder(form, 0, MailFolderKind.AllMail);
            // Selecting one of the sender's two mails is enough; the expected status counts both
            // as trashed.
            Select(form, IndexOf(form, "S2"));
            Answer(DialogResult.Yes);
            await ClickAndWait(form, "miBlacklist", Loc.T("st.blSelResolved", "spam@example.com", 2));
            Assert.Contains("spam@example.com", BlacklistStore.Load(alice.Id));
            Assert.Equal(new[] { "Keep" }, View(form).Select(m => m.Subject));

            // Added straight to the store so that the next detail click finds bob already listed
            // and removes him instead.
            BlacklistStore.Add(alice.Id, "bob@localhost");
            await OpenFolder(form, 0, MailFolderKind.AllMail);
            Select(form, 0);
            await ClickAndWait(form, "tsbDetailBlacklist", Loc.T("st.removedFromBlacklist", "bob@localhost"));
            // Once the toggle has removed bob, unblacklisting the same sender reports that he is
            // not listed.
            await ClickAndWait(form, "miUnblacklist", Loc.T("st.notInBlacklist"));
        }, alice);
        // Keep stays in the inbox because bob was removed, while both spam mails sit in Trash.
        Assert.Equal(new[] { "S1", "S2" }, Subjects(await ListAsync(alice, "Trash")));
        Assert.Equal(new[] { "spam@example.com" }, BlacklistStore.Load(alice.Id));
    }

    [Fact]
    public async Task BulkBlacklistTrashesTheTickedMailAndTheSendersOtherMail()
    {
        var alice = await AliceWithInboxAsync(("x@example.com", "X old"), ("x@example.com", "X"), ("y@example.com", "Y"), ("bob@localhost", "Keep"));
        RunForm(async form =>
        {
            await OpenFolder(form, 0, MailFolderKind.AllMail);
            Tick(form, "X", "Y");
            Answer(DialogResult.Yes);
            // Expected: two senders blacklisted, the two ticked mails trashed, plus one more from
            // x, the untickeded "X old".
            await ClickAndWait(form, "tsbBulkBlacklist",
                Loc.T("st.blManyResolved", 2, Loc.T("im.res.trashed", 2) + Loc.T("st.blManyExtra", 1)));
            Assert.Equal(new[] { "Keep" }, View(form).Select(m => m.Subject));
        }, alice);
        Assert.Equal(new[] { "X", "X old", "Y" }, Subjects(await ListAsync(alice, "Trash")));
        Assert.Equal(new[] { "x@example.com", "y@example.com" }, BlacklistStore.Load(alice.Id).OrderBy(a => a));
    }

    [Fact]
    public async Task NotSpamMovesTheSendersJunkToTheInbox()
    {
        var alice = await AliceWithInboxAsync(("bob@localhost", "Inbox mail"));
        await AppendAsync(alice, "Junk", Mail("friend@example.com", "J1"), Mail("friend@example.com", "J2"), Mail("ads@example.com", "Ad"));
        RunForm(async form =>
        {
            await OpenFolder(form, 0, MailFolderKind.AllMail);
            Select(form, IndexOf(form, "J1"));
            var menu = Field<ContextMenuStrip>(form, "cmsMessage");
            // The Opening handler is invoked directly so that the menu works out which items apply
            // to the selected junk message.
            Call(form, "cmsMessage_Opening", menu, new System.ComponentModel.CancelEventArgs());
            Assert.True(Field<ToolStripMenuItem>(form, "miNotSpam").Available);
            Answer(DialogResult.Yes);
            // Both of friend's junk mails move; the ad from another sender stays in Junk.
            await ClickAndWait(form, "miNotSpam", Loc.T("st.spamMovedInbox", 2));
        }, alice);
        Assert.Equal(new[] { "Inbox mail", "J1", "J2" }, Subjects(await ListAsync(alice, "INBOX")));
        Assert.Equal(new[] { "Ad" }, Subjects(await ListAsync(alice, "Junk")));
    }

    [Fact]
    public void TheBlacklistManagerRemovesTheSelectedAddresses()
    {
        var alice = Alice();
        FreshAppData();
        BlacklistStore.Add(alice.Id, "a@example.com");
        BlacklistStore.Add(alice.Id, "b@example.com");
        RunOnUi(() => new BlacklistForm(alice.Id, alice.EmailAddress), async form =>
        {
            var list = form.Controls.OfType<ListView>().Single();
            list.Items[0].Selected = true;
            form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>()
                .Single(b => b.Text == Loc.T("act.unblacklistSel")).PerformClick();
            Assert.Equal(new[] { "b@example.com" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Contains(form.Controls.OfType<Label>(), l => l.Text == Loc.T("bl.count", 1));
            await Task.CompletedTask;
        });
        Assert.Equal(new[] { "b@example.com" }, BlacklistStore.Load(alice.Id));
    }

    [Fact]
    public async Task ActionResultsSayWhyNothingChanged()
    {
        var alice = await AliceWithInboxAsync(("bob@localhost", "In inbox"));
        await AppendAsync(alice, "Trash", Mail("bob@localhost", "In trash"));
        await AppendAsync(alice, "Archive", Mail("bob@localhost", "Archived"));
        var inbox = (await UidsAsync(alice, "INBOX")).Single();
        var trash = (await UidsAsync(alice, "Trash")).Single();
        var archived = (await UidsAsync(alice, "Archive")).Single();
        // A UID 100 past the only inbox message, which the server does not have.
        var missing = new UniqueId(inbox.Id + 100);

        // Direct calls: each single-message action reports in its message why nothing changed.
        Assert.Equal(Loc.T("im.msgAlreadyTrash"), (await ImapService.MoveToTrashAsync(alice, "Trash", trash)).Message);
        Assert.Equal(Loc.T("im.msgNotOnServer"), (await ImapService.MoveToTrashAsync(alice, "INBOX", missing)).Message);
        Assert.Equal(Loc.T("im.msgAlreadyArchived"), (await ImapService.ArchiveAsync(alice, "Archive", archived, "")).Message);
        var result = await ImapService.MoveManyToTrashAsync(alice, new[]
        {
            new ImapService.MailRef("INBOX", inbox, ""), new ImapService.MailRef("Trash", trash, ""), new ImapService.MailRef("INBOX", missing, ""),
        }, null);
        // The batch message joins one part per outcome, each with its count. Changed is true
        // because one mail did move.
        Assert.Equal(new ImapService.MailActionResult(true, Loc.T("im.res.trashed", 1) + Loc.T("im.res.inTrash", 1) + Loc.T("im.res.notFound", 1)), result);
        // A batch in which nothing is found reports Changed as false.
        Assert.False((await ImapService.MoveManyToTrashAsync(alice, new[] { new ImapService.MailRef("INBOX", missing, "") }, null)).Changed);
    }
}
