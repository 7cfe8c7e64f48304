/*
 * Handles spam and blacklist actions on the message list, plus opening a search hit and centring
 * the ad holder. Both action handlers follow the same path: they require exactly one selected row
 * in _view under a FolderRef tree node, and resolve the sender address from the row, then the open
 * message, then the server. They then disable the list and bulk toolbar, run the IMAP work under a
 * timeout with progress shown in the status label, reload the folder and open its top message. The
 * controls are re-enabled in finally whether the work succeeded or failed.
 */
using PelneVel.Models;
using PelneVel.Services;

namespace PelneVel;

public partial class Form1 : Form
{
    // --- Update check interval
    private static readonly TimeSpan UpdateCheckInterval = TimeSpan.FromHours(6);

    /// <summary>
    /// Identifies a folder by account and kind and serves as the tree node Tag, so the actions
    /// below run only when the selected node carries one.
    /// </summary>
    public sealed record FolderRef(EmailAccount Account, MailFolderKind Kind);

    private enum BulkAction
    {
        MarkRead,
        Archive,
        Trash,
        Delete,
    }

    /// <summary>
    /// Centre the WebView2 holder horizontally inside <see cref="pnlAdRight"/>.
    /// </summary>
    private void CenterAdHolder()
    {
        // Math.Max stops a negative Left when the holder is wider than the panel: a 300-wide panel
        // and 320-wide holder give -10, which is clamped to 0.
        webAdRight.Left = Math.Max(0, (pnlAdRight.ClientSize.Width - webAdRight.Width) / 2);
    }

    /// <summary>
    /// Bring the window to the front and show the message picked from the
    /// search results.
    /// </summary>
    private async void OpenSearchMatch(ImapService.SearchHit hit)
    {
        Show();
        // Show alone leaves a minimized window minimized, so its state is restored before
        // Activate.
        if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
        Activate();
        await LoadDetailAsync(new FolderRef(hit.Account, hit.Kind), hit.Mail);
    }

    /// <summary>
    /// Move the selected spam message's sender back to the inbox after
    /// the user confirms.
    /// </summary>
    private async void MarkSelectedNotSpam()
    {
        if (lvMessages.SelectedIndices.Count != 1) return;
        if (treeAccounts.SelectedNode?.Tag is not FolderRef folder) return;
        int idx = lvMessages.SelectedIndices[0];
        // Guards against a selection index outside _view, the list that rows are read from.
        if (idx < 0 || idx >= _view.Count) return;
        var mail = _view[idx];
        // Messages outside a spam folder return silently without a prompt.
        if (!IsSpamPath(mail.FolderPath)) return;

        var senderAddr = mail.FromAddress;
        if (string.IsNullOrEmpty(senderAddr))
        {
            // When the list row lacks an address, falls back to the first From mailbox of the
            // currently open message.
            senderAddr = _openMessage?.From.Mailboxes.FirstOrDefault()?.Address ?? "";
        }
        if (string.IsNullOrEmpty(senderAddr))
        {
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                // The last fallback asks the server under its own 30-second limit, and any failure
                // is swallowed.
                senderAddr = await ImapService.GetSenderAddressAsync(folder.Account, mail.FolderPath, mail.UniqueId, mail.MessageId, cts.Token);
            }
            catch { }
        }
        senderAddr = senderAddr.Trim().ToLowerInvariant();
        // With no address there is no confirmation, and the move still runs with a null sender.
        if (senderAddr.Length > 0)
        {
            if (MessageBox.Show(this, Loc.T("cf.notSpam", senderAddr), Loc.T("dlg.notSpam"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
        }
        lvMessages.Enabled = false;
        tsBulk.Enabled = false;
        UseWaitCursor = true;
        try
        {
            var progress = new Progress<string>(m => lblStatus.Text = m);
            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(5));
            // The returned count chooses the status text, and zero shows the no-spam message.
            int moved = await ImapService.MarkNotSpamAsync(folder.Account, senderAddr.Length > 0 ? senderAddr : null,
                mail.FolderPath, mail.UniqueId, progress, cts.Token);
            ClearDetail();
            await LoadFolderAsync(folder);
            SelectTopAndOpen();
            lblStatus.Text = moved > 0 ? Loc.T("st.spamMovedInbox", moved) : Loc.T("st.noSpamToMove");
        }
        catch (Exception ex)
        {
            lblStatus.Text = Loc.T("st.notSpamErr", ex.Message);
            MessageBox.Show(this, ex.Message, Loc.T("dlg.opFailed"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            lvMessages.Enabled = true;
            tsBulk.Enabled = true;
            UseWaitCursor = false;
            // Bulk button state is recomputed after the list is re-enabled and possibly reloaded.
            UpdateBulkButtons();
        }
    }

    /// <summary>
    /// Trashes the selected message, then purges that sender's mail and records the address in
    /// BlacklistStore for the account if a sender address is found.
    /// </summary>
    private async void BlacklistSelected()
    {
        if (lvMessages.SelectedIndices.Count != 1) return;
        if (treeAccounts.SelectedNode?.Tag is not FolderRef folder) return;
        var idx = lvMessages.SelectedIndices[0];
        if (idx < 0 || idx >= _view.Count) return;
        var mail = _view[idx];
        if (MessageBox.Show(this,
                Loc.T("cf.blacklistOne", mail.From),
                Loc.T("dlg.blacklist"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            return;

        lvMessages.Enabled = false;
        tsBulk.Enabled = false;
        UseWaitCursor = true;
        try
        {
            var progress = new Progress<string>(m => lblStatus.Text = m);
            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(5));
            string errMsg = "";
            bool trashed = false;
            // Trash errors only set errMsg here, so the sender lookup and purge still run after a
            // failed trash.
            try
            {
                var res = await ImapService.MoveManyToTrashAsync(folder.Account,
                    new[] { new ImapService.MailRef(mail.FolderPath, mail.UniqueId, mail.MessageId) },
                    progress, cts.Token);
                trashed = res.Changed;
                if (!res.Changed) errMsg = res.Message;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            string senderAddr = mail.FromAddress;
            if (string.IsNullOrEmpty(senderAddr))
            {
                senderAddr = _openMessage?.From.Mailboxes.FirstOrDefault()?.Address ?? "";
            }
            if (string.IsNullOrEmpty(senderAddr))
            {
                try
                {
                    // Shares the five-minute token with the trash and purge calls instead of a
                    // separate limit.
                    senderAddr = await ImapService.GetSenderAddressAsync(folder.Account, mail.FolderPath,
                        mail.UniqueId, mail.MessageId, cts.Token);
                }
                catch { }
            }
            senderAddr = senderAddr.Trim().ToLowerInvariant();
            int purged = 0;
            if (senderAddr.Length > 0)
            {
                purged = await ImapService.BlacklistPurgeAsync(folder.Account, senderAddr, progress, cts.Token);
                // The address is stored only after the purge returns, so if the purge throws, the
                // outer catch runs and nothing is recorded.
                BlacklistStore.Add(folder.Account.Id, senderAddr);
            }
            // Removes the row locally by uid and case-insensitive folder path, then clears its
            // check mark and cache entry before the folder reload.
            _view.RemoveAll(m => m.Uid == mail.Uid && string.Equals(m.FolderPath, mail.FolderPath, StringComparison.OrdinalIgnoreCase));
            _checkedKeys.Remove((mail.FolderPath, mail.Uid));
            RemoveFromCache(folder, mail);
            ClearDetail();
            await LoadFolderAsync(folder);
            SelectTopAndOpen();
            // For example, a trashed message plus 4 purged gives a total of 5, while a failed
            // trash uses the error form, which reports only the purged count.
            var total = (trashed ? 1 : 0) + purged;
            lblStatus.Text = senderAddr.Length > 0
                ? (errMsg.Length > 0 ? Loc.T("st.blSelResolvedTrashErr", senderAddr, purged, errMsg) : Loc.T("st.blSelResolved", senderAddr, total))
                : (errMsg.Length > 0 ? Loc.T("st.blCantProcess", errMsg) : Loc.T("st.blNoAddress"));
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
}
