/*
 * Drives the account dialog and the main window's account buttons through their controls, then
 * checks what ended up in the account, cache and blacklist stores. Each test starts from fresh app
 * data or a reset server and fills fields looked up by their field names. Saving is triggered
 * either by clicking or by invoking the private SaveAsync. Modal dialogs and confirmation prompts
 * are answered by handlers set up before the click that raises them, and the stores are read back
 * after the UI run ends.
 */
using System.IO;
using PelneVel.Forms;
using PelneVel.Models;
using PelneVel.Services;
using static PelneVel.Tests.Harness;

namespace PelneVel.Tests;

public class AccountDialogTests
{
    /// <summary>
    /// Sets Text through the Control base type, so one helper serves text boxes and any other
    /// control named by the field.
    /// </summary>
    private static void Type(Form form, string field, string text) => Field<Control>(form, field).Text = text;

    private static string DialogStatus(Form form) => Field<Label>(form, "_status").Text;

    [Fact]
    public async Task AnAccountAddedThroughTheDialogIsSavedAndShown()
    {
        await ResetAsync(Alice());
        RunForm(async form =>
        {
            // The handler is registered before the toolbar click below, because the dialog opens
            // during that click. The tree assertion right after the click expects the dialog to
            // have saved by then.
            OnModal("AddAccountForm", dlg =>
            {
                Type(dlg, "_email", "alice@localhost");
                Type(dlg, "_password", "alice123");
                Type(dlg, "_imapHost", "localhost");
                Field<NumericUpDown>(dlg, "_imapPort").Value = 1143;
                Field<CheckBox>(dlg, "_imapSsl").Checked = false;
                Type(dlg, "_smtpHost", "localhost");
                Field<Button>(dlg, "_save").PerformClick();
            });
            Field<ToolStripItem>(form, "tsbAddAccount").PerformClick();
            // The node label is compared exactly, the two trailing spaces included.
            Assert.Equal("alice@localhost  ", Field<TreeView>(form, "treeAccounts").Nodes[0].Text);
            await Task.CompletedTask;
        });
        var saved = AccountStore.Load().Single();
        // Port and SSL set by hand in the dialog must be stored as entered, next to the typed
        // credentials.
        Assert.Equal(("alice@localhost", "alice123", 1143, false), (saved.Username, saved.Password, saved.ImapPort, saved.ImapUseSsl));
    }

    [Fact]
    public void EditingKeepsTheIdAndABlankPasswordKeepsTheStoredOne()
    {
        FreshAppData();
        var alice = Alice();
        EmailAccount? edited = null;
        RunOnUi(() => new AddAccountForm(alice), async dlg =>
        {
            // An existing account opens with an empty password box. Leaving it empty must keep the
            // stored password, which the final assertion checks.
            Assert.Equal("", Field<TextBox>(dlg, "_password").Text);
            Type(dlg, "_displayName", "Alice A.");
            await CallAsync(dlg, "SaveAsync");
            edited = dlg.Account;
        });
        Assert.Equal((alice.Id, "alice123", "Alice A.", 1993), (edited!.Id, edited.Password, edited.DisplayName, edited.ImapPort));
        // The dialog yields a new account object carrying the same Id, not the instance it was
        // given.
        Assert.NotSame(alice, edited);
    }

    [Fact]
    public void TheDialogFillsKnownProvidersAndRefusesWhatCannotWork()
    {
        FreshAppData();
        RunOnUi(() => new AddAccountForm(null), async dlg =>
        {
            Type(dlg, "_email", "nobody");
            await CallAsync(dlg, "SaveAsync");
            Assert.Equal(Loc.T("aa.err.email"), DialogStatus(dlg));

            Type(dlg, "_email", "someone@gmail.com");
            Assert.Equal(("imap.gmail.com", "smtp.gmail.com", 587m), (Field<TextBox>(dlg, "_imapHost").Text,
                Field<TextBox>(dlg, "_smtpHost").Text, Field<NumericUpDown>(dlg, "_smtpPort").Value));
            Assert.Equal(Loc.T("aa.hint.autofill", "imap.gmail.com"), Field<Label>(dlg, "_hint").Text);
            await CallAsync(dlg, "SaveAsync");
            Assert.Equal(Loc.T("aa.err.password"), DialogStatus(dlg));

            // The Gmail autofill above left an IMAP host in place. Clearing it first leaves the
            // unknown domain with no host, so saving reaches the IMAP error.
            Type(dlg, "_imapHost", "");
            Type(dlg, "_email", "someone@unknown.example");
            Type(dlg, "_password", "x");
            Assert.Equal(Loc.T("aa.hint.unknownProvider"), Field<Label>(dlg, "_hint").Text);
            await CallAsync(dlg, "SaveAsync");
            Assert.Equal(Loc.T("aa.err.imapNotFound"), DialogStatus(dlg));
            // Every refused save leaves Account null.
            Assert.Null(dlg.Account);
        });
    }

    [Fact]
    public void RemovingAnAccountLeavesNoCacheOrBlacklistBehind()
    {
        string dir = FreshAppData();
        var alice = Alice();
        AccountStore.Save(new List<EmailAccount> { alice });
        // Saving a loaded cache puts a cache directory for the account on disk, which the removal
        // must then delete.
        MailCache.Save(MailCache.Load(alice.Id, MailFolderKind.Sent));
        BlacklistStore.Add(alice.Id, "x@example.com");
        RunOnUi(() => new Form1(), async form =>
        {
            Field<TreeView>(form, "treeAccounts").SelectedNode = Field<TreeView>(form, "treeAccounts").Nodes[0];
            // The Yes is queued before the click that asks for confirmation.
            Answer(DialogResult.Yes);
            Field<ToolStripItem>(form, "tsbRemoveAccount").PerformClick();
            Assert.Empty(Field<TreeView>(form, "treeAccounts").Nodes);
            await Task.CompletedTask;
        });
        Assert.Empty(AccountStore.Load());
        Assert.False(Directory.Exists(Path.Combine(dir, "PelneVel", "cache", alice.Id)));
        Assert.Empty(BlacklistStore.Load(alice.Id));
    }
}
