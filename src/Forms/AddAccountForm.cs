/*
 * A dialog that collects one mail account's settings, starting blank or from an existing account,
 * and hands back a new EmailAccount through Account once the user saves. The constructor lays out
 * label and control pairs in a two-column grid, loads the values and wires the events. Choosing
 * the sign-in method toggles which fields apply, typing the address fills server settings for
 * known providers, and the Microsoft button signs in and fills the address. Test and Save both
 * build an account with BuildAccount and check it with Validate before trying an IMAP connection;
 * Save can still accept an account whose connection failed if the user agrees.
 */
using MimeKit;
using PelneVel.Models;
using PelneVel.Services;

namespace PelneVel.Forms;

/// <summary>Adds an account or edits one; Account is the new object, keeping the Id when editing.</summary>
public class AddAccountForm : Form
{
    /// <summary>
    /// Choices for the check interval in minutes, matched by index to the _interval combo; 0 is
    /// shown as off.
    /// </summary>
    private static readonly int[] Intervals = { 0, 1, 5, 15, 30, 60 };

    /// <summary>
    /// The account being edited, or null when adding; it decides the title, the note about keeping
    /// the password, and which Id and stored password BuildAccount reuses.
    /// </summary>
    private readonly EmailAccount? _editing;
    /// <summary>
    /// Filled from the edited account and replaced by a successful Microsoft sign-in; BuildAccount
    /// stores it only for the Microsoft method.
    /// </summary>
    private string _oauthUserId;
    /// <summary>
    /// Two columns: each Row call adds a label and then a control, so they land in column 0 and
    /// column 1.
    /// </summary>
    private readonly TableLayoutPanel _grid = new() { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(10) };
    private readonly ToolTip _tips = new();
    private readonly ComboBox _auth = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
    private readonly TextBox _displayName = new() { Width = 260 };
    private readonly Label _emailLabel = new() { AutoSize = true };
    private readonly TextBox _email = new() { Width = 260 };
    private readonly Label _passwordLabel = new() { AutoSize = true };
    private readonly TextBox _password = new() { Width = 260, UseSystemPasswordChar = true };
    private readonly Label _clientIdLabel = new() { AutoSize = true };
    private readonly TextBox _clientId = new() { Width = 260 };
    private readonly Button _msSignIn = new() { AutoSize = true };
    private readonly ComboBox _interval = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
    private readonly TextBox _imapHost = new() { Width = 260 };
    private readonly NumericUpDown _imapPort = new() { Minimum = 1, Maximum = 65535, Value = 993, Width = 80 };
    private readonly CheckBox _imapSsl = new() { AutoSize = true, Checked = true };
    private readonly TextBox _smtpHost = new() { Width = 260 };
    private readonly NumericUpDown _smtpPort = new() { Minimum = 1, Maximum = 65535, Value = 587, Width = 80 };
    private readonly CheckBox _smtpSsl = new() { AutoSize = true };
    private readonly TextBox _username = new() { Width = 260 };
    private readonly Label _hint = new() { AutoSize = true, MaximumSize = new Size(380, 0), ForeColor = SystemColors.GrayText };
    private readonly Label _status = new() { AutoSize = true, MaximumSize = new Size(380, 0) };
    private readonly Button _test = new() { AutoSize = true };
    private readonly Button _save = new() { AutoSize = true };

    /// <summary>
    /// Set only when SaveAsync closes the dialog with OK; it stays null on cancel.
    /// </summary>
    public EmailAccount? Account { get; private set; }

    public AddAccountForm(EmailAccount? account)
    {
        _editing = account;
        _oauthUserId = account?.OAuthUserId ?? "";
        Text = Loc.T(account == null ? "aa.title.add" : "aa.title.edit");
        Size = new Size(560, 640);
        StartPosition = FormStartPosition.CenterParent;
        _auth.Items.AddRange(new object[] { Loc.T("aa.authPassword"), Loc.T("aa.authMs") });
        // One entry per Intervals value, in the same order, so a selected index maps straight back
        // into the array.
        _interval.Items.AddRange(Intervals.Select(m => m == 0 ? Loc.T("aa.interval.off") : Loc.T("aa.interval.every", m)).ToArray<object>());
        _clientIdLabel.Text = Loc.T("aa.clientId");
        _tips.SetToolTip(_clientId, Loc.T("aa.clientId.ph"));
        _tips.SetToolTip(_username, Loc.T("aa.username.ph"));
        _msSignIn.Text = Loc.T("aa.btn.msSignIn");
        _imapSsl.Text = _smtpSsl.Text = Loc.T("aa.ssl");
        _test.Text = Loc.T("act.testConn");
        _save.Text = Loc.T("act.save");
        var cancel = new Button { Text = Loc.T("act.cancel"), AutoSize = true, DialogResult = DialogResult.Cancel };

        Row(Loc.T("aa.auth"), _auth);
        Row(Loc.T("aa.displayName"), _displayName);
        Row(_emailLabel, _email);
        Row(_passwordLabel, _password);
        Row(_clientIdLabel, _clientId);
        // This row has no label, so Row puts an empty one in its place.
        Row((Label?)null, _msSignIn);
        Row(Loc.T("aa.update"), _interval);
        Row((Label?)null, new Label { Text = Loc.T("aa.advanced"), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
        Row(Loc.T("aa.imapHost"), _imapHost);
        Row(Loc.T("aa.port"), Pair(_imapPort, _imapSsl));
        Row(Loc.T("aa.smtpHost"), _smtpHost);
        Row(Loc.T("aa.port"), Pair(_smtpPort, _smtpSsl));
        Row(Loc.T("aa.username"), _username);
        Row((Label?)null, _hint);
        Row((Label?)null, _status);
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
        buttons.Controls.AddRange(new Control[] { cancel, _save, _test });
        // Docked controls are laid out from the last added back, so the bottom button bar takes
        // its strip first and the grid fills what is left.
        Controls.Add(_grid);
        Controls.Add(buttons);
        CancelButton = cancel;

        // The client id comes from OAuthConfigStore, not from the account, so the same value shows
        // whichever account is opened.
        _clientId.Text = OAuthConfigStore.Load().MicrosoftClientId ?? "";
        _auth.SelectedIndexChanged += (_, __) => UpdateAuthFields();
        _email.TextChanged += (_, __) => Autofill();
        _msSignIn.Click += async (_, __) => await SignInAsync();
        _test.Click += async (_, __) => await TestAsync();
        _save.Click += async (_, __) => await SaveAsync();

        // A fresh EmailAccount supplies the default values when adding.
        var a = account ?? new EmailAccount();
        _auth.SelectedIndex = a.Auth == AuthMethod.MicrosoftOAuth ? 1 : 0;
        _displayName.Text = a.DisplayName;
        // Setting the address fires Autofill through the handler above, so provider defaults land
        // in the server fields first; when editing, the lines below then overwrite them with the
        // stored settings.
        _email.Text = a.EmailAddress;
        // An interval that is not in Intervals gives IndexOf −1, which Math.Max turns into 0, the
        // off entry; a stored 10 minutes is shown, and later saved, as off.
        _interval.SelectedIndex = Math.Max(0, Array.IndexOf(Intervals, a.CheckIntervalMinutes));
        if (account != null)
        {
            _imapHost.Text = a.ImapHost;
            _imapPort.Value = a.ImapPort;
            _imapSsl.Checked = a.ImapUseSsl;
            _smtpHost.Text = a.SmtpHost;
            _smtpPort.Value = a.SmtpPort;
            _smtpSsl.Checked = a.SmtpUseSsl;
            // A username equal to the address is shown blank; BuildAccount puts the address back
            // when the box is blank, so both cases round-trip.
            _username.Text = a.Username == a.EmailAddress ? "" : a.Username;
        }
        // Brings the labels and fields that depend on the method in line with the loaded values,
        // including the edit-only password note.
        UpdateAuthFields();
    }

    /// <summary>
    /// Wraps a text in a label; a null text gives a null label, which the other overload handles.
    /// </summary>
    private void Row(string? label, Control control) => Row(label == null ? null : new Label { Text = label, AutoSize = true }, control);

    /// <summary>
    /// Adds one grid row; a null label becomes an empty placeholder so that the control still lands
    /// in the second column.
    /// </summary>
    private void Row(Label? label, Control control)
    {
        if (label != null) { label.Anchor = AnchorStyles.Left; label.AutoSize = true; label.MaximumSize = new Size(200, 0); }
        _grid.Controls.Add(label ?? new Label { AutoSize = true });
        _grid.Controls.Add(control);
    }

    /// <summary>
    /// Groups two controls into one grid cell, such as a port box and its SSL check box.
    /// </summary>
    private static Control Pair(Control a, Control b)
    {
        var panel = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty };
        panel.Controls.AddRange(new[] { a, b });
        return panel;
    }

    /// <summary>
    /// Index 1 is the Microsoft entry added to _auth in the constructor; index 0 is the password
    /// method.
    /// </summary>
    private bool IsMicrosoft => _auth.SelectedIndex == 1;

    private void UpdateAuthFields()
    {
        _emailLabel.Text = Loc.T(IsMicrosoft ? "aa.email.oauth" : "aa.email");
        _passwordLabel.Text = Loc.T("aa.password") + (_editing != null ? " (" + Loc.T("aa.password.keep") + ")" : "");
        // Microsoft sign-in needs no password, and the address comes only from sign-in, so it is
        // read-only.
        _password.Enabled = _passwordLabel.Enabled = !IsMicrosoft;
        _clientId.Visible = _clientIdLabel.Visible = _msSignIn.Visible = IsMicrosoft;
        _email.ReadOnly = IsMicrosoft;
    }

    // Server settings follow a known provider as the address is typed.
    private void Autofill()
    {
        string email = _email.Text.Trim();
        var imap = ProviderDefaults.ForEmail(email);
        if (imap == null)
        {
            // The unknown-provider hint appears only once something follows the @: "me@" gives
            // none, "me@host" gives the hint, and no @ clears it; the server fields are left as
            // they are.
            _hint.Text = email.Contains('@') && !email.EndsWith("@") ? Loc.T("aa.hint.unknownProvider") : "";
            return;
        }
        // The null-forgiving operator assumes that a provider with IMAP defaults also has SMTP
        // defaults.
        var smtp = ProviderDefaults.SmtpForEmail(email)!;
        _imapHost.Text = imap.Host;
        _imapPort.Value = imap.Port;
        _imapSsl.Checked = imap.UseSsl;
        _smtpHost.Text = smtp.Host;
        _smtpPort.Value = smtp.Port;
        _smtpSsl.Checked = smtp.UseSsl;
        _hint.Text = Loc.T("aa.hint.autofill", imap.Host);
    }

    /// <summary>
    /// Runs the Microsoft sign-in and, on success, takes the returned address and user id; every
    /// outcome is reported in _status.
    /// </summary>
    private async Task SignInAsync()
    {
        _status.Text = Loc.T("aa.st.msWaiting");
        try
        {
            // The typed client id, blank included, is saved to OAuthConfigStore before
            // ResolveClientId is called.
            OAuthConfigStore.Save(new OAuthConfig { MicrosoftClientId = _clientId.Text.Trim() });
            var (email, userId) = await MicrosoftOAuthService.SignInAsync(MicrosoftOAuthService.ResolveClientId());
            // Both values are needed: the address for the form and the user id for the stored
            // account.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(userId)) { _status.Text = Loc.T("aa.st.msNoInfo"); return; }
            _oauthUserId = userId;
            // Setting the address also runs Autofill, so the server settings follow the signed-in
            // account.
            _email.Text = email;
            _status.Text = "";
        }
        catch (Exception ex) { _status.Text = Loc.T("aa.st.msFail", ex.Message); }
    }

    /// <summary>The account the fields describe; a blank password keeps the stored one when editing.</summary>
    private EmailAccount BuildAccount()
    {
        string email = _email.Text.Trim();
        // Id keeps the edited account's value, or is a new GUID in N format (32 hex digits, no
        // dashes); a blank username falls back to the address, and no interval selection to index
        // 0.
        return new EmailAccount
        {
            Id = _editing?.Id ?? Guid.NewGuid().ToString("N"),
            DisplayName = _displayName.Text.Trim(),
            EmailAddress = email,
            Auth = IsMicrosoft ? AuthMethod.MicrosoftOAuth : AuthMethod.Password,
            OAuthUserId = IsMicrosoft ? _oauthUserId : "",
            Password = IsMicrosoft ? "" : _password.Text.Length > 0 ? _password.Text : _editing?.Password ?? "",
            ImapHost = _imapHost.Text.Trim(),
            ImapPort = (int)_imapPort.Value,
            ImapUseSsl = _imapSsl.Checked,
            SmtpHost = _smtpHost.Text.Trim(),
            SmtpPort = (int)_smtpPort.Value,
            SmtpUseSsl = _smtpSsl.Checked,
            Username = _username.Text.Trim() is { Length: > 0 } user ? user : email,
            CheckIntervalMinutes = Intervals[Math.Max(0, _interval.SelectedIndex)],
        };
    }

    /// <summary>
    /// Returns the first problem as a localized message, or null when the account may be tried. For
    /// the Microsoft method a bad address means no sign-in has filled it, so the sign-in message is
    /// shown instead.
    /// </summary>
    private string? Validate(EmailAccount a)
    {
        // Needs both a successful parse and an @ in the address part, so a bare name that parses
        // is still refused.
        if (!MailboxAddress.TryParse(a.EmailAddress, out var parsed) || !parsed.Address.Contains('@'))
            return Loc.T(IsMicrosoft ? "aa.st.msNoInfo" : "aa.err.email");
        // The password is checked after BuildAccount's fallback, so a blank box passes when
        // editing if a password is stored.
        if (!IsMicrosoft && a.Password.Length == 0) return Loc.T("aa.err.password");
        // The IMAP host is empty when the provider is unknown and no host was typed.
        if (a.ImapHost.Length == 0) return Loc.T("aa.err.imapNotFound");
        return null;
    }

    /// <summary>
    /// Checks the fields and tries an IMAP connection without saving; the button stays disabled
    /// meanwhile so clicks cannot overlap.
    /// </summary>
    private async Task TestAsync()
    {
        var account = BuildAccount();
        if (Validate(account) is { } error) { _status.Text = error; return; }
        _status.Text = Loc.T("aa.st.testing");
        _test.Enabled = false;
        try
        {
            await ImapService.TestConnectionAsync(account);
            _status.Text = Loc.T("aa.st.testOk");
        }
        catch (Exception ex) { _status.Text = Loc.T("aa.st.testFail", ex.Message); }
        finally { _test.Enabled = true; }
    }

    /// <summary>
    /// Like TestAsync, but a passing test saves at once and a failing one asks whether to save
    /// anyway.
    /// </summary>
    private async Task SaveAsync()
    {
        var account = BuildAccount();
        if (Validate(account) is { } error) { _status.Text = error; return; }
        _status.Text = Loc.T("aa.st.verifying");
        _save.Enabled = false;
        try
        {
            await ImapService.TestConnectionAsync(account);
        }
        catch (Exception ex)
        {
            _status.Text = Loc.T("aa.st.testFail", ex.Message);
            // Any answer other than Yes leaves the dialog open with Save enabled again.
            if (MessageBox.Show(this, Loc.T("aa.dlg.verifyFailed"), Loc.T("aa.dlg.verifyFailed.title"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                _save.Enabled = true;
                return;
            }
        }
        // Reached after a passing test or a Yes; this is the only place Account is set.
        Account = account;
        DialogResult = DialogResult.OK;
        Close();
    }
}
