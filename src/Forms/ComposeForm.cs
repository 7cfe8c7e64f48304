/*
 * A dialog for writing a mail and sending it through SmtpService from the account chosen in From.
 * Given an original message, FillFromOriginal prepares a reply, a reply to all or a forward:
 * subject prefix, recipients, quoted text and, for a forward, the original attachments. Sending
 * builds the MimeMessage with BuildMessage, where address parsing can fail, hands it to
 * SmtpService and closes with OK on success. The HTML can be previewed in a WebView2 that is
 * created the first time the preview tab is opened.
 */
using Microsoft.Web.WebView2.WinForms;
using MimeKit;
using PelneVel.Models;
using PelneVel.Services;

namespace PelneVel.Forms;

/// <summary>Writes a new mail, a reply, a reply to all or a forward, and sends it over SMTP.</summary>
public class ComposeForm : Form
{
    public enum Mode { New, Reply, ReplyAll, Forward }

    private readonly List<EmailAccount> _accounts;
    /// <summary>
    /// The message being answered or forwarded; null for a new mail.
    /// </summary>
    private readonly MimeMessage? _original;
    private readonly Mode _mode;
    private readonly ToolTip _tips = new();
    private readonly ComboBox _from = new() { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
    private readonly TextBox _to = new() { Dock = DockStyle.Fill };
    private readonly TextBox _cc = new() { Dock = DockStyle.Fill };
    private readonly TextBox _bcc = new() { Dock = DockStyle.Fill };
    private readonly TextBox _subject = new() { Dock = DockStyle.Fill };
    private readonly TabControl _tabs = new() { Dock = DockStyle.Fill };
    private readonly TextBox _text = new() { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, AcceptsReturn = true };
    private readonly TextBox _html = new() { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, AcceptsReturn = true };
    private readonly TabPage _previewTab = new();
    /// <summary>
    /// Created by ShowPreviewAsync the first time the preview tab is selected.
    /// </summary>
    private WebView2? _preview;
    // File paths to attach, and a forward's original attachments (MimeEntity).
    private readonly ListBox _attachments = new() { Dock = DockStyle.Fill, Height = 60, FormattingEnabled = true };
    private readonly Label _status = new() { AutoSize = true };
    private readonly Button _send = new() { AutoSize = true };

    public ComposeForm(List<EmailAccount> accounts, EmailAccount? from, MimeMessage? original = null, Mode mode = Mode.New)
    {
        _accounts = accounts;
        _original = original;
        // Without an original the mode is always New, whatever was passed.
        _mode = original == null ? Mode.New : mode;
        // Reply and ReplyAll share one title.
        Text = Loc.T(_mode switch { Mode.New => "cf.title.new", Mode.Forward => "cf.title.forward", _ => "cf.title.reply" });
        Size = new Size(760, 620);
        StartPosition = FormStartPosition.CenterParent;

        var fields = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true, Padding = new Padding(6) };
        fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        foreach (var (key, box) in new (string, Control)[] { ("cf.from", _from), ("cf.to", _to), ("cf.cc", _cc), ("cf.bcc", _bcc), ("cf.subject", _subject) })
        {
            fields.Controls.Add(new Label { Text = Loc.T(key), AutoSize = true, Anchor = AnchorStyles.Left });
            fields.Controls.Add(box);
        }
        _tips.SetToolTip(_to, Loc.T("cf.to.ph"));
        _tips.SetToolTip(_html, Loc.T("cf.html.ph"));
        _from.Items.AddRange(accounts.Cast<object>().ToArray());
        // FindIndex gives −1 when from is null or not in the list, and Math.Max then picks the
        // first account.
        _from.SelectedIndex = Math.Max(0, accounts.FindIndex(a => a.Id == from?.Id));

        var textTab = new TabPage(Loc.T("cf.tab.text"));
        textTab.Controls.Add(_text);
        var htmlTab = new TabPage(Loc.T("cf.tab.html"));
        htmlTab.Controls.Add(_html);
        _previewTab.Text = Loc.T("cf.tab.preview");
        _tabs.TabPages.AddRange(new[] { textTab, htmlTab, _previewTab });
        // The preview is redrawn each time its tab is selected, so it shows the current HTML or
        // text.
        _tabs.SelectedIndexChanged += async (_, __) => { if (_tabs.SelectedTab == _previewTab) await ShowPreviewAsync(); };

        var attach = new Button { Text = Loc.T("act.attach"), AutoSize = true };
        attach.Click += (_, __) => AddFiles();
        var remove = new Button { Text = Loc.T("act.removeAttach"), AutoSize = true };
        remove.Click += (_, __) => { if (_attachments.SelectedIndex >= 0) _attachments.Items.RemoveAt(_attachments.SelectedIndex); };
        _send.Text = Loc.T("act.send");
        _send.Click += async (_, __) => await SendAsync();
        var cancel = new Button { Text = Loc.T("act.cancel"), AutoSize = true, DialogResult = DialogResult.Cancel };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
        buttons.Controls.AddRange(new Control[] { cancel, _send, remove, attach, _status });
        // Forwarded parts show their file name, or ? when they have none; file paths are strings
        // and show as they are.
        _attachments.Format += (_, e) => { if (e.ListItem is MimePart part) e.Value = part.FileName ?? "?"; };
        var attachPanel = new Panel { Dock = DockStyle.Bottom, Height = 64 };
        attachPanel.Controls.Add(_attachments);

        // Docking runs from the last added control back: fields takes the top, buttons the bottom,
        // the attachment panel sits above the buttons and the tabs fill the rest.
        Controls.Add(_tabs);
        Controls.Add(attachPanel);
        Controls.Add(buttons);
        Controls.Add(fields);
        CancelButton = cancel;
        if (original != null) FillFromOriginal(original, from);
    }

    /// <summary>Addresses, subject, quote and, for a forward, the original attachments.</summary>
    private void FillFromOriginal(MimeMessage original, EmailAccount? account)
    {
        string own = account?.EmailAddress ?? "";
        // Used only for reply-all, to drop the sender's own address, compared case-insensitively,
        // from the original To and Cc.
        bool NotOwn(MailboxAddress m) => !m.Address.Equals(own, StringComparison.OrdinalIgnoreCase);
        string subject = original.Subject ?? "";
        var header = new System.Text.StringBuilder()
            .Append(Loc.T("cf.quote.from")).Append(original.From).Append("\r\n")
            .Append(Loc.T("cf.quote.date")).Append(original.Date.LocalDateTime.ToString("f")).Append("\r\n");
        string body = (original.TextBody ?? "").TrimEnd();
        if (_mode == Mode.Forward)
        {
            // A subject that already starts with Fwd:, in any case, is kept; otherwise the prefix
            // is added.
            _subject.Text = subject.StartsWith("Fwd:", StringComparison.OrdinalIgnoreCase) ? subject : "Fwd: " + subject;
            header.Append(Loc.T("cf.quote.to")).Append(original.To).Append("\r\n")
                .Append(Loc.T("cf.quote.subject")).Append(subject).Append("\r\n\r\n");
            _text.Text = Loc.T("cf.quote.forwarded") + header + body;
            // These are MimeEntity objects, which BuildMessage attaches as they are.
            _attachments.Items.AddRange(original.Attachments.ToArray<object>());
            return;
        }
        _subject.Text = subject.StartsWith("Re:", StringComparison.OrdinalIgnoreCase) ? subject : "Re: " + subject;
        // Reply-To wins over From when it holds any address.
        var to = (original.ReplyTo.Count > 0 ? original.ReplyTo : original.From).Mailboxes.ToList();
        if (_mode == Mode.ReplyAll)
        {
            to.AddRange(original.To.Mailboxes.Where(NotOwn));
            _cc.Text = string.Join(", ", original.Cc.Mailboxes.Where(NotOwn));
        }
        // Duplicates are removed by lower-cased address, keeping the first: From a@x and To A@x
        // give just a@x.
        _to.Text = string.Join(", ", to.GroupBy(m => m.Address.ToLowerInvariant()).Select(g => g.First()));
        // Each line of the original text gets "> " after its trailing carriage return is removed,
        // and two blank lines above the quote leave room for the reply.
        _text.Text = "\r\n\r\n" + header + string.Join("\r\n", body.Split('\n').Select(l => "> " + l.TrimEnd('\r')));
    }

    private void AddFiles()
    {
        using var dlg = new OpenFileDialog { Multiselect = true };
        // Selected paths are added as strings; the files are read only when BuildMessage attaches
        // them.
        if (dlg.ShowDialog(this) == DialogResult.OK) _attachments.Items.AddRange(dlg.FileNames);
    }

    /// <summary>
    /// Shows the HTML box when it has non-blank content, otherwise the plain text HTML-encoded
    /// inside pre; any failure, WebView2 setup included, goes to _status.
    /// </summary>
    private async Task ShowPreviewAsync()
    {
        try
        {
            if (_preview == null)
            {
                _preview = new WebView2 { Dock = DockStyle.Fill };
                _previewTab.Controls.Add(_preview);
                await _preview.EnsureCoreWebView2Async(await AppWeb.EnvAsync());
                // Scripts are turned off before the first navigation, so typed HTML is shown
                // without running script.
                _preview.CoreWebView2.Settings.IsScriptEnabled = false;
            }
            _preview.NavigateToString(_html.Text.Trim().Length > 0 ? _html.Text : "<pre>" + System.Net.WebUtility.HtmlEncode(_text.Text) + "</pre>");
        }
        catch (Exception ex) { _status.Text = Loc.T("cf.st.previewFail", ex.Message); }
    }

    /// <summary>The message as it will be sent; throws ParseException on a bad address.</summary>
    private MimeMessage BuildMessage(EmailAccount account)
    {
        var message = new MimeMessage();
        message.From.Add(new MailboxAddress(account.DisplayName, account.EmailAddress));
        // To, Cc and Bcc accept either ; or , between addresses; blank boxes are skipped, and a
        // bad address makes Parse throw ParseException.
        foreach (var (list, box) in new[] { (message.To, _to), (message.Cc, _cc), (message.Bcc, _bcc) })
            if (box.Text.Trim().Length > 0) list.AddRange(InternetAddressList.Parse(box.Text.Replace(';', ',')));
        message.Subject = _subject.Text;
        // Replies thread under the original: In-Reply-To is its Message-Id, and References is its
        // own chain followed by that id. Forwards and originals without a Message-Id get neither.
        if (_original != null && _mode != Mode.Forward && !string.IsNullOrEmpty(_original.MessageId))
        {
            message.InReplyTo = _original.MessageId;
            message.References.AddRange(_original.References);
            message.References.Add(_original.MessageId);
        }
        // The text body is always set; an HTML part is added only when the HTML box is not blank.
        var builder = new BodyBuilder { TextBody = _text.Text };
        if (_html.Text.Trim().Length > 0) builder.HtmlBody = _html.Text;
        foreach (var item in _attachments.Items)
        {
            // Forwarded parts are reattached as objects; any other item is a file path that
            // BodyBuilder reads from disk.
            if (item is MimeEntity entity) builder.Attachments.Add(entity);
            else builder.Attachments.Add((string)item);
        }
        message.Body = builder.ToMessageBody();
        return message;
    }

    private async Task SendAsync()
    {
        if (_from.SelectedItem is not EmailAccount account) return;
        // One recipient in any of the three boxes is enough.
        if ((_to.Text + _cc.Text + _bcc.Text).Trim().Length == 0) { _status.Text = Loc.T("cf.st.needRecipient"); return; }
        MimeMessage message;
        // Address errors get their own message; any other build failure, such as an unreadable
        // attachment file, is reported as a send failure.
        try { message = BuildMessage(account); }
        catch (ParseException ex) { _status.Text = Loc.T("cf.st.addressErr", ex.Message); return; }
        catch (Exception ex) { _status.Text = Loc.T("cf.st.sendFail", ex.Message); return; }
        _status.Text = Loc.T("cf.st.sending");
        _send.Enabled = false;
        try
        {
            await SmtpService.SendAsync(account, message);
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            _status.Text = Loc.T("cf.st.sendFail", ex.Message);
            // Send is enabled again only on failure, since success closes the dialog.
            _send.Enabled = true;
        }
    }
}
