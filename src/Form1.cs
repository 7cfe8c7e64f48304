/*
 * Main-window logic for silent update checks, the HTML body viewer and ad panes, the
 * account/folder tree with unread labels, and folder loading into a virtual message list. Async
 * work runs through Task.Run and resumes on the UI thread, where IsDisposed checks drop results if
 * the form closed meanwhile. _loadToken and _loadCts make sure only the most recent folder load
 * touches the UI; _readyUpdate keeps a downloaded installer until the user agrees; _webReady and
 * _pendingHtml hold a body until WebView2 is ready. Unread counts go into MailCache first, from
 * the server or from local actions, and tree labels are then rebuilt from it. A folder shows its
 * cached view at once, then the sync result through SetView, which keeps the selection and drops
 * stale checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PelneVel.Forms;
using PelneVel.Models;
using PelneVel.Services;
using Microsoft.Web.WebView2.WinForms;

namespace PelneVel
{
    public partial class Form1 : Form
    {
        // ---------- güncelleme (arka planda sessiz kontrol) ----------
        private async Task CheckForUpdatesAsync(bool manual)
        {
            // Re-entry guard: a manual check made while another check runs returns silently, with
            // no message.
            if (_updateBusy) return;
            // Once an installer is downloaded, later checks skip the network and only ask again,
            // while still resetting the last-check time.
            if (_readyUpdate != null) { _lastUpdateCheck = DateTime.UtcNow; PromptUpdate(); return; } // zaten indirildi — sadece soruyu sor
            _updateBusy = true;
            // The time is stamped before the network call, so a failed check still counts as a
            // check.
            _lastUpdateCheck = DateTime.UtcNow;
            try
            {
                UpdateService.UpdateInfo? info;
                try
                {
                    info = await Task.Run(() => UpdateService.CheckAsync());
                    if (IsDisposed) return;
                    // A null result means no newer version; only a manual check tells the user so.
                    if (info == null) { if (manual) MessageBox.Show(this, Loc.T("upd.upToDate", UpdateService.CurrentVersion.ToString(3)), "PelneVel", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                    if (manual) lblStatus.Text = Loc.T("upd.downloading", info.Version);
                    // The download also runs for automatic checks; _readyUpdate is set only after
                    // the installer file exists.
                    string installer = await Task.Run(() => UpdateService.DownloadAsync(info));
                    if (IsDisposed) return;
                    _readyUpdate = (info, installer);
                    PromptUpdate();
                }
                catch (Exception ex) { if (manual && !IsDisposed) MessageBox.Show(this, Loc.T("upd.checkFail", ex.Message), "PelneVel", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            }
            finally { _updateBusy = false; }
        }

        /// <summary>
        /// Any answer other than Yes leaves _readyUpdate set, so the next check asks again without
        /// downloading.
        /// </summary>
        private void PromptUpdate()
        {
            // _updatePromptOpen stops a second dialog if this is reached again while the modal
            // MessageBox is still pumping messages.
            if (_readyUpdate == null || _updatePromptOpen || IsDisposed) return;
            var (info, installer) = _readyUpdate.Value;
            // With the window hidden or minimized, a tray balloon replaces the dialog and a flag
            // records that a prompt is still due.
            if (!Visible || WindowState == FormWindowState.Minimized)
            {
                _updateBalloonPending = true;
                _tray?.ShowBalloonTip(10000, Loc.T("upd.readyTitle"), Loc.T("upd.balloon", info.Version), ToolTipIcon.Info);
                return;
            }
            _updatePromptOpen = true;
            try
            {
                // English notes are used only when the language is English and NotesEn is not
                // blank; otherwise the default notes are used.
                string notes = Loc.Lang == AppLang.En && !string.IsNullOrWhiteSpace(info.NotesEn) ? info.NotesEn : info.Notes;
                // Notes are added with two trailing newlines only when non-blank, so an empty note
                // leaves no gap in the body text.
                if (MessageBox.Show(this, Loc.T("upd.readyBody", info.Version, UpdateService.CurrentVersion.ToString(3), string.IsNullOrWhiteSpace(notes) ? "" : notes.Trim() + "\n\n"), Loc.T("upd.readyTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes) return;
                // If starting the installer throws, the catch shows the error and the form stays
                // open.
                UpdateService.StartInstaller(installer);
                _exiting = true;
                if (_tray != null) _tray.Visible = false;
                Close();
            }
            catch (Exception ex) { MessageBox.Show(this, Loc.T("upd.checkFail", ex.Message), "PelneVel", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            finally { _updatePromptOpen = false; }
        }

        // Uygulamayı iki kez çalıştırınca asıl pencereyi öne getirmek için.
        internal void ActivateFromSecondInstance() => ShowFromTray();

        private void ForceForeground()
        {
            // Reading Handle on a form without one would create it, so nothing is done until the
            // handle exists.
            if (!IsHandleCreated) return;
            bool wasTop = TopMost;
            TopMost = true;     // Windows ön plan kilidini aşmak için geçici üstte tutma
            TopMost = wasTop;
            try { SetForegroundWindow(Handle); } catch { }
        }

        /// <summary>
        /// The balloon is skipped only when all hold: this form is active, not minimized, and
        /// showing this account's All Mail.
        /// </summary>
        private void NotifyNewMail(EmailAccount account)
        {
            // Kullanıcı zaten bu hesabın tüm postaları ekranındaysa kuyruk bildirimi gereksiz
            if (_currentFolder is FolderRef cur && cur.Kind == MailFolderKind.AllMail && cur.Account.Id == account.Id
                && Form.ActiveForm == this && WindowState != FormWindowState.Minimized) return;
            // Only one target is kept, so the latest new-mail balloon replaces the folder chosen
            // by any earlier one.
            _notifyTargetFolder = new FolderRef(account, MailFolderKind.AllMail);
            _tray?.ShowBalloonTip(10000, Loc.T("tray.newMail.title"), Loc.T("tray.newMail.body", account.EmailAddress), ToolTipIcon.Info);
        }

        // Spam klasöründeki postaları (Spam/Junk/Bulk) ekranda göstermez; sunucudan da Çöp Kutusu'na taşır.
        private async Task PurgeSpamOnStartupAsync(EmailAccount account)
        {
            try
            {
                // The count of moved messages comes back; zero leaves the status and the list
                // untouched.
                int moved = await Task.Run(() => ImapService.PurgeSpamToTrashAsync(account));
                if (IsDisposed) return;
                if (moved > 0)
                {
                    lblStatus.Text = Loc.T("st.spamPurged", account.EmailAddress, moved);
                    // Only this account's All Mail or Trash is reloaded, the two views whose
                    // contents the move changes.
                    if (_currentFolder is FolderRef cur && cur.Account.Id == account.Id && (cur.Kind == MailFolderKind.AllMail || cur.Kind == MailFolderKind.Trash))
                        await LoadFolderAsync(cur);
                }
            }
            catch { /* sessizce geç */ }
            finally { if (!IsDisposed) await RefreshAccountUnreadAsync(account); }
        }

        // Sunucudaki okunmamış sayılarını önbelleğe ve klasör etiketlerine yazar (açık klasörün önbelleğine dokunmaz)
        private async Task RefreshAccountUnreadAsync(EmailAccount account)
        {
            // Failures are swallowed, leaving both cached counts and labels as they were.
            try
            {
                var counts = await Task.Run(() => ImapService.GetUnreadCountsAsync(account));
                if (IsDisposed) return;
                foreach (var (kind, unread) in counts)
                {
                    // The open folder's cache is not written here, so it cannot overwrite the
                    // pieces the running sync saves; its label still updates.
                    bool isOpen = _currentFolder is FolderRef cur && cur.Account.Id == account.Id && cur.Kind == kind;
                    if (!isOpen)
                    {
                        var cache = MailCache.Load(account.Id, kind);
                        // The cache is saved only when the count changed, which avoids a disk
                        // write per folder on every refresh.
                        if (cache.UnreadCount != unread) { cache.UnreadCount = unread; MailCache.Save(cache); }
                    }
                    SetFolderNodeUnread(new FolderRef(account, kind), unread);
                }
            }
            catch { /* sessizce geç */ }
        }

        // HTML gövdesini göstermek için WebView2'yi ilk ihtiyaçta hazırla (açılışı yavaşlatmamak için)
        private async Task EnsureWebViewStartedAsync()
        {
            // The flag is set before awaiting, so repeated ShowHtml calls start init only once;
            // after a failure _webUnavailable blocks any retry.
            if (_webInitStarted) return;
            _webInitStarted = true;
            await InitWebViewAsync();
        }

        private Task<Microsoft.Web.WebView2.Core.CoreWebView2Environment> WebEnvAsync() => AppWeb.EnvAsync();

        // Yerel reklam alanları
        private async Task InitAdViewsAsync()
        {
            Microsoft.Web.WebView2.Core.CoreWebView2Environment? env;
            // If no environment can be created, both ad panes are hidden and nothing navigates.
            try { env = await WebEnvAsync(); }
            catch { webAdLeft.Visible = false; webAdRight.Visible = false; return; }
            await SetupAdViewAsync(webAdLeft, env, "https://zalraria.tr/programreklam.php?alanid=300250");
            await SetupAdViewAsync(webAdRight, env, "https://zalraria.tr/programreklam.php?alanid=72890");
        }

        private async Task SetupAdViewAsync(WebView2 wv, Microsoft.Web.WebView2.Core.CoreWebView2Environment env, string url)
        {
            // Each pane stays hidden until a navigation succeeds.
            wv.Visible = false;
            try
            {
                await wv.EnsureCoreWebView2Async(env);
                var s = wv.CoreWebView2.Settings;
                s.AreDevToolsEnabled = false; s.IsStatusBarEnabled = false; s.AreDefaultContextMenusEnabled = false; s.IsZoomControlEnabled = false;
                // A cancelled navigation still raises NavigationCompleted with IsSuccess false;
                // this flag lets that event be skipped so clicking an ad does not hide the pane.
                bool clickRedirect = false;
                wv.CoreWebView2.NewWindowRequested += (_, ev) => { ev.Handled = true; OpenExternal(ev.Uri); };
                wv.CoreWebView2.NavigationStarting += (_, ev) =>
                {
                    var u = ev.Uri ?? "";
                    // Only http(s) targets off the ad host are redirected; the ad host itself and
                    // other schemes load inside the pane.
                    if ((u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                        && !u.Contains("zalraria.tr", StringComparison.OrdinalIgnoreCase))
                    { ev.Cancel = true; clickRedirect = true; OpenExternal(u); } // reklama tıklanınca harici tarayıcı aç
                };
                wv.CoreWebView2.NavigationCompleted += (_, ev) =>
                {
                    if (clickRedirect) { clickRedirect = false; return; }
                    wv.Visible = ev.IsSuccess; // gerçek reklam geldiyse göster, yoksa gizli kalır
                };
                // If the browser process fails, the pane is hidden rather than left blank.
                wv.CoreWebView2.ProcessFailed += (_, __) => wv.Visible = false;
                wv.CoreWebView2.Navigate(url);
            }
            catch { wv.Visible = false; }
        }

        private async Task InitWebViewAsync()
        {
            try
            {
                var env = await WebEnvAsync();
                await webBody.EnsureCoreWebView2Async(env);
                var s = webBody.CoreWebView2.Settings;
                s.IsScriptEnabled = false;            // e-posta HTML'i ASLA script çalıştırmaz
                s.AreHostObjectsAllowed = false;
                s.IsWebMessageEnabled = false;
                s.AreDefaultContextMenusEnabled = true;
                s.AreDevToolsEnabled = false;
                s.IsStatusBarEnabled = false;
                // All link clicks in a body go through WebNavigationStarting, which sends web and
                // mail links outside the view.
                webBody.CoreWebView2.NavigationStarting += WebNavigationStarting;
                webBody.CoreWebView2.NewWindowRequested += (_, ev) => { ev.Handled = true; OpenExternal(ev.Uri); };
                _webReady = true;
                // Only the latest body waiting for init is shown, because ShowHtml keeps a single
                // pending slot.
                if (_pendingHtml != null) { ShowHtml(_pendingHtml); _pendingHtml = null; }
            }
            catch (Exception ex)
            {
                _webUnavailable = true;
                // With init failed, the HTML tab is removed and ShowHtml becomes a no-op for the
                // rest of the session.
                if (tabBody.TabPages.Contains(tabHtml)) tabBody.TabPages.Remove(tabHtml); // HTML sekmesini sakla
                lblStatus.Text = Loc.T("st.htmlUnavailable", ex.Message);
            }
        }

        // Gövde içindeki link tıklamaları: http(s)/mailto → harici tarayıcı; gerisi (cid:, data:) serbest
        private void WebNavigationStarting(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
        {
            string u = e.Uri ?? "";
            // Only these three schemes are cancelled; data:, about: and the file: URI from the
            // large-body path still load in the view.
            if (u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || u.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                || u.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                OpenExternal(u);
            }
        }

        private void ShowHtml(string html)
        {
            if (_webUnavailable) return;
            // Before init, each call replaces the pending body and starts init without awaiting
            // it.
            if (!_webReady) { _pendingHtml = html; _ = EnsureWebViewStartedAsync(); return; }
            string doc = WrapHtml(html);
            // Length counts UTF-16 characters; for example, a 1,500,000-character document takes
            // the temp-file path below.
            if (doc.Length < 1_400_000) { webBody.NavigateToString(doc); return; }
            // NavigateToString üst sınırı ~2 MB; çok büyük gövdelerde geçici dosyaya düş
            string dir = Path.Combine(Path.GetTempPath(), "PelneVel");
            Directory.CreateDirectory(dir);
            // One fixed file name is used, so each large body overwrites the previous one.
            string path = Path.Combine(dir, "view.html");
            File.WriteAllText(path, doc, System.Text.Encoding.UTF8);
            // The file: URI passes WebNavigationStarting because it is neither http(s) nor mailto.
            webBody.CoreWebView2.Navigate(new Uri(path).AbsoluteUri);
        }

        private static string WrapHtml(string html)
        {
            // Both tests are plain substring checks, so a full document without a charset word is
            // still wrapped inside a new body.
            bool hasHtml = html.Contains("<html", StringComparison.OrdinalIgnoreCase);
            bool hasCharset = html.Contains("charset", StringComparison.OrdinalIgnoreCase);
            if (hasHtml && hasCharset) return html;
            // The wrapper forces UTF-8, sends no referrer for remote images and limits image width
            // to the pane.
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"referrer\" content=\"no-referrer\"><style>body{font-family:Segoe UI,Arial,sans-serif;font-size:14px;margin:12px;}img{max-width:100%;height:auto;}</style></head><body>" + html + "</body></html>";
        }

        private static void OpenExternal(string uri)
        {
            // Yalnızca web ve e-posta adresleri harici olarak açılır (posta içindeki dosya/program bağlantıları çalıştırılmaz)
            if (string.IsNullOrEmpty(uri)
                || !(uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                     || uri.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))) return;
            // Shell execution passes the URI to the default browser or mail client; launch errors
            // are ignored.
            try { Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true }); } catch { /* yoksay */ }
        }

        // ---------- ağaç ----------
        private void RebuildTree()
        {
            // Repainting is paused while all nodes are rebuilt, and resumes at EndUpdate.
            treeAccounts.BeginUpdate();
            treeAccounts.Nodes.Clear();
            foreach (var acc in _accounts)
            {
                // Each account node gets four fixed folder children below; the Tag holds the
                // account so GetSelectedAccount can find it.
                var accNode = new TreeNode(acc.ToString() + "  ") { Tag = acc, NodeFont = _accountNodeFont };
                accNode.Nodes.Add(MakeFolderNode(acc, MailFolderKind.AllMail));
                accNode.Nodes.Add(MakeFolderNode(acc, MailFolderKind.Sent));
                accNode.Nodes.Add(MakeFolderNode(acc, MailFolderKind.Archive));
                accNode.Nodes.Add(MakeFolderNode(acc, MailFolderKind.Trash));
                treeAccounts.Nodes.Add(accNode);
                accNode.Expand();
            }
            // Labels come from cached counts only; no server call is made here.
            RefreshAllFolderNodeCounts();
            treeAccounts.EndUpdate();
            tsbRemoveAccount.Enabled = GetSelectedAccount() != null;
            tsbBlacklist.Enabled = _accounts.Count > 0;
            tsbCompose.Enabled = _accounts.Count > 0;
        }

        private void PositionFolderSpinner()
        {
            // The spinner sits 8 pixels past the measured title text, centred vertically; with a
            // 20px label and 24px spinner, (20-24)/2 = -2, clamped to 0.
            int titleTextWidth = TextRenderer.MeasureText(lblFolderTitle.Text, lblFolderTitle.Font).Width;
            _folderSpinner.Location = new Point(lblFolderTitle.Padding.Left + titleTextWidth + 8,
                Math.Max(0, (lblFolderTitle.Height - _folderSpinner.Height) / 2));
        }

        private static TreeNode MakeFolderNode(EmailAccount account, MailFolderKind kind)
            => new TreeNode(FolderKindName(kind)) { Tag = new FolderRef(account, kind) };

        /// <summary>
        /// For example, 3 unread gives "Name  (3)", and 0 gives the bare name.
        /// </summary>
        private void SetFolderNodeText(TreeNode node, MailFolderKind kind, int unread)
            => node.Text = unread > 0 ? $"{FolderKindName(kind)}  ({unread})" : FolderKindName(kind);

        /// <summary>
        /// Nodes are matched by account Id and kind rather than by reference, so a FolderRef built
        /// elsewhere still finds its node.
        /// </summary>
        private TreeNode? FindFolderNode(FolderRef fr)
        {
            foreach (TreeNode accNode in treeAccounts.Nodes)
                foreach (TreeNode folderNode in accNode.Nodes)
                    if (folderNode.Tag is FolderRef r && r.Account.Id == fr.Account.Id && r.Kind == fr.Kind)
                        return folderNode;
            return null;
        }

        private void SetFolderNodeUnread(FolderRef fr, int unread)
        {
            var node = FindFolderNode(fr);
            // A negative count is shown as 0, and a missing node is ignored.
            if (node != null) SetFolderNodeText(node, fr.Kind, Math.Max(0, unread));
        }

        // Önbellekteki unread sayaçlarından tüm klasör etiketlerini (unread) yeniden kurar (sunucuya dokunmaz)
        private void RefreshAllFolderNodeCounts()
        {
            // One cache load per folder node, four per account.
            foreach (TreeNode accNode in treeAccounts.Nodes)
                foreach (TreeNode folderNode in accNode.Nodes)
                    if (folderNode.Tag is FolderRef r)
                        SetFolderNodeText(folderNode, r.Kind, MailCache.Load(r.Account.Id, r.Kind).UnreadCount);
        }

        // Aksiyonlardan (kalp/okundu/sil) sonra hedef klasör etiketini anında düzelt — tam yenilemeye gerek yok
        private void AdjustFolderUnread(FolderRef fr, int delta)
        {
            // A zero delta skips the load and save entirely.
            if (delta == 0) return;
            var cache = MailCache.Load(fr.Account.Id, fr.Kind);
            // The count is clamped at zero; for example, 1 unread with delta -3 gives 0.
            cache.UnreadCount = Math.Max(0, cache.UnreadCount + delta);
            MailCache.Save(cache);
            SetFolderNodeUnread(fr, cache.UnreadCount);
        }

        private EmailAccount? GetSelectedAccount()
        {
            var node = treeAccounts.SelectedNode;
            // Walks up the parents, so selecting a folder node returns its account.
            while (node != null)
            {
                if (node.Tag is EmailAccount acc) return acc;
                node = node.Parent;
            }
            return null;
        }

        private void treeAccounts_NodeMouseClick(object? sender, TreeNodeMouseClickEventArgs e)
        {
            // A right-click selects the node first, so the context menu acts on the clicked
            // account and not the old selection.
            if (e.Button == MouseButtons.Right) treeAccounts.SelectedNode = e.Node;
        }

        private void cmsAccount_Opening(object? sender, CancelEventArgs e)
        {
            // The menu does not open when no account is selected.
            e.Cancel = GetSelectedAccount() == null;
        }

        private void miEditAccount_Click(object? sender, EventArgs e)
        {
            var account = GetSelectedAccount();
            if (account == null) return;
            using (var dlg = new AddAccountForm(account))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK || dlg.Account == null) return;
                // The entry is replaced by Id; if none matches, the list is saved and rebuilt
                // unchanged.
                int idx = _accounts.FindIndex(a => a.Id == dlg.Account.Id);
                if (idx >= 0) _accounts[idx] = dlg.Account;
                AccountStore.Save(_accounts);
                RebuildTree();
                UpdateStatus();
                // The open folder is reloaded with the edited account object, so the sync uses the
                // new settings; the call is not awaited.
                if (_currentFolder != null && _currentFolder.Account.Id == account.Id)
                    _ = LoadFolderAsync(new FolderRef(dlg.Account, _currentFolder.Kind)); // yeni ayarlarla (gerekirse baştan) yükle
            }
        }

        private async void treeAccounts_AfterSelect(object? sender, TreeViewEventArgs e)
        {
            tsbRemoveAccount.Enabled = GetSelectedAccount() != null;
            if (e.Node?.Tag is FolderRef fr)
            {
                await LoadFolderAsync(fr);
            }
            else if (e.Node?.Tag is EmailAccount acc)
            {
                lblStatus.Text = acc.ToString();
            }
            // Runs only after the awaited load ends, so button state matches the new list.
            UpdateBulkButtons();
        }

        // ---------- mesaj listesi ----------
        private async Task LoadFolderAsync(FolderRef folder)
        {
            // The previous load is cancelled and its source disposed before a new one is made.
            _loadCts?.Cancel();
            _loadCts?.Dispose();
            _loadCts = new CancellationTokenSource();
            var ct = _loadCts.Token;
            // Each load takes a new token, and every continuation compares it: if load A has 5 and
            // load B has 6, A's results are dropped when it finishes.
            int token = ++_loadToken;
            _currentFolder = folder;
            _checkedKeys.Clear();
            // Set true until the sync reports otherwise, so LoadMoreAsync is not blocked by the
            // previous folder's state.
            _moreAvailable = true;
            _blacklist = BlacklistStore.Load(folder.Account.Id); // Filtrelenmiş (Spam) görünümü için kara liste (oturum kalsa bile güncel olsun)
            lblFolderTitle.Text = folder.Account.EmailAddress + "  —  " + FolderKindName(folder.Kind);
            PositionFolderSpinner();
            _folderSpinner.Start();

            var cache = MailCache.Load(folder.Account.Id, folder.Kind);
            var cached = cache.View;
            // The cached view shows at once, before any network work.
            SetView(cached);
            lblStatus.Text = cached.Count > 0 ? Loc.T("st.fromCache", cached.Count) : Loc.T("st.firstPage");

            // Partial caches are saved in the background only while this load is still the current
            // one.
            void OnCacheUpdated(FolderCache c) { if (token == _loadToken) _ = Task.Run(() => MailCache.Save(c)); } // parça parça önbelleğe yaz (kapatılsa da kayıp olmasın)
            // Created on the UI thread, so progress messages are posted back to it.
            var progress = new Progress<string>(msg => { if (token == _loadToken) lblStatus.Text = msg; });
            try
            {
                // A local copy, so a later reassignment of _blacklist does not change what this
                // sync filters.
                var blacklistSnapshot = _blacklist;
                var result = await Task.Run(() => ImapService.SyncFolderAsync(folder.Account, folder.Kind,
                    cache, ImapService.SyncMode.Refresh, blacklistSnapshot, progress, OnCacheUpdated, ct), ct);
                if (token != _loadToken) return;
                _moreAvailable = result.MoreAvailable;
                var tablo = result.Cache.View;
                SetView(tablo);
                // All labels are rebuilt from the caches because the sync may have changed unread
                // counts.
                RefreshAllFolderNodeCounts();
                lblStatus.Text = Loc.T("st.count", tablo.Count)
                    + (result.MoreAvailable ? Loc.T("st.moreHint") : Loc.T("st.allLoaded"))
                    + (result.Note == null ? "" : Loc.T("st.note", result.Note));
            }
            catch (OperationCanceledException) { } // başka bir klasöre geçildi
            catch (Exception ex) { if (token == _loadToken) lblStatus.Text = Loc.T("st.syncErr", ex.Message); }
            finally { if (token == _loadToken) _folderSpinner.Stop(); }
        }

        private async Task LoadMoreAsync()
        {
            // Skipped while already loading, after the end was reached, or with no folder open.
            if (_loadingMore || !_moreAvailable || _currentFolder is not FolderRef folder) return;
            _loadingMore = true;
            // The token is read but not bumped, so this does not cancel a refresh; a folder switch
            // still makes its result stale. No cancellation token is passed, so the sync always
            // runs to the end.
            int token = _loadToken;
            try
            {
                lblStatus.Text = Loc.T("st.olderLoading");
                var cache = MailCache.Load(folder.Account.Id, folder.Kind);
                int before = cache.View.Count;
                void OnCacheUpdated(FolderCache c) { if (token == _loadToken) _ = Task.Run(() => MailCache.Save(c)); }
                var progress = new Progress<string>(msg => { if (token == _loadToken) lblStatus.Text = msg; });
                var blacklistSnapshot = _blacklist;
                var result = await Task.Run(() => ImapService.SyncFolderAsync(folder.Account, folder.Kind,
                    cache, ImapService.SyncMode.LoadMore, blacklistSnapshot, progress, OnCacheUpdated));
                if (token != _loadToken) return;
                var tablo = result.Cache.View;
                int added = tablo.Count - before;
                // For example, 50 rows before and 50 after gives added 0, which ends paging even
                // if the server reports more, stopping repeated empty loads.
                _moreAvailable = result.MoreAvailable && added > 0;
                SetView(tablo);
                // Only this folder's label is updated, taken from the returned cache.
                SetFolderNodeUnread(folder, result.Cache.UnreadCount);
                lblStatus.Text = added > 0
                    ? Loc.T("st.countPlus", tablo.Count, added) + (_moreAvailable ? "" : Loc.T("st.allLoaded"))
                    : Loc.T("st.count", tablo.Count) + Loc.T("st.allLoaded");
            }
            catch (Exception ex) { lblStatus.Text = Loc.T("st.loadMoreFail", ex.Message); }
            finally { _loadingMore = false; }
        }

        // Tabloyu (VirtualListSize) yeniler; seçili mesajı korumaya çalışır.
        private void SetView(List<MailSummary> items)
        {
            // The selection is remembered as (folder, uid) so it survives reordering and new rows.
            var prevKey = SelectedKey();
            _view = items;
            // Sunucudan düşen (silinmiş/taşınmış) postaların işaretleri de kalksın
            var viewKeys = new HashSet<(string, uint)>(_view.Select(m => (m.FolderPath, m.Uid)));
            // Checks whose messages are no longer in the view are removed.
            _checkedKeys.RemoveWhere(k => !viewKeys.Contains(k));
            // Set around the index changes so the selection events raised here can be told apart
            // from user clicks.
            _suppressSelectionReload = true;
            lvMessages.VirtualListSize = _view.Count;
            lvMessages.SelectedIndices.Clear();
            if (prevKey.HasValue)
            {
                var key = prevKey.Value;
                // UID and folder path are matched together because IMAP UIDs are unique only
                // within one folder.
                int idx = _view.FindIndex(m => m.Uid == key.uid && string.Equals(m.FolderPath, key.folder, StringComparison.OrdinalIgnoreCase));
                if (idx >= 0)
                {
                    lvMessages.SelectedIndices.Add(idx);
                    lvMessages.EnsureVisible(idx);
                }
            }
            _suppressSelectionReload = false;
            lvMessages.Invalidate(); // bayrak/önizleme boyaması yeni postalar için güncellensin
            UpdateBulkButtons();
            // With nothing selected, the detail pane is cleared instead of showing a message no
            // longer listed.
            if (lvMessages.SelectedIndices.Count == 0) ClearDetail();
        }

        private void SelectTopAndOpen()
        {
            lvMessages.SelectedIndices.Clear();
            // An empty view clears the detail and buttons directly, since there is no row to
            // select.
            if (_view.Count == 0)
            {
                ClearDetail();
                UpdateBulkButtons();
                return;
            }
            lvMessages.SelectedIndices.Add(0);
            lvMessages.EnsureVisible(0);
        }
    }
}
