/*
 * A dialog that shows one account's blocked sender addresses from BlacklistStore, sorted, and
 * removes the selected ones. Each removal goes to the store, and Reload then rebuilds the whole
 * list from it, so the view keeps no copy of its own.
 */
using PelneVel.Services;

namespace PelneVel.Forms;

/// <summary>Lists an account's blocked senders and takes the selected ones off the list.</summary>
public class BlacklistForm : Form
{
    /// <summary>
    /// The key for every BlacklistStore call; the email is used only in the title.
    /// </summary>
    private readonly string _accountId;
    private readonly ListView _list = new() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
    private readonly Label _count = new() { Dock = DockStyle.Bottom, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
    private readonly Button _remove = new() { AutoSize = true };

    public BlacklistForm(string accountId, string email)
    {
        _accountId = accountId;
        Text = Loc.T("bl.title", email);
        Size = new Size(460, 420);
        StartPosition = FormStartPosition.CenterParent;
        _list.Columns.Add(Loc.T("bl.blockedAddress"), 400);
        _remove.Text = Loc.T("act.unblacklistSel");
        _remove.Click += (_, __) => RemoveSelected();
        var close = new Button { Text = Loc.T("act.close"), AutoSize = true, DialogResult = DialogResult.Cancel };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
        buttons.Controls.AddRange(new Control[] { close, _remove });
        Controls.Add(_list);
        Controls.Add(_count);
        Controls.Add(buttons);
        CancelButton = close;
        Reload();
    }

    /// <summary>
    /// Rebuilds the list from the store in sorted order and updates the count line; Remove is
    /// disabled when nothing is listed.
    /// </summary>
    private void Reload()
    {
        _list.Items.Clear();
        foreach (var address in BlacklistStore.Load(_accountId).OrderBy(a => a))
            _list.Items.Add(address);
        _count.Text = _list.Items.Count == 0 ? Loc.T("bl.empty") : Loc.T("bl.count", _list.Items.Count);
        _remove.Enabled = _list.Items.Count > 0;
    }

    private void RemoveSelected()
    {
        // The store changes while the selection is being read, but the list itself is only rebuilt
        // afterwards, so the collection being looped over does not change.
        foreach (ListViewItem item in _list.SelectedItems)
            BlacklistStore.Remove(_accountId, item.Text);
        Reload();
    }
}
