/*
 * A dialog that runs ImapService.SearchAsync over every account or one chosen account, matching
 * the query against subject, sender or both, and lists the hits. The search runs on a worker
 * thread, and its progress messages come back to update the status line; messages that are not
 * per-account progress are kept as failures and added after the final count. Double-clicking a
 * single result passes its SearchHit to the callback given by the caller.
 */
using PelneVel.Models;
using PelneVel.Services;

namespace PelneVel.Forms;

/// <summary>Searches the accounts' folders by subject and/or sender; a double-click opens a hit.</summary>
public class SearchForm : Form
{
    private readonly List<EmailAccount> _accounts;
    /// <summary>
    /// Called with the hit behind a double-clicked row; the form does not open the mail itself.
    /// </summary>
    private readonly Action<ImapService.SearchHit> _open;
    private readonly TextBox _query = new() { Width = 240 };
    private readonly CheckBox _bySubject = new() { AutoSize = true, Checked = true };
    private readonly CheckBox _byFrom = new() { AutoSize = true, Checked = true };
    private readonly ComboBox _account = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
    private readonly Button _search = new() { AutoSize = true };
    private readonly ListView _results = new() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
    private readonly Label _status = new() { Dock = DockStyle.Bottom, Height = 24, TextAlign = ContentAlignment.MiddleLeft };

    public SearchForm(List<EmailAccount> accounts, Action<ImapService.SearchHit> open)
    {
        _accounts = accounts;
        _open = open;
        Text = Loc.T("sf.title");
        Size = new Size(820, 500);
        StartPosition = FormStartPosition.CenterParent;
        new ToolTip().SetToolTip(_query, Loc.T("sf.query.ph"));
        _bySubject.Text = Loc.T("sf.chk.subject");
        _byFrom.Text = Loc.T("sf.chk.from");
        // Entry 0 is a plain string, so SelectedItem is an EmailAccount only when a specific
        // account is chosen.
        _account.Items.Add(Loc.T("sf.accounts.all"));
        _account.Items.AddRange(accounts.Cast<object>().ToArray());
        _account.SelectedIndex = 0;
        _search.Text = Loc.T("act.search");
        _search.Click += async (_, __) => await SearchAsync();
        // Enter in the query box starts a search.
        AcceptButton = _search;
        foreach (var (key, width) in new[] { ("col.account", 160), ("col.from", 160), ("col.subject", 260), ("col.date", 120), ("col.folder", 100) })
            _results.Columns.Add(Loc.T(key), width);
        // Each row's Tag holds its SearchHit, set in SearchAsync.
        _results.DoubleClick += (_, __) => { if (_results.SelectedItems.Count == 1) _open((ImapService.SearchHit)_results.SelectedItems[0].Tag); };
        var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 36 };
        top.Controls.AddRange(new Control[] { _query, _bySubject, _byFrom, _account, _search });
        Controls.Add(_results);
        Controls.Add(_status);
        Controls.Add(top);
    }

    private async Task SearchAsync()
    {
        string text = _query.Text.Trim();
        if (text.Length == 0) { _status.Text = Loc.T("sf.st.enterText"); return; }
        if (!_bySubject.Checked && !_byFrom.Checked) { _status.Text = Loc.T("sf.st.pickField"); return; }
        // Searches the one chosen account, or every account when the all entry is selected.
        var accounts = _account.SelectedItem is EmailAccount one ? new List<EmailAccount> { one } : _accounts;
        if (accounts.Count == 0) { _status.Text = Loc.T("sf.st.noAccounts"); return; }
        _status.Text = Loc.T("sf.st.searching");
        _results.Items.Clear();
        _search.Enabled = false;
        var failures = new List<string>();
        // Accounts that fail are reported beside the results.
        var progress = new Progress<string>(m =>
        {
            _status.Text = m;
            // A message equal to the per-account searching text for any account counts as
            // progress; anything else is a failure. Progress<T> raises this on the UI thread
            // because it was created there.
            if (!accounts.Any(a => m == Loc.T("im.prog.searchAccount", a.EmailAddress))) failures.Add(m);
        });
        // The check boxes are read here on the UI thread, because the search itself runs inside
        // Task.Run.
        bool subject = _bySubject.Checked, from = _byFrom.Checked;
        try
        {
            var hits = await Task.Run(() => ImapService.SearchAsync(accounts, text, subject, from, progress));
            foreach (var hit in hits)
            {
                var item = new ListViewItem(new[] { hit.Account.EmailAddress, hit.Mail.From,
                    string.IsNullOrWhiteSpace(hit.Mail.Subject) ? Loc.T("hdr.noSubject") : hit.Mail.Subject,
                    hit.Mail.Date.LocalDateTime.ToString("g"), hit.Mail.FolderPath }) { Tag = hit };
                _results.Items.Add(item);
            }
            // With 3 hits and one failure, the status is the results text followed by two spaces
            // and the failure message.
            _status.Text = (hits.Count == 0 ? Loc.T("sf.st.noResults") : Loc.T("sf.st.results", hits.Count))
                + string.Concat(failures.Select(f => "  " + f));
        }
        catch (Exception ex) { _status.Text = Loc.T("sf.st.error", ex.Message); }
        finally { _search.Enabled = true; }
    }
}
