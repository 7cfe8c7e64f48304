/*
 * Checks what the main form shows at start-up and the persistence helpers it relies on, each test
 * beginning with FreshAppData so files left by one test cannot leak into the next. The form tests
 * save accounts first, then let RunForm open the form and read its account tree and status text by
 * field name. The other tests call AccountStore, MailCache, ProviderDefaults and Loc directly.
 */
using System.IO;
using PelneVel.Models;
using PelneVel.Services;
using static PelneVel.Tests.Harness;

namespace PelneVel.Tests;

public class StartTests
{
    [Fact]
    public void StartShowsSavedAccountsWithTheirFourFolders()
    {
        FreshAppData();
        // Saved before RunForm so the form's start-up load finds both accounts.
        AccountStore.Save(new List<EmailAccount> { Alice(), Bob() });
        RunForm(async form =>
        {
            var tree = Field<TreeView>(form, "treeAccounts");
            Assert.Equal(2, tree.Nodes.Count);
            Assert.StartsWith("alice <alice@localhost>", tree.Nodes[0].Text);
            // Folder order is checked through each node's FolderRef tag rather than its text, so
            // it holds in any display language.
            Assert.Equal(new[] { MailFolderKind.AllMail, MailFolderKind.Sent, MailFolderKind.Archive, MailFolderKind.Trash },
                tree.Nodes[1].Nodes.Cast<TreeNode>().Select(n => ((Form1.FolderRef)n.Tag).Kind).ToArray());
            Assert.StartsWith(Loc.T("folder.sent"), tree.Nodes[1].Nodes[1].Text);
            Assert.Equal(Loc.T("status.accountsLoaded", 2), Status(form));
            await Task.CompletedTask;
        });
    }

    [Fact]
    public void StartWithoutAccountsSaysSo()
    {
        FreshAppData();
        RunForm(async form =>
        {
            Assert.Empty(Field<TreeView>(form, "treeAccounts").Nodes);
            Assert.Equal(Loc.T("status.noAccounts"), Status(form));
            await Task.CompletedTask;
        });
    }

    [Fact]
    public void AccountStoreKeepsPasswordsOutOfTheFileAndReadsThemBack()
    {
        string dir = FreshAppData();
        AccountStore.Save(new List<EmailAccount> { Alice() });
        // The plain password must be absent from accounts.json, yet Load still has to return it.
        Assert.DoesNotContain("alice123", File.ReadAllText(Path.Combine(dir, "PelneVel", "accounts.json")));
        Assert.Equal("alice123", AccountStore.Load().Single().Password);
    }

    [Fact]
    public void MailCacheRoundTripsAndDropsOtherSchemasAndBrokenFiles()
    {
        string dir = FreshAppData();
        var cache = MailCache.Load("acc", MailFolderKind.Sent);
        cache.UnreadCount = 3;
        cache.Messages.Add(new MailSummary { FolderPath = "Sent", Uid = 7, Subject = "s" });
        MailCache.Save(cache);
        MailCache.Save(cache); // a second save replaces the file
        var loaded = MailCache.Load("acc", MailFolderKind.Sent);
        Assert.Equal(3, loaded.UnreadCount);
        Assert.Equal(7u, loaded.View.Single().Uid);

        string file = Path.Combine(dir, "PelneVel", "cache", "acc", "Sent.json");
        // Changing SchemaVersion from 2 to 1 shows that a cache written under another schema loads
        // empty instead of being read.
        File.WriteAllText(file, File.ReadAllText(file).Replace("\"SchemaVersion\":2", "\"SchemaVersion\":1"));
        Assert.Empty(MailCache.Load("acc", MailFolderKind.Sent).Messages);
        // Unparseable JSON must also give an empty cache rather than an exception.
        File.WriteAllText(file, "{ not json");
        Assert.Empty(MailCache.Load("acc", MailFolderKind.Sent).Messages);

        MailCache.DeleteForAccount("acc");
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void ProviderDefaultsFollowTheDomain()
    {
        // The quoted local part holds its own @ and the domain is mixed case, yet Gmail is still
        // matched.
        Assert.Equal("imap.gmail.com", ProviderDefaults.ForEmail("\"a@b\"@Gmail.com")!.Host);
        Assert.Null(ProviderDefaults.ForEmail("someone@unknown.example"));
        Assert.Null(ProviderDefaults.ForEmail("nobody@"));
        // The settings are compared by value as host, port and a flag, which is true here only for
        // port 465.
        Assert.Equal(new ProviderDefaults.SmtpSettings("smtp.office365.com", 587, false), ProviderDefaults.SmtpForEmail("x@hotmail.com"));
        Assert.Equal(new ProviderDefaults.SmtpSettings("smtp.mail.yahoo.com", 465, true), ProviderDefaults.SmtpForEmail("x@yahoo.com"));
        Assert.Equal(new ProviderDefaults.SmtpSettings("smtp.gmail.com", 587, false), ProviderDefaults.SmtpForEmail("x@gmail.com"));
    }

    [Fact]
    public void LanguageChoiceIsSavedAndLookupsFallBack()
    {
        string dir = FreshAppData();
        // The finally block restores Turkish so later tests start from the same language.
        try
        {
            Loc.Save(AppLang.En);
            Assert.Equal("Search", Loc.T("act.search"));
            Loc.Save(AppLang.Tr);
            // An uppercase code followed by CRLF must still load as English.
            File.WriteAllText(Path.Combine(dir, "PelneVel", "lang.txt"), "EN\r\n");
            Loc.Load();
            Assert.Equal(AppLang.En, Loc.Lang);
            // An unknown key comes back unchanged as its own text.
            Assert.Equal("no.such.key", Loc.T("no.such.key"));
            Assert.Equal("12 emails (+3)", Loc.T("st.countPlus", 12, 3));
        }
        finally { Loc.Save(AppLang.Tr); }
    }
}
