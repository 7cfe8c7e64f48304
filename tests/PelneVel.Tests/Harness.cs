using System.IO;
using System.Reflection;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using PelneVel.Models;

// The tests share the stub server's mailboxes and the process environment.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelneVel.Tests;

/// <summary>
/// Test helpers: a private %AppData% per test, the stub mail server's mailboxes (stubs/mailserver),
/// and Form1 run on its own UI thread.
/// </summary>
internal static class Harness
{
    static Harness()
    {
        // The start-up update check must not leave this machine.
        Environment.SetEnvironmentVariable("PELNEVEL_UPDATE_URL", "http://127.0.0.1:9/update.json");
    }

    public static EmailAccount Alice() => Account("alice");
    public static EmailAccount Bob() => Account("bob");

    private static EmailAccount Account(string name) => new()
    {
        DisplayName = name, EmailAddress = name + "@localhost", ImapHost = "localhost", ImapPort = 1993, ImapUseSsl = true,
        SmtpHost = "localhost", SmtpPort = 1465, SmtpUseSsl = true, Username = name + "@localhost", Password = name + "123",
    };

    /// <summary>An empty settings folder for this test (Mono takes %AppData% from XDG_CONFIG_HOME).</summary>
    public static string FreshAppData()
    {
        string dir = Path.Combine(Path.GetTempPath(), "pv-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        return dir;
    }

    public static async Task<ImapClient> ImapAsync(EmailAccount a)
    {
        var client = new ImapClient();
        await client.ConnectAsync("localhost", 1993, SecureSocketOptions.SslOnConnect);
        await client.AuthenticateAsync(a.Username, a.Password);
        return client;
    }

    /// <summary>Empties every folder of the accounts, and a private settings folder.</summary>
    public static async Task ResetAsync(params EmailAccount[] accounts)
    {
        FreshAppData();
        foreach (var a in accounts)
        {
            using var client = await ImapAsync(a);
            foreach (var folder in await client.GetFoldersAsync(client.PersonalNamespaces[0]))
            {
                await folder.OpenAsync(FolderAccess.ReadWrite);
                if (folder.Count == 0) continue;
                await folder.AddFlagsAsync(await folder.SearchAsync(SearchQuery.All), MessageFlags.Deleted, true);
                await folder.ExpungeAsync();
            }
        }
    }

    public static MimeMessage Mail(string from, string subject, string text = "text", string? attachment = null, int minutesAgo = 0)
    {
        var builder = new BodyBuilder { TextBody = text };
        if (attachment != null) builder.Attachments.Add(attachment, System.Text.Encoding.UTF8.GetBytes("content of " + attachment));
        var m = new MimeMessage { Subject = subject, Body = builder.ToMessageBody(), Date = DateTimeOffset.Now.AddMinutes(-minutesAgo) };
        m.From.Add(MailboxAddress.Parse(from));
        m.To.Add(MailboxAddress.Parse("alice@localhost"));
        return m;
    }

    public static async Task AppendAsync(EmailAccount a, string folder, params MimeMessage[] messages)
    {
        using var client = await ImapAsync(a);
        var f = await client.GetFolderAsync(folder);
        foreach (var m in messages) await f.AppendAsync(m);
    }

    /// <summary>The folder's messages as (subject, seen), oldest first.</summary>
    public static async Task<List<(string Subject, bool Seen)>> ListAsync(EmailAccount a, string folder)
    {
        using var client = await ImapAsync(a);
        var f = await client.GetFolderAsync(folder);
        await f.OpenAsync(FolderAccess.ReadOnly);
        if (f.Count == 0) return new();
        var items = await f.FetchAsync(0, -1, MessageSummaryItems.Envelope | MessageSummaryItems.Flags);
        return items.Select(s => (s.Envelope.Subject, s.Flags!.Value.HasFlag(MessageFlags.Seen))).ToList();
    }

    public static async Task<IList<UniqueId>> UidsAsync(EmailAccount a, string folder)
    {
        using var client = await ImapAsync(a);
        var f = await client.GetFolderAsync(folder);
        await f.OpenAsync(FolderAccess.ReadOnly);
        return await f.SearchAsync(SearchQuery.All);
    }

    public static async Task<MimeMessage> OnlyMessageAsync(EmailAccount a, string folder)
    {
        using var client = await ImapAsync(a);
        var f = await client.GetFolderAsync(folder);
        await f.OpenAsync(FolderAccess.ReadOnly);
        Assert.Equal(1, f.Count);
        return await f.GetMessageAsync(0);
    }

    /// <summary>
    /// Runs the body on a UI thread with Form1 shown; accounts given are added the way the add
    /// button does, after start-up, so the start-up spam purge leaves the test's Junk alone.
    /// </summary>
    public static void RunForm(Func<Form1, Task> body, params EmailAccount[] accounts) =>
        RunOnUi(() => new Form1(), async form =>
        {
            var list = Field<List<EmailAccount>>(form, "_accounts");
            list.AddRange(accounts);
            Call(form, "RebuildTree");
            await body(form);
        });

    // Mono's WinForms marshals awaits back to the first UI thread it saw, so every form of the
    // test run lives on this one thread.
    private static readonly Lazy<Control> Ui = new(() =>
    {
        Control? invoker = null;
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            invoker = new Control();
            invoker.CreateControl();
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return invoker!;
    });

    public static void RunOnUi<T>(Func<T> create, Func<T, Task> body) where T : Form
    {
        var done = new TaskCompletionSource<bool>();
        Ui.Value.BeginInvoke(new Action(async () =>
        {
            T? form = null;
            try
            {
                form = create();
                form.Show();
                await body(form);
                done.SetResult(true);
            }
            catch (Exception ex) { done.SetException(ex); }
            finally { form?.Dispose(); }
        }));
        if (!((IAsyncResult)done.Task).AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(3))) throw new TimeoutException("UI test did not end");
        done.Task.GetAwaiter().GetResult();
    }

    public static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(o)!;

    public static object? Call(object o, string name, params object[] args) =>
        o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)!
            .Invoke(o, args);

    public static Task CallAsync(object o, string name, params object[] args) => (Task)Call(o, name, args)!;

    public static async Task Until(Func<bool> condition, int seconds = 30)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("condition not met; open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().FullName + "/" + f.Visible + "/" + f.Text)));
            await Task.Delay(100);
        }
    }

    /// <summary>Acts on the next modal window of the given type as soon as it opens.</summary>
    public static void OnModal(string typeName, Action<Form> act)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (_, __) =>
        {
            var f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == typeName && x.Visible);
            if (f == null) return;
            timer.Stop();
            timer.Dispose();
            act(f);
        };
        timer.Start();
    }

    /// <summary>Answers the next message box.</summary>
    public static void Answer(DialogResult result) => OnModal("MessageBoxForm", f => f.DialogResult = result);

    /// <summary>Selects the account's folder in the tree and waits for its load to end.</summary>
    public static async Task OpenFolder(Form1 form, int account, MailFolderKind kind)
    {
        var tree = Field<TreeView>(form, "treeAccounts");
        var node = tree.Nodes[account].Nodes[(int)kind];
        if (tree.SelectedNode == node) await CallAsync(form, "LoadFolderAsync", node.Tag);
        else tree.SelectedNode = node;
        await Until(() => !Field<FolderSpinner>(form, "_folderSpinner").Running);
    }

    public static List<MailSummary> View(Form1 form) => Field<List<MailSummary>>(form, "_view");

    public static string Status(Form1 form) => Field<ToolStripStatusLabel>(form, "lblStatus").Text;

    public static int IndexOf(Form1 form, string subject) => View(form).FindIndex(m => m.Subject == subject);

    public static void Tick(Form1 form, params string[] subjects)
    {
        foreach (var s in subjects) Call(form, "ToggleTick", IndexOf(form, s));
    }

    /// <summary>Clicks a toolbar button or menu item and waits for the status line to read the text.</summary>
    public static async Task ClickAndWait(Form1 form, string item, string status)
    {
        Field<ToolStripItem>(form, item).PerformClick();
        try { await Until(() => Status(form) == status); }
        catch (TimeoutException ex) { throw new TimeoutException("status: " + Status(form) + "; view: " + string.Join(",", View(form).Select(m => m.Subject)) + "; " + ex.Message); }
    }

    public static void Select(Form1 form, int index)
    {
        var list = Field<ListView>(form, "lvMessages");
        list.SelectedIndices.Clear();
        list.SelectedIndices.Add(index);
    }
}
