/*
 * Handles tick-box selection, bulk and single-mail actions, the compose and search windows, and a
 * one-minute timer that polls for updates and new mail. Bulk and single actions follow one
 * pattern: lock the list, run the IMAP call under a timeout token, then drop the mails from _view,
 * _checkedKeys and the folder cache before refreshing. Mails are keyed by (FolderPath, Uid) in all
 * of these sets. The background check stamps each account's last poll time and keeps at most one
 * sync per account running.
 */
using PelneVel.Forms;
using PelneVel.Models;
using PelneVel.Services;
using Timer = System.Windows.Forms.Timer;

namespace PelneVel;

/// <summary>Acting on mail, writing mail, search and the background checks.</summary>
public partial class Form1 : Form
{
    private void tsbSelectAll_Click(object? sender, EventArgs e)
    {
        // Works as a toggle: when the tick count equals the view count (12 of 12), every tick is
        // cleared; otherwise every row's key is added. An empty view always takes the add branch,
        // which adds nothing.
        if (_view.Count > 0 && _checkedKeys.Count == _view.Count) _checkedKeys.Clear();
        else _checkedKeys.UnionWith(_view.Select(m => (m.FolderPath, m.Uid)));
        // The list is virtual, so it must be invalidated to redraw the rows with their new tick
        // state.
        lvMessages.Invalidate();
        UpdateBulkButtons();
    }

    /// <summary>
    /// The returned task is discarded, so no exception it raises is observed here.
    /// </summary>
    private void tsbBulkMarkRead_Click(object? sender, EventArgs e) => _ = BulkApplyAsync(BulkAction.MarkRead);
    private void tsbBulkArchive_Click(object? sender, EventArgs e) => _ = BulkApplyAsync(BulkAction.Archive);
    private void tsbBulkTrash_Click(object? sender, EventArgs e) => _ = BulkApplyAsync(BulkAction.Trash);
    private void tsbBulkDelete_Click(object? sender, EventArgs e) => _ = BulkApplyAsync(BulkAction.Delete);

    /// <summary>
    /// Trashes the ticked mails, blacklists their senders and moves the senders' other mail to
    /// Trash too.
    /// </summary>
    private async void tsbBulkBlacklist_Click(object? sender, EventArgs e)
    {
        var mails = GetBulkTargets();
        if (mails.Count == 0) { lblStatus.Text = Loc.T("st.pickBoxes"); return; }
        // The account comes from the selected tree node; if that node is not a folder, nothing
        // happens.
        if (treeAccounts.SelectedNode?.Tag is not FolderRef folder) return;
        if (MessageBox.Show(this, Loc.T("cf.blacklistN", mails.Count), Loc.T("dlg.blacklist"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        // The list and the bulk bar stay disabled through every await so no second action can
        // start, and finally re-enables them on both success and failure.
        lvMessages.Enabled = false;
        tsBulk.Enabled = false;
        UseWaitCursor = true;
        try
        {
            lblStatus.Text = Loc.T("st.trashingSelected");
            var progress = new Progress<string>(m => lblStatus.Text = m);
            // One five-minute token covers the move and every sender purge together, not each call
            // on its own.
            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(5));
            var res = await ImapService.MoveManyToTrashAsync(folder.Account,
                mails.Select(m => new ImapService.MailRef(m.FolderPath, m.UniqueId, m.MessageId)).ToList(), progress, cts.Token);
            // Addresses are trimmed and lower-cased, empty ones are dropped, and duplicates are
            // removed, so ten mails from two senders give two purges.
            var senders = mails.Select(m => m.FromAddress.Trim().ToLowerInvariant()).Where(a => a.Length > 0).Distinct().ToList();
            int purged = 0;
            foreach (var address in senders)
            {
                purged += await ImapService.BlacklistPurgeAsync(folder.Account, address, progress, cts.Token);
                // An address is stored only after its purge returns; if a purge throws, the later
                // senders are neither purged nor stored.
                BlacklistStore.Add(folder.Account.Id, address);
            }
            // The moved mails leave the view, the ticks and the cache locally before the folder is
            // reloaded from the server.
            var keys = mails.Select(m => (m.FolderPath, m.Uid)).ToHashSet();
            _view.RemoveAll(m => keys.Contains((m.FolderPath, m.Uid)));
            _checkedKeys.ExceptWith(keys);
            RemoveManyFromCache(folder, mails);
            ClearDetail();
            await LoadFolderAsync(folder);
            SelectTopAndOpen();
            // With senders, the status gives their count and adds the purge extra only when purged
            // is above zero; with no address, only the move result is shown.
            lblStatus.Text = senders.Count > 0
                ? Loc.T("st.blManyResolved", senders.Count, res.Message + (purged > 0 ? Loc.T("st.blManyExtra", purged) : ""))
                : Loc.T("st.blManyNoAddress", res.Message);
        }
        catch (Exception ex)
        {
            lblStatus.Text = Loc.T("st.blacklistErr", ex.Message);
            MessageBox.Show(this, ex.Message, Loc.T("dlg.blacklistFailed"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            lvMessages.Enabled = true;
            tsBulk.Enabled = true;
            UseWaitCursor = false;
            UpdateBulkButtons();
        }
    }

    private void cmsMessage_Opening(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // With no selected mail the menu is cancelled and does not open. Not Spam appears only
        // inside a spam folder, and exactly one of Blacklist or Unblacklist appears.
        if (SelectedMail() is not { } mail) { e.Cancel = true; return; }
        miNotSpam.Visible = IsSpamPath(mail.FolderPath);
        bool blocked = _blacklist.Contains(mail.FromAddress);
        miBlacklist.Visible = !blocked;
        miUnblacklist.Visible = blocked;
    }

    /// <summary>
    /// Returns false without asking when no mail is selected; otherwise it returns true only on
    /// Yes.
    /// </summary>
    private bool ConfirmMessageAction(string key, MessageBoxIcon icon = MessageBoxIcon.Question) =>
        SelectedMail() != null
        && MessageBox.Show(this, Loc.T(key), Loc.T("dlg.msgAction"), MessageBoxButtons.YesNo, icon) == DialogResult.Yes;

    private void tsbDetailArchive_Click(object? sender, EventArgs e)
    {
        // Archive passes true and trash passes false to the same mover.
        if (ConfirmMessageAction("cf.archiveOne")) _ = MoveSelectedAsync(true);
    }

    private void tsbDetailTrash_Click(object? sender, EventArgs e)
    {
        if (ConfirmMessageAction("cf.trashOne")) _ = MoveSelectedAsync(false);
    }

    private async void tsbDetailDelete_Click(object? sender, EventArgs e)
    {
        if (!ConfirmMessageAction("cf.deleteOne", MessageBoxIcon.Warning)) return;
        // The confirm only checked that a mail exists; the mail and its folder are taken here for
        // the call.
        if (SelectedMail() is not { } mail || treeAccounts.SelectedNode?.Tag is not FolderRef folder) return;
        lvMessages.Enabled = false;
        UseWaitCursor = true;
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            var result = await ImapService.DeleteManyAsync(folder.Account,
                new[] { new ImapService.MailRef(mail.FolderPath, mail.UniqueId, mail.MessageId) }, null, cts.Token);
            // Local state changes only when the server reports a change, but the result message is
            // shown either way.
            if (result.Changed)
            {
                _view.Remove(mail);
                _checkedKeys.Remove((mail.FolderPath, mail.Uid));
                RemoveFromCache(folder, mail);
                // SetView redraws from the trimmed _view before the top row is selected and
                // opened.
                SetView(_view);
                SelectTopAndOpen();
            }
            lblStatus.Text = result.Message;
        }
        catch (Exception ex)
        {
            lblStatus.Text = Loc.T("st.opError", ex.Message);
            MessageBox.Show(this, ex.Message, Loc.T("dlg.opFailed"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            lvMessages.Enabled = true;
            UseWaitCursor = false;
        }
    }

    // A blocked sender is taken off the blacklist; any other is blacklisted.
    private void tsbDetailBlacklist_Click(object? sender, EventArgs e)
    {
        if (SelectedMail() is { } mail && _blacklist.Contains(mail.FromAddress)) miUnblacklist_Click(sender, e);
        else BlacklistSelected();
    }

    /// <summary>
    /// The menu items reuse the toolbar handlers, so they get the same confirmation and the same
    /// single-mail path.
    /// </summary>
    private void miArchive_Click(object? sender, EventArgs e) => tsbDetailArchive_Click(sender, e);
    private void miTrash_Click(object? sender, EventArgs e) => tsbDetailTrash_Click(sender, e);
    private void miDelete_Click(object? sender, EventArgs e) => tsbDetailDelete_Click(sender, e);
    private void miNotSpam_Click(object? sender, EventArgs e) => MarkSelectedNotSpam();
    private void miBlacklist_Click(object? sender, EventArgs e) => BlacklistSelected();

    private void miUnblacklist_Click(object? sender, EventArgs e)
    {
        // The account comes from _currentFolder here, whereas the bulk blacklist takes it from the
        // tree selection.
        if (SelectedMail() is not { } mail || _currentFolder is not FolderRef folder) return;
        string address = mail.FromAddress.Trim().ToLowerInvariant();
        // The stored list is checked with the normalised address; on a miss, only the status text
        // changes.
        if (!BlacklistStore.Load(folder.Account.Id).Contains(address))
        {
            lblStatus.Text = Loc.T("st.notInBlacklist");
            return;
        }
        BlacklistStore.Remove(folder.Account.Id, address);
        // _blacklist is reloaded so the next menu opening shows the right Blacklist or Unblacklist
        // item.
        _blacklist = BlacklistStore.Load(folder.Account.Id);
        lblStatus.Text = Loc.T("st.removedFromBlacklist", address);
    }

    private void lvMessages_KeyDown(object? sender, KeyEventArgs e)
    {
        // Space toggles the tick of the single selected row and is swallowed so the list does not
        // act on it; Delete goes through the trash confirmation.
        if (e.KeyCode == Keys.Space && lvMessages.SelectedIndices.Count == 1)
        {
            ToggleTick(lvMessages.SelectedIndices[0]);
            e.Handled = e.SuppressKeyPress = true;
        }
        else if (e.KeyCode == Keys.Delete) tsbDetailTrash_Click(sender, e);
    }

    // ---------- writing mail ----------
    private void tsbCompose_Click(object? sender, EventArgs e) =>
        OpenCompose(new ComposeForm(_accounts, GetSelectedAccount() ?? _currentFolder?.Account));

    private void tsbReply_Click(object? sender, EventArgs e) => OpenReply(ComposeForm.Mode.Reply);
    private void tsbReplyAll_Click(object? sender, EventArgs e) => OpenReply(ComposeForm.Mode.ReplyAll);
    private void tsbForward_Click(object? sender, EventArgs e) => OpenReply(ComposeForm.Mode.Forward);

    /// <summary>
    /// Needs both an open message and a current folder; the reply uses that folder's account.
    /// </summary>
    private void OpenReply(ComposeForm.Mode mode)
    {
        if (_openMessage == null || _currentFolder is not FolderRef folder) return;
        OpenCompose(new ComposeForm(_accounts, folder.Account, _openMessage, mode));
    }

    private void OpenCompose(ComposeForm form)
    {
        // The dialog is disposed when it closes, and only OK changes the status.
        using (form)
            if (form.ShowDialog(this) == DialogResult.OK) lblStatus.Text = Loc.T("st.emailSent");
    }

    private void tsbSearch_Click(object? sender, EventArgs e)
    {
        // The search window is modeless, so it disposes itself on close; its matches come back
        // through OpenSearchMatch.
        var form = new SearchForm(_accounts, OpenSearchMatch);
        form.FormClosed += (_, __) => form.Dispose();
        form.Show(this);
    }

    // ---------- background: new mail and updates ----------
    private readonly Dictionary<string, DateTime> _lastMailCheck = new();
    /// <summary>
    /// Holds the ids of accounts whose check is running. CheckNewMailAsync adds an id on entry and
    /// removes it in finally, so one account never runs two syncs at once.
    /// </summary>
    private readonly HashSet<string> _mailCheckBusy = new();

    private void StartBackgroundChecks()
    {
        // The timer is owned by components, so it goes away with the form.
        var timer = new Timer(components!) { Interval = 60_000 };
        timer.Tick += (_, __) => RunDueChecks();
        timer.Start();
        // The first run happens right away, so the update check and the first account timestamps
        // do not wait a minute.
        RunDueChecks();
    }

    private void RunDueChecks()
    {
        if (DateTime.UtcNow - _lastUpdateCheck >= UpdateCheckInterval) _ = CheckForUpdatesAsync(false);
        // An interval of zero or less turns polling off for that account.
        foreach (var account in _accounts.Where(a => a.CheckIntervalMinutes > 0).ToArray())
        {
            // The first look at an account only records the time.
            if (!_lastMailCheck.TryGetValue(account.Id, out var last)) { _lastMailCheck[account.Id] = DateTime.UtcNow; continue; }
            // With an interval of 5 and the last check at minute 0, ticks at minutes 1 to 4 skip
            // and the tick at minute 5 checks. Because the timer fires every 60 s, the real gap
            // falls between 5 and 6 minutes.
            if (DateTime.UtcNow - last < TimeSpan.FromMinutes(account.CheckIntervalMinutes)) continue;
            // The time is stamped before the check starts, so a slow or failing check still waits
            // a full interval before the next one.
            _lastMailCheck[account.Id] = DateTime.UtcNow;
            _ = CheckNewMailAsync(account);
        }
    }

    /// <summary>
    /// Syncs the account's All Mail and tells of unread mail that the cache did not hold yet. The
    /// open view of that folder is reloaded instead of written here, since its load owns the cache.
    /// </summary>
    private async Task CheckNewMailAsync(EmailAccount account)
    {
        if (!_mailCheckBusy.Add(account.Id)) return;
        try
        {
            var cache = MailCache.Load(account.Id, MailFolderKind.AllMail);
            // An empty cache means no earlier sync, when every mail would look new, so that first
            // run fills the cache without notifying.
            bool baseline = cache.Folders.Count == 0;
            var before = cache.Messages.Select(m => (m.FolderPath, m.Uid)).ToHashSet();
            var blacklist = BlacklistStore.Load(account.Id);
            // Task.Run keeps the sync off the UI thread, and the code after the await runs back on
            // the UI thread, where IsDisposed is checked before the form is touched.
            var result = await Task.Run(() => ImapService.SyncFolderAsync(account, MailFolderKind.AllMail, cache,
                ImapService.SyncMode.Refresh, blacklist, null, null));
            if (IsDisposed) return;
            bool isOpen = _currentFolder is FolderRef cur && cur.Account.Id == account.Id && cur.Kind == MailFolderKind.AllMail;
            // If the folder is open and there is no new unread mail, the synced cache is neither
            // saved nor reloaded.
            if (!isOpen) MailCache.Save(result.Cache);
            // New means unseen and absent from the key set taken before the sync, so a mail that
            // was cached and is still unread does not count.
            bool hasNew = !baseline && result.Cache.Messages.Any(m => !m.Seen && !before.Contains((m.FolderPath, m.Uid)));
            if (!hasNew) return;
            NotifyNewMail(account);
            if (isOpen) await LoadFolderAsync(_currentFolder!);
            await RefreshAccountUnreadAsync(account);
        }
        catch { /* the next interval tries again */ }
        finally { _mailCheckBusy.Remove(account.Id); }
    }
}
