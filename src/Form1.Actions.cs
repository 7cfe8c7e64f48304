/*
 * Runs the message and account actions of the main window: bulk and single archive, trash, delete
 * and mark-read, plus adding, removing and refreshing accounts and opening the blacklist. Each
 * message action builds its targets from the list, asks the IMAP service to act under a timeout,
 * and updates local state only when the service reports a change. It then brings the shared
 * in-memory view, the ticked-key set, the persisted folder cache and the tree's unread counts into
 * line. While a request is in flight, the controls are disabled, and a finally block re-enables
 * them.
 */
using PelneVel.Forms;
using PelneVel.Models;
using PelneVel.Services;

namespace PelneVel
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Bulk archive / trash / delete / mark-read on the ticked messages.
        /// </summary>
        private async Task BulkApplyAsync(BulkAction action)
        {
            // Bulk actions need a folder node selected in the tree; with an account node or
            // nothing selected, the method returns without doing anything.
            if (treeAccounts.SelectedNode?.Tag is not FolderRef folder) return;
            var mails = GetBulkTargets();
            if (mails.Count == 0) return;
            // The (folder path, uid) keys are taken before any await, so the later cleanup matches
            // exactly the messages that were sent to the server.
            var keys = mails.Select(m => (m.FolderPath, m.Uid)).ToHashSet();

            // Destructive ops ask first; mark-read doesn't.
            string confirm = action switch
            {
                BulkAction.Archive => Loc.T("cf.archiveN", mails.Count),
                BulkAction.Trash => Loc.T("cf.trashN", mails.Count),
                BulkAction.Delete => Loc.T("cf.deleteN", mails.Count),
                _ => null
            };
            // Mark-read maps to null above, so it runs without a prompt.
            if (confirm != null)
            {
                var icon = action == BulkAction.Delete
                    ? MessageBoxIcon.Warning : MessageBoxIcon.Question;
                if (MessageBox.Show(this, confirm, Loc.T("dlg.bulk"),
                        MessageBoxButtons.YesNo, icon) != DialogResult.Yes) return;
            }

            // Disabling the list and bulk toolbar keeps a second action from starting while this
            // one awaits the server.
            lvMessages.Enabled = false;
            tsBulk.Enabled = false;
            UseWaitCursor = true;
            try
            {
                // Progress<string> is created here on the UI thread, so each reported message
                // updates the status label on that thread.
                var progress = new Progress<string>(m => lblStatus.Text = m);
                // One five-minute budget covers the whole batch; an exception raised by the call,
                // including one from cancellation, is reported by the catch block.
                using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(5));
                var refs = mails.Select(
                    m => new ImapService.MailRef(m.FolderPath, m.UniqueId, m.MessageId)).ToList();
                // Any action not listed falls back to an unchanged result with an empty message,
                // so no local state is touched.
                ImapService.MailActionResult result = action switch
                {
                    BulkAction.MarkRead => await ImapService.MarkManySeenAsync(
                        folder.Account, refs, true, progress, cts.Token),
                    BulkAction.Archive => await ImapService.ArchiveManyAsync(
                        folder.Account, refs, progress, cts.Token),
                    BulkAction.Trash => await ImapService.MoveManyToTrashAsync(
                        folder.Account, refs, progress, cts.Token),
                    BulkAction.Delete => await ImapService.DeleteManyAsync(
                        folder.Account, refs, progress, cts.Token),
                    _ => new ImapService.MailActionResult(false, "")
                };

                // The view and cache are changed only when the server reported a change, which
                // keeps them from dropping messages that still exist.
                if (result.Changed)
                {
                    if (action == BulkAction.MarkRead)
                    {
                        MarkSeenInView(folder, mails);
                    }
                    else
                    {
                        // Removed messages leave the view, the ticked set and the cache before
                        // SetView rebuilds the list and SelectTopAndOpen moves to the first
                        // remaining message.
                        _view.RemoveAll(m => keys.Contains((m.FolderPath, m.Uid)));
                        foreach (var k in keys) _checkedKeys.Remove(k);
                        RemoveManyFromCache(folder, mails);
                        SetView(_view);
                        SelectTopAndOpen();
                    }
                }
                // The service's message is shown whether or not anything changed.
                lblStatus.Text = result.Message;
            }
            catch (Exception ex)
            {
                lblStatus.Text = Loc.T("st.opError", ex.Message);
                MessageBox.Show(this, ex.Message, Loc.T("dlg.bulkFailed"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                lvMessages.Enabled = true;
                tsBulk.Enabled = true;
                UseWaitCursor = false;
                // Button state is recomputed after re-enabling, because the ticked set may have
                // shrunk.
                UpdateBulkButtons();
            }
        }

        /// <summary>
        /// Mark the given messages read in the view and in the cache without a full reload.
        /// </summary>
        private void MarkSeenInView(FolderRef folder, List<MailSummary> mails)
        {
            HashSet<(string, uint)> keys = mails
                .Select(m => (m.FolderPath, m.Uid))
                .ToHashSet();

            foreach (MailSummary m in _view)
                if (keys.Contains((m.FolderPath, m.Uid))) m.Seen = true;
            // Messages that are now read are also unticked.
            _checkedKeys.RemoveWhere(k => keys.Contains(k));
            // The guard stops an empty view from asking for a redraw range that ends at -1.
            if (_view.Count > 0) lvMessages.RedrawItems(0, _view.Count - 1, true);
            lvMessages.Invalidate();

            // The cache is keyed by account id and folder kind, not by folder path.
            FolderCache cache = MailCache.Load(folder.Account.Id, folder.Kind);
            int newlyRead = 0;
            // Only messages that were unread count here, so already-read ones do not lower the
            // total twice. For example, with 10 unread and 3 selected of which 1 was already seen,
            // newlyRead is 2 and the total becomes 8.
            foreach (MailSummary m in cache.Messages)
                if (!m.Seen && keys.Contains((m.FolderPath, m.Uid)))
                {
                    m.Seen = true;
                    newlyRead++;
                }
            if (newlyRead > 0)
            {
                // The count is clamped at zero in case the stored total was already lower than the
                // number just read.
                cache.UnreadCount = Math.Max(0, cache.UnreadCount - newlyRead);
                MailCache.Save(cache);
            }
            UpdateBulkButtons();
            // The tree node is refreshed even when nothing changed, so it always shows the cached
            // total.
            SetFolderNodeUnread(folder, cache.UnreadCount);
        }

        /// <summary>
        /// Drop every (folder, uid) pair from persisted cache, recompute
        /// unread + save + tree. Single round trip regardless of count.
        /// </summary>
        private void RemoveManyFromCache(FolderRef folder, IReadOnlyCollection<MailSummary> mails)
        {
            FolderCache cache = MailCache.Load(folder.Account.Id, folder.Kind);
            HashSet<(string, uint)> keys = mails
                .Select(m => (m.FolderPath, m.Uid))
                .ToHashSet();
            // Unread matches are counted before RemoveAll, because after removal they can no
            // longer be counted. With 2 unread among 5 removed and a total of 7, the total becomes
            // 5.
            int wasUnread = cache.Messages.Count(m => !m.Seen && keys.Contains((m.FolderPath, m.Uid)));
            int removed = cache.Messages.RemoveAll(m => keys.Contains((m.FolderPath, m.Uid)));
            // When no cached entry matched, nothing is saved and the tree is left as it is.
            if (removed > 0)
            {
                cache.UnreadCount = Math.Max(0, cache.UnreadCount - wasUnread);
                MailCache.Save(cache);
                SetFolderNodeUnread(folder, cache.UnreadCount);
            }
        }

        /// <summary>
        /// Archive or trash the single selected message. Keeps whatever else is
        /// ticked (multi-action). Reloads the folder view + tree.
        /// </summary>
        private async Task MoveSelectedAsync(bool archive)
        {
            // Only an exact single selection qualifies; several selected rows are ignored here.
            if (lvMessages.SelectedIndices.Count != 1) return;
            int idx = lvMessages.SelectedIndices[0];
            // The index is checked against _view in case the list and the view have drifted apart.
            if (idx < 0 || idx >= _view.Count) return;
            MailSummary mail = _view[idx];
            if (treeAccounts.SelectedNode?.Tag is not FolderRef folder) return;

            lvMessages.Enabled = false;
            UseWaitCursor = true;
            lblStatus.Text = archive ? Loc.T("st.archiving") : Loc.T("st.trashing");
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                // The trash call receives no message id, unlike archive.
                ImapService.MailActionResult result = archive
                    ? await ImapService.ArchiveAsync(
                        folder.Account, mail.FolderPath, mail.UniqueId, mail.MessageId, cts.Token)
                    : await ImapService.MoveToTrashAsync(
                        folder.Account, mail.FolderPath, mail.UniqueId, cts.Token);

                if (result.Changed)
                {
                    // Folder paths are compared here without regard to case, and every view entry
                    // with this uid in that folder is dropped.
                    _view.RemoveAll(m => m.Uid == mail.Uid
                        && string.Equals(m.FolderPath, mail.FolderPath, StringComparison.OrdinalIgnoreCase));
                    // Only this message is unticked; other ticked messages stay ticked.
                    _checkedKeys.Remove((mail.FolderPath, mail.Uid));
                    RemoveFromCache(folder, mail);
                    SetView(_view);
                    SelectTopAndOpen();
                }
                lblStatus.Text = result.Message;
            }
            catch (Exception ex)
            {
                lblStatus.Text = Loc.T("st.opError", ex.Message);
                MessageBox.Show(this, ex.Message, Loc.T("dlg.opFailed"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                lvMessages.Enabled = true;
                UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Drop <paramref name="mail"/> from the persisted cache so the next render of
        /// this folder doesn't bring it back. Also recompute the folder's unread total
        /// and refresh the tree node so counts don't lie.
        /// </summary>
        private void RemoveFromCache(FolderRef folder, MailSummary mail)
        {
            // The single message is wrapped in a one-element array so it shares the bulk cache
            // logic.
            RemoveManyFromCache(folder, new[] { mail });
        }

        private void tsbAddAccount_Click(object? sender, EventArgs e)
        {
            using var form = new AddAccountForm(null);
            // A cancelled dialog or one that returns no account changes nothing.
            if (form.ShowDialog(this) != DialogResult.OK || form.Account == null) return;
            _accounts.Add(form.Account);
            AccountStore.Save(_accounts);
            RebuildTree();
            UpdateStatus();
            // The unread refresh is started without awaiting, so the dialog closes at once and its
            // result is not observed.
            _ = RefreshAccountUnreadAsync(form.Account);
        }

        private void tsbRemoveAccount_Click(object? sender, EventArgs e)
        {
            var account = GetSelectedAccount();
            if (account == null) return;

            var result = MessageBox.Show(
                this, Loc.T("cf.removeAccount", account),
                Loc.T("dlg.removeAccount"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result != DialogResult.Yes) return;

            // The account is removed by id, then its saved cache and blacklist are deleted too.
            _accounts.RemoveAll(a => a.Id == account.Id);
            AccountStore.Save(_accounts);
            MailCache.DeleteForAccount(account.Id);
            BlacklistStore.DeleteForAccount(account.Id);
            // For Microsoft OAuth accounts the stored sign-in is also forgotten, fire-and-forget.
            if (account.Auth == AuthMethod.MicrosoftOAuth)
                _ = MicrosoftOAuthService.ForgetAsync(
                    MicrosoftOAuthService.ResolveClientId(), account.OAuthUserId);
            RebuildTree();
            UpdateStatus();
        }

        private async void tsbRefresh_Click(object? sender, EventArgs e)
        {
            // With a folder selected, that folder is reloaded in full and only the other accounts
            // get an unread refresh.
            if (treeAccounts.SelectedNode?.Tag is FolderRef folder)
            {
                await LoadFolderAsync(folder);
                // ToArray takes a snapshot, so the loop never enumerates _accounts while it might
                // change.
                foreach (var a in _accounts.Where(a => a.Id != folder.Account.Id).ToArray())
                    _ = RefreshAccountUnreadAsync(a);
            }
            else
            {
                // Without a folder selected, the account list is reloaded from storage and every
                // account's unread count is refreshed.
                _accounts.Clear();
                _accounts.AddRange(AccountStore.Load());
                RebuildTree();
                UpdateStatus();
                foreach (var acc in _accounts.ToArray())
                    _ = RefreshAccountUnreadAsync(acc);
            }
        }

        private void tsbBlacklist_Click(object? sender, EventArgs e)
        {
            // The account is taken from the tree selection first, then the folder on screen, then
            // the first account.
            EmailAccount? account = GetSelectedAccount() ?? _currentFolder?.Account
                ?? _accounts.FirstOrDefault();

            if (account == null)
            {
                MessageBox.Show(this, Loc.T("st.addAccountFirst"),
                    Loc.T("dlg.blacklist"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using var form = new BlacklistForm(account.Id, account.EmailAddress);
            form.ShowDialog(this);

            // Reload the blacklist for the account of the folder currently on screen.
            if (_currentFolder != null && _currentFolder.Account.Id == account.Id)
            {
                _blacklist = BlacklistStore.Load(account.Id);
            }
        }

        /// <summary>
        /// Status reads either "no accounts" or the number of loaded accounts.
        /// </summary>
        private void UpdateStatus()
        {
            lblStatus.Text = _accounts.Count == 0
                ? Loc.T("status.noAccounts")
                : Loc.T("status.accountsLoaded", _accounts.Count);
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose, not on a finalizer
            // path, and the base form then releases its own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
