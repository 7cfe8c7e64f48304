/*
 * Tests mail search in two ways. Through the main form, the search window finds hits and opens
 * one. Through ImapService.SearchAsync, the subject and sender filters are exercised together with
 * an account that cannot log in. The search window's own checks for missing text, missing fields
 * and no accounts are driven by setting its fields and invoking its private SearchAsync.
 */
using MimeKit;
using PelneVel.Forms;
using PelneVel.Models;
using PelneVel.Services;
using static PelneVel.Tests.Harness;

namespace PelneVel.Tests;

public class SearchTests
{
    [Fact]
    public async Task ASearchFindsMailInSeveralFoldersAndOpensAHit()
    {
        var alice = Alice();
        await ResetAsync(alice);
        await AppendAsync(alice, "INBOX", Mail("bob@localhost", "Invoice March"), Mail("bob@localhost", "Lunch"));
        await AppendAsync(alice, "Trash", Mail("bob@localhost", "Old invoice", "Paid."));
        RunForm(async form =>
        {
            Field<ToolStripItem>(form, "tsbSearch").PerformClick();
            // The search window is not modal, so it is found among the open forms and disposed in
            // finally.
            var search = Application.OpenForms.OfType<SearchForm>().Single();
            try
            {
                Field<TextBox>(search, "_query").Text = "invoice";
                Field<Button>(search, "_search").PerformClick();
                // The lowercase query matches both invoice subjects, in two folders; Lunch does
                // not match.
                await Until(() => Field<Label>(search, "_status").Text == Loc.T("sf.st.results", 2));
                var results = Field<ListView>(search, "_results");
                // Column 4 of each result holds the folder path.
                Assert.Equal(new[] { "INBOX", "Trash" }, results.Items.Cast<ListViewItem>().Select(i => i.SubItems[4].Text).OrderBy(f => f));
                results.Items.Cast<ListViewItem>().Single(i => i.SubItems[4].Text == "Trash").Selected = true;
                // Simulates a double-click on the Trash hit, which opens it in the main window.
                Call(results, "OnDoubleClick", EventArgs.Empty);
                await Until(() => Field<MimeMessage?>(form, "_openMessage") != null);
                // The header's first line shows the subject followed by the search-result marker.
                Assert.Equal("Old invoice  " + Loc.T("hdr.searchResult"), Field<RichTextBox>(form, "txtHeaders").Lines[0]);
                Assert.Equal("Paid.", Field<TextBox>(form, "txtBody").Text.Trim());
            }
            finally { search.Dispose(); }
        }, alice);
    }

    [Fact]
    public async Task SearchTakesTheTickedFieldsAndGoesOnPastAFailingAccount()
    {
        var alice = Alice();
        await ResetAsync(alice);
        await AppendAsync(alice, "INBOX", Mail("news@example.com", "Weekly digest"), Mail("bob@localhost", "About the news"));
        var broken = Bob();
        broken.Password = "wrong";
        List<string> Subjects(List<ImapService.SearchHit> hits) => hits.Select(h => h.Mail.Subject).OrderBy(s => s).ToList();

        Assert.Equal(new[] { "About the news" }, Subjects(await ImapService.SearchAsync(new[] { alice }, "news", true, false, null)));
        Assert.Equal(new[] { "Weekly digest" }, Subjects(await ImapService.SearchAsync(new[] { alice }, "news", false, true, null)));
        var progress = new List<string>();
        // The account with the wrong password comes first. Its failure is reported through
        // progress and the search still covers alice.
        var hits = await ImapService.SearchAsync(new[] { broken, alice }, "news", true, true, new SyncProgress(progress));
        Assert.Equal(new[] { "About the news", "Weekly digest" }, Subjects(hits));
        Assert.Contains(Loc.T("im.prog.searchFail", "bob@localhost", "Authentication failed."), progress);

        RunOnUi(() => new SearchForm(new List<EmailAccount>(), _ => { }), async search =>
        {
            var status = Field<Label>(search, "_status");
            await CallAsync(search, "SearchAsync");
            // The checks run in order: empty text, then no field ticked, then no accounts.
            Assert.Equal(Loc.T("sf.st.enterText"), status.Text);
            Field<TextBox>(search, "_query").Text = "news";
            Field<CheckBox>(search, "_bySubject").Checked = Field<CheckBox>(search, "_byFrom").Checked = false;
            await CallAsync(search, "SearchAsync");
            Assert.Equal(Loc.T("sf.st.pickField"), status.Text);
            Field<CheckBox>(search, "_byFrom").Checked = true;
            await CallAsync(search, "SearchAsync");
            Assert.Equal(Loc.T("sf.st.noAccounts"), status.Text);
        });
    }
}
