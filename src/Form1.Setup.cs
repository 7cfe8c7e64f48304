/*
 * Holds the main window's fields, its construction, the tray behaviour and shared helpers used by
 * the other partial parts. The constructor builds the controls, applies the localized texts, adds
 * the language menu and creates the tray icon. Load then reads the accounts, builds the tree and
 * starts the background work. Closing by the user only hides the window to the tray; _exiting or a
 * non-user close reason lets it really close. Selection helpers decide which mails the bulk and
 * detail buttons act on: the ticked ones first, otherwise the single selected row.
 */
using System.Runtime.InteropServices;
using PelneVel.Models;
using PelneVel.Services;
using MimeKit;

namespace PelneVel;

public partial class Form1 : Form
{
    // ---- controls created by InitializeComponent ----
    private System.ComponentModel.IContainer? components;
    private ToolStrip toolStrip;
    private ToolStripButton tsbAddAccount;
    private ToolStripButton tsbRemoveAccount;
    private ToolStripSeparator tsSep1;
    private ToolStripButton tsbRefresh;
    private ToolStripSeparator tsSep2;
    private ToolStripButton tsbBlacklist;
    private ToolStripSeparator tsSep3;
    private ToolStripButton tsbCompose;
    private ToolStripSeparator tsSep4;
    private ToolStripButton tsbSearch;
    private SplitContainer splitMain;
    private TreeView treeAccounts;
    private ContextMenuStrip cmsAccount;
    private ToolStripMenuItem miEditAccount;
    private ToolStripMenuItem miRemoveAccount;
    private Panel pnlAdLeft;
    private Microsoft.Web.WebView2.WinForms.WebView2 webAdLeft;
    private Panel pnlRight;
    private SplitContainer splitRight;
    private ListView lvMessages;
    private ColumnHeader chAttachment;
    private ColumnHeader chFrom;
    private ColumnHeader chSubject;
    private ColumnHeader chDate;
    private ColumnHeader chFolder;
    private ContextMenuStrip cmsMessage;
    private ToolStripMenuItem miArchive;
    private ToolStripMenuItem miTrash;
    private ToolStripMenuItem miNotSpam;
    private ToolStripMenuItem miBlacklist;
    private ToolStripMenuItem miUnblacklist;
    private ToolStripSeparator miSepCtx;
    private ToolStripMenuItem miDelete;
    private DarkTabControl tabBody;
    private TabPage tabText;
    private TextBox txtBody;
    private TabPage tabHtml;
    private Microsoft.Web.WebView2.WinForms.WebView2 webBody;
    private FlowLayoutPanel flpAttachments;
    private ToolStrip tsDetail;
    private ToolStripButton tsbReply;
    private ToolStripButton tsbReplyAll;
    private ToolStripButton tsbForward;
    private ToolStripSeparator tsSepReply;
    private ToolStripButton tsbOpenHtml;
    private ToolStripButton tsbAllHeaders;
    private ToolStripButton tsbSaveAttachments;
    private ToolStripSeparator tsSepDetail;
    private ToolStripButton tsbDetailArchive;
    private ToolStripButton tsbDetailTrash;
    private ToolStripButton tsbDetailBlacklist;
    private ToolStripButton tsbDetailDelete;
    private Panel pnlHeader;
    private RichTextBox txtHeaders;
    private Panel pnlAdRight;
    private Microsoft.Web.WebView2.WinForms.WebView2 webAdRight;
    private ToolStrip tsBulk;
    private ToolStripButton tsbSelectAll;
    private ToolStripSeparator tsSepBulk;
    private ToolStripButton tsbBulkMarkRead;
    private ToolStripButton tsbBulkArchive;
    private ToolStripButton tsbBulkTrash;
    private ToolStripButton tsbBulkBlacklist;
    private ToolStripSeparator tsSepBulk2;
    private ToolStripButton tsbBulkDelete;
    private Label lblFolderTitle;
    private StatusStrip statusStrip;
    private ToolStripStatusLabel lblStatus;

    // ---- state ----
    private readonly List<EmailAccount> _accounts = new();
    /// <summary>
    /// The rows currently shown, in list order. The virtual list's indexes point into this list.
    /// </summary>
    private List<MailSummary> _view = new();
    /// <summary>
    /// Ticked mails keyed by folder path and Uid, so a tick can outlive a rebuild of _view.
    /// </summary>
    private readonly HashSet<(string, uint)> _checkedKeys = new();
    private FolderRef? _currentFolder;
    private FolderRef? _notifyTargetFolder;
    private HashSet<string> _blacklist = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The message last loaded into the reading pane, or null after ClearDetail. The detail toolbar
    /// actions read from it.
    /// </summary>
    private MimeMessage? _openMessage;
    private CancellationTokenSource? _loadCts;
    private int _loadToken;
    /// <summary>
    /// Bumped by every ClearDetail. A detail load whose captured value no longer matches discards
    /// its result.
    /// </summary>
    private int _detailToken;
    /// <summary>
    /// Together with _loadingMore, gates paging in older mail when the last list row is requested.
    /// </summary>
    private bool _moreAvailable;
    private bool _loadingMore;
    /// <summary>
    /// While set, selection changes do not reload or clear the reading pane.
    /// </summary>
    private bool _suppressSelectionReload;
    private bool _webInitStarted;
    private bool _webReady;
    private bool _webUnavailable;
    /// <summary>
    /// Holds HTML for the reading pane until the web view is ready.
    /// </summary>
    private string? _pendingHtml;
    private NotifyIcon? _tray;
    /// <summary>
    /// Set before a deliberate Close so FormClosing lets the window close instead of hiding it.
    /// </summary>
    private bool _exiting;
    private bool _updateBusy;
    private bool _updatePromptOpen;
    /// <summary>
    /// Marks that the next balloon click should open the update prompt rather than a folder.
    /// </summary>
    private bool _updateBalloonPending;
    private (UpdateService.UpdateInfo, string)? _readyUpdate;
    private DateTime _lastUpdateCheck;
    /// <summary>
    /// Bold font built from the tree's font, used for unread rows in the message list.
    /// </summary>
    private readonly Font _accountNodeFont;
    private readonly FolderSpinner _folderSpinner = new();

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    public Form1()
    {
        InitializeComponent();
        // The font must be derived after InitializeComponent has created treeAccounts.
        _accountNodeFont = new Font(treeAccounts.Font, FontStyle.Bold);
        // The spinner lives inside the folder title label.
        lblFolderTitle.Controls.Add(_folderSpinner);
        ApplyTexts();
        AddLanguageMenu();
        SetupTray();
        pnlAdRight.Resize += (_, __) => CenterAdHolder();
        FormClosing += Form1_FormClosing;
    }

    private void ApplyTexts()
    {
        Text = Loc.T("main.title");
        tsbAddAccount.Text = Loc.T("act.addAccount");
        tsbRemoveAccount.Text = miRemoveAccount.Text = Loc.T("act.removeAccount");
        miEditAccount.Text = Loc.T("act.editAccount");
        tsbRefresh.Text = Loc.T("act.refresh");
        tsbBlacklist.Text = tsbDetailBlacklist.Text = Loc.T("act.blacklist");
        tsbCompose.Text = Loc.T("act.compose");
        tsbSearch.Text = Loc.T("act.search");
        chFrom.Text = Loc.T("col.from");
        chSubject.Text = Loc.T("col.subject");
        chDate.Text = Loc.T("col.date");
        chFolder.Text = Loc.T("col.folder");
        miArchive.Text = tsbDetailArchive.Text = tsbBulkArchive.Text = Loc.T("act.archive");
        miTrash.Text = tsbDetailTrash.Text = tsbBulkTrash.Text = Loc.T("act.trash");
        miDelete.Text = tsbDetailDelete.Text = tsbBulkDelete.Text = Loc.T("act.delete");
        miNotSpam.Text = Loc.T("act.notSpam");
        miBlacklist.Text = tsbBulkBlacklist.Text = Loc.T("act.blacklistAdd");
        miUnblacklist.Text = Loc.T("act.unblacklist");
        tabText.Text = Loc.T("cf.tab.text");
        tabHtml.Text = Loc.T("cf.tab.html");
        tsbReply.Text = Loc.T("act.reply");
        tsbReplyAll.Text = Loc.T("act.replyAll");
        tsbForward.Text = Loc.T("act.forward");
        tsbOpenHtml.Text = Loc.T("act.openHtml");
        tsbAllHeaders.Text = Loc.T("act.allHeaders");
        tsbSaveAttachments.Text = Loc.T("act.saveAttachments");
        tsbSelectAll.Text = Loc.T("act.selectAll");
        tsbBulkMarkRead.Text = Loc.T("act.markRead");
        lblFolderTitle.Text = Loc.T("main.pickFolder");
        lblStatus.Text = Loc.T("status.ready");
    }

    // The language applies from the next start; the choice offers a restart.
    private void AddLanguageMenu()
    {
        // The button caption names the current language.
        var menu = new ToolStripDropDownButton(Loc.T(Loc.Lang == AppLang.En ? "lang.en" : "lang.tr"))
        {
            Alignment = ToolStripItemAlignment.Right,
            DisplayStyle = ToolStripItemDisplayStyle.Text,
        };
        foreach (var lang in new[] { AppLang.Tr, AppLang.En })
        {
            var item = new ToolStripMenuItem(Loc.T(lang == AppLang.En ? "lang.en" : "lang.tr")) { Checked = lang == Loc.Lang };
            item.Click += (_, __) => ChangeLanguage(lang);
            menu.DropDownItems.Add(item);
        }
        toolStrip.Items.Add(menu);
    }

    private void ChangeLanguage(AppLang lang)
    {
        if (lang == Loc.Lang) return;
        // The choice is saved before the prompt, so answering No still applies it from the next
        // start.
        Loc.Save(lang);
        if (MessageBox.Show(this, Loc.T("lang.changed"), Loc.T("lang.changed.title"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        // _exiting must be set, or FormClosing would only hide the window to the tray.
        Program.RestartRequested = true;
        _exiting = true;
        Close();
    }

    private void SetupTray()
    {
        // The tray menu and icon are created with the form's components container as their owner.
        var menu = new ContextMenuStrip(components);
        menu.Items.Add(Loc.T("act.show"), null, (_, __) => ShowFromTray());
        menu.Items.Add(Loc.T("upd.check"), null, (_, __) => _ = CheckForUpdatesAsync(true));
        menu.Items.Add(Loc.T("act.close"), null, (_, __) => { _exiting = true; Close(); });
        _tray = new NotifyIcon(components)
        {
            Icon = SystemIcons.Application,
            Text = "PelneVel",
            ContextMenuStrip = menu,
            Visible = true,
        };
        _tray.DoubleClick += (_, __) => ShowFromTray();
        // A pending update balloon takes precedence; otherwise a pending folder target is opened.
        // Each flag is cleared before it is acted on.
        _tray.BalloonTipClicked += (_, __) =>
        {
            ShowFromTray();
            if (_updateBalloonPending) { _updateBalloonPending = false; PromptUpdate(); }
            else if (_notifyTargetFolder is FolderRef target) { _notifyTargetFolder = null; OpenFolderNode(target); }
        };
    }

    // Closing the window only hides it to the tray; a real exit comes from the tray menu.
    private void Form1_FormClosing(object? sender, FormClosingEventArgs e)
    {
        // Closes not started by the user, such as a system shutdown, are let through. Hiding the
        // tray icon keeps it from lingering after exit.
        if (_exiting || e.CloseReason != CloseReason.UserClosing)
        {
            if (_tray != null) _tray.Visible = false;
            return;
        }
        e.Cancel = true;
        Hide();
        // The balloon shows for 5000 ms.
        _tray?.ShowBalloonTip(5000, "PelneVel", Loc.T("tray.hint.body"), ToolTipIcon.Info);
    }

    private void Form1_Load(object? sender, EventArgs e)
    {
        _accounts.AddRange(AccountStore.Load());
        RebuildTree();
        UpdateStatus();
        CenterAdHolder();
        _ = InitAdViewsAsync();
        // The loop runs over a copy, so changes to _accounts while the purges are started cannot
        // disturb it.
        foreach (var account in _accounts.ToArray())
            _ = PurgeSpamOnStartupAsync(account);
        StartBackgroundChecks();
    }

    private void ShowFromTray()
    {
        Show();
        // Show alone does not restore a minimized window.
        if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
        Activate();
        ForceForeground();
    }

    private void OpenFolderNode(FolderRef folder)
    {
        var node = FindFolderNode(folder);
        if (node == null) return;
        // Setting the node that is already selected raises no selection event, so the folder is
        // reloaded directly.
        if (treeAccounts.SelectedNode == node) _ = LoadFolderAsync((FolderRef)node.Tag);
        else treeAccounts.SelectedNode = node;
    }

    /// <summary>
    /// Every kind not matched above, not just the trash, falls to the trash label.
    /// </summary>
    private static string FolderKindName(MailFolderKind kind) => kind switch
    {
        MailFolderKind.AllMail => Loc.T("folder.allMail"),
        MailFolderKind.Sent => Loc.T("folder.sent"),
        MailFolderKind.Archive => Loc.T("folder.archive"),
        _ => Loc.T("folder.trash"),
    };

    // Spam, Junk or Bulk anywhere in the folder's own name.
    private static bool IsSpamPath(string path)
    {
        // Only the last segment of the path is tested. For "INBOX.Junk" the split on '.' leaves
        // "Junk", which matches "junk" ignoring case.
        string name = path.Split('/', '.', '\\').Last();
        return new[] { "spam", "junk", "bulk" }.Any(w => name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    private (string folder, uint uid)? SelectedKey() => SelectedMail() is { } mail ? (mail.FolderPath, mail.Uid) : null;

    private MailSummary? SelectedMail()
    {
        // No mail is returned when none or several rows are selected.
        if (lvMessages.SelectedIndices.Count != 1) return null;
        int idx = lvMessages.SelectedIndices[0];
        return idx >= 0 && idx < _view.Count ? _view[idx] : null;
    }

    // The ticked mails, else the selected one.
    private List<MailSummary> GetBulkTargets()
    {
        // Ticks take precedence over the selection. Keys for mails no longer in _view are ignored
        // here.
        if (_checkedKeys.Count > 0) return _view.Where(m => _checkedKeys.Contains((m.FolderPath, m.Uid))).ToList();
        return SelectedMail() is { } mail ? new List<MailSummary> { mail } : new List<MailSummary>();
    }

    private void UpdateBulkButtons()
    {
        bool any = GetBulkTargets().Count > 0;
        tsbBulkMarkRead.Enabled = tsbBulkArchive.Enabled = tsbBulkTrash.Enabled =
            tsbBulkBlacklist.Enabled = tsbBulkDelete.Enabled = any;
        tsbSelectAll.Enabled = _view.Count > 0;
        // The toggle reads "deselect all" when the tick count equals the row count.
        tsbSelectAll.Text = _view.Count > 0 && _checkedKeys.Count == _view.Count
            ? Loc.T("act.deselectAll") : Loc.T("act.selectAll");
    }

    private void ClearDetail()
    {
        _detailToken++;
        _openMessage = null;
        txtHeaders.Clear();
        txtBody.Clear();
        // The buttons are copied to an array before being disposed, because disposing a child
        // removes it from the collection being walked.
        foreach (var c in flpAttachments.Controls.Cast<Control>().ToArray()) c.Dispose();
        flpAttachments.Visible = false;
        // The web view is blanked only once it is ready to navigate.
        if (_webReady) webBody.NavigateToString("<html></html>");
        SetDetailButtons(false, false, false, false);
    }

    // The actions on the list's selection are offered only while the open mail is the listed one,
    // not a search hit.
    private void SetDetailButtons(bool open, bool listed, bool html, bool attachments)
    {
        tsbReply.Enabled = tsbReplyAll.Enabled = tsbForward.Enabled = tsbAllHeaders.Enabled = open;
        // Archive, trash, blacklist and delete require that the open mail be in the list, not only
        // open.
        tsbDetailArchive.Enabled = tsbDetailTrash.Enabled = tsbDetailBlacklist.Enabled = tsbDetailDelete.Enabled = open && listed;
        tsbOpenHtml.Enabled = html;
        tsbSaveAttachments.Enabled = attachments;
    }
}
