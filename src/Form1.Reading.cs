/*
 * Drives the message list and the reading pane. The list runs in virtual mode: rows are built on
 * demand from _view, and a row's tick state lives in _checkedKeys, keyed by folder path and Uid.
 * Selecting a single row fetches the full message in the background and fills the headers, the
 * text body, the HTML view and the attachment buttons, then marks the mail seen. _detailToken lets
 * a newer selection discard an older fetch that is still running. The attachment and HTML actions
 * work on _openMessage, which holds the last message loaded.
 */
using System.Diagnostics;
using System.IO;
using PelneVel.Models;
using PelneVel.Services;
using MimeKit;

namespace PelneVel;

/// <summary>The message list and the reading pane.</summary>
public partial class Form1 : Form
{
    private void lvMessages_RetrieveVirtualItem(object? sender, RetrieveVirtualItemEventArgs e)
    {
        // Out-of-range indexes still get an item with five blank cells, one per column, so the
        // virtual list never receives a null item.
        if (e.ItemIndex < 0 || e.ItemIndex >= _view.Count) { e.Item = new ListViewItem(new[] { "", "", "", "", "" }); return; }
        var m = _view[e.ItemIndex];
        // The first cell shows the tick glyph, followed by " +" when the mail has attachments.
        var item = new ListViewItem((_checkedKeys.Contains((m.FolderPath, m.Uid)) ? "☑" : "☐") + (m.HasAttachments ? " +" : ""));
        item.SubItems.Add(m.From);
        item.SubItems.Add(string.IsNullOrWhiteSpace(m.Subject) ? Loc.T("hdr.noSubject") : m.Subject);
        item.SubItems.Add(m.Date.LocalDateTime.ToString("g"));
        item.SubItems.Add(m.FolderPath);
        // Unread rows use the bold font that was derived from the tree's font.
        if (!m.Seen) item.Font = _accountNodeFont;
        e.Item = item;
        // Asking for the last row pages in older mail while the server has more; not while the
        // folder itself is still being refreshed, whose cache the page would build on.
        if (e.ItemIndex == _view.Count - 1 && _moreAvailable && !_loadingMore && !_folderSpinner.Running)
            BeginInvoke(new Action(() => _ = LoadMoreAsync()));
    }

    private void lvMessages_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (_suppressSelectionReload) return;
        // A detail load happens only when a folder is open and exactly one row is selected.
        // Otherwise the pane is cleared.
        if (_currentFolder is FolderRef folder && SelectedMail() is { } mail) _ = LoadDetailAsync(folder, mail);
        else ClearDetail();
        UpdateBulkButtons();
    }

    // Ticks a row by a click in the first column.
    private void lvMessages_MouseUp(object? sender, MouseEventArgs e)
    {
        // Only a left click whose X position lies within the first column's width toggles a tick.
        // Clicks elsewhere just select the row.
        if (e.Button != MouseButtons.Left || e.X >= chAttachment.Width) return;
        if (lvMessages.HitTest(e.Location).Item is { } item) ToggleTick(item.Index);
    }

    // A right click selects the row under the pointer before the menu opens.
    private void lvMessages_MouseDown(object? sender, MouseEventArgs e)
    {
        // Selecting the row raises SelectedIndexChanged, which loads that mail, so the context
        // menu acts on the row that was clicked.
        if (e.Button != MouseButtons.Right || lvMessages.HitTest(e.Location).Item is not { } item) return;
        lvMessages.SelectedIndices.Clear();
        lvMessages.SelectedIndices.Add(item.Index);
    }

    private void ToggleTick(int index)
    {
        if (index < 0 || index >= _view.Count) return;
        var key = (_view[index].FolderPath, _view[index].Uid);
        // Remove returns false when the key is absent, so a single call both unticks and, failing
        // that, ticks.
        if (!_checkedKeys.Remove(key)) _checkedKeys.Add(key);
        // A virtual list does not know the tick set changed, so the row is redrawn explicitly.
        lvMessages.RedrawItems(index, index, false);
        UpdateBulkButtons();
    }

    private async Task LoadDetailAsync(FolderRef folder, MailSummary mail)
    {
        // ClearDetail bumps _detailToken before the token is captured. Any earlier load still
        // awaiting its fetch then sees a mismatch and drops its result.
        ClearDetail();
        int token = _detailToken;
        // The loading text gives way to what the status said before, unless something newer
        // (such as an action's result) has replaced it meanwhile.
        string before = lblStatus.Text;
        lblStatus.Text = Loc.T("st.loading");
        try
        {
            // One 60-second budget covers both the fetch and the later mark-seen call.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            var msg = await Task.Run(() => ImapService.GetMessageAsync(folder.Account, mail.FolderPath, mail.UniqueId, cts.Token));
            if (token != _detailToken || IsDisposed) return;
            _openMessage = msg;
            var attachments = msg.Attachments.OfType<MimePart>().ToList();
            // A mail absent from _view was opened from a search. Its subject gets a marker, and
            // the list actions stay disabled.
            bool listed = _view.Contains(mail);
            var lines = new List<string>
            {
                (string.IsNullOrWhiteSpace(msg.Subject) ? Loc.T("hdr.noSubject") : msg.Subject)
                    + (listed ? "" : "  " + Loc.T("hdr.searchResult")),
                Loc.T("hdr.from") + ": " + msg.From,
                Loc.T("hdr.to") + ": " + msg.To,
            };
            if (msg.Cc.Count > 0) lines.Add(Loc.T("hdr.cc") + ": " + msg.Cc);
            if (msg.Bcc.Count > 0) lines.Add(Loc.T("hdr.bcc") + ": " + msg.Bcc);
            if (msg.ReplyTo.Count > 0) lines.Add(Loc.T("hdr.replyTo") + ": " + msg.ReplyTo);
            lines.Add(Loc.T("hdr.date") + ": " + mail.Date.LocalDateTime.ToString("f"));
            if (attachments.Count > 0) lines.Add(Loc.T("hdr.attachments") + ": " + string.Join(", ", attachments.Select(a => a.FileName)));
            txtHeaders.Text = string.Join("\n", lines);
            txtBody.Text = msg.TextBody ?? Loc.T("body.none");
            tabBody.SelectedTab = tabText;
            if (msg.HtmlBody != null)
            {
                ShowHtml(msg.HtmlBody);
                // The HTML tab is chosen only if it is still among the tab pages. Otherwise the
                // text tab set just above stays selected.
                if (tabBody.TabPages.Contains(tabHtml)) tabBody.SelectedTab = tabHtml;
            }
            foreach (var part in attachments)
            {
                var button = new Button { Text = part.FileName ?? "?", AutoSize = true, Tag = part };
                button.Click += (_, __) => OpenAttachment(part);
                flpAttachments.Controls.Add(button);
            }
            flpAttachments.Visible = attachments.Count > 0;
            SetDetailButtons(true, listed, msg.HtmlBody != null, attachments.Count > 0);
            if (lblStatus.Text == Loc.T("st.loading")) lblStatus.Text = before;

            if (!mail.Seen)
            {
                // The server is updated first. The in-memory flag, the cache file, the list font
                // and the folder's unread count change only if that call returns without throwing.
                await ImapService.MarkManySeenAsync(folder.Account,
                    new[] { new ImapService.MailRef(mail.FolderPath, mail.UniqueId, mail.MessageId) }, true, null, cts.Token);
                mail.Seen = true;
                var cache = MailCache.Load(folder.Account.Id, folder.Kind);
                if (cache.Messages.Find(m => m.Uid == mail.Uid && m.FolderPath == mail.FolderPath) is { } cached)
                {
                    cached.Seen = true;
                    MailCache.Save(cache);
                }
                lvMessages.Invalidate();
                AdjustFolderUnread(folder, -1);
            }
        }
        catch (Exception ex)
        {
            // Errors from a load that has since been superseded are not reported.
            if (token == _detailToken && !IsDisposed) lblStatus.Text = Loc.T("st.detailFail", ex.Message);
        }
    }

    private void tsbAllHeaders_Click(object? sender, EventArgs e)
    {
        if (_openMessage == null) return;
        // The header dump replaces the body text and uses CRLF, since a TextBox breaks lines only
        // on "\r\n".
        txtBody.Text = string.Join("\r\n", _openMessage.Headers.Select(h => h.Field + ": " + h.Value));
        tabBody.SelectedTab = tabText;
    }

    private void tsbOpenHtml_Click(object? sender, EventArgs e)
    {
        if (_openMessage?.HtmlBody is not { } html) return;
        try
        {
            string dir = Path.Combine(Path.GetTempPath(), "PelneVel");
            Directory.CreateDirectory(dir);
            // Every open writes to the same file name in the temp folder, overwriting the previous
            // one.
            string path = Path.Combine(dir, "mail.html");
            File.WriteAllText(path, WrapHtml(html), System.Text.Encoding.UTF8);
            // UseShellExecute hands the file to whichever program the system associates with it.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, Loc.T("dlg.cantOpen"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private static string SaveAttachment(MimePart part, string dir)
    {
        // GetFileName keeps only the last path segment of the attachment's name, and any invalid
        // characters become underscores.
        string name = Path.GetFileName(part.FileName ?? "attachment");
        foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
        string path = Path.Combine(dir, name);
        // Clashes get numbered suffixes. If "report.pdf" exists, the loop tries "report (1).pdf",
        // then "report (2).pdf", until a free name is found.
        for (int i = 1; File.Exists(path); i++)
            path = Path.Combine(dir, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
        using var stream = File.Create(path);
        // DecodeTo writes the content with its transfer encoding undone.
        part.Content.DecodeTo(stream);
        return path;
    }

    private void tsbSaveAttachments_Click(object? sender, EventArgs e)
    {
        var parts = _openMessage?.Attachments.OfType<MimePart>().ToList();
        if (parts == null || parts.Count == 0) return;
        using var dlg = new FolderBrowserDialog { Description = Loc.T("att.saveTip", parts.Count) };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        SaveAttachmentsTo(parts, dlg.SelectedPath);
    }

    private void SaveAttachmentsTo(List<MimePart> parts, string dir)
    {
        try
        {
            // Saving stops at the first failure. Files already written remain, and the error goes
            // to the status bar.
            var saved = parts.Select(p => SaveAttachment(p, dir)).ToList();
            lblStatus.Text = saved.Count == 1 ? Loc.T("att.saved", saved[0]) : Loc.T("att.savedMany", saved.Count, dir);
        }
        catch (Exception ex) { lblStatus.Text = Loc.T("st.opError", ex.Message); }
    }

    // Opens one attachment from a temp copy with the program the system picks.
    private void OpenAttachment(MimePart part)
    {
        if (part.Content == null)
        {
            MessageBox.Show(this, Loc.T("att.cantRead"), Loc.T("dlg.attachOpenFailed"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        try
        {
            // Each open gets its own GUID-named folder under the temp directory.
            string dir = Path.Combine(Path.GetTempPath(), "PelneVel", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Process.Start(new ProcessStartInfo(SaveAttachment(part, dir)) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, Loc.T("att.cantOpen") + ": " + ex.Message, Loc.T("dlg.attachOpenFailed"),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
