using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelneVel;

public partial class Form1 : Form
{
    /// <summary>
    /// Designer-built layout; docking depends on Controls.Add order, so reordering adds changes
    /// which panel fills the remaining space.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.toolStrip = new System.Windows.Forms.ToolStrip();
        this.tsbAddAccount = new System.Windows.Forms.ToolStripButton();
        this.tsbRemoveAccount = new System.Windows.Forms.ToolStripButton();
        this.tsSep1 = new System.Windows.Forms.ToolStripSeparator();
        this.tsbRefresh = new System.Windows.Forms.ToolStripButton();
        this.tsSep2 = new System.Windows.Forms.ToolStripSeparator();
        this.tsbBlacklist = new System.Windows.Forms.ToolStripButton();
        this.tsSep3 = new System.Windows.Forms.ToolStripSeparator();
        this.tsbCompose = new System.Windows.Forms.ToolStripButton();
        this.tsSep4 = new System.Windows.Forms.ToolStripSeparator();
        this.tsbSearch = new System.Windows.Forms.ToolStripButton();
        this.splitMain = new System.Windows.Forms.SplitContainer();
        this.treeAccounts = new System.Windows.Forms.TreeView();
        this.cmsAccount = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miEditAccount = new System.Windows.Forms.ToolStripMenuItem();
        this.miRemoveAccount = new System.Windows.Forms.ToolStripMenuItem();
        this.pnlAdLeft = new System.Windows.Forms.Panel();
        this.webAdLeft = new Microsoft.Web.WebView2.WinForms.WebView2();
        this.pnlRight = new System.Windows.Forms.Panel();
        this.splitRight = new System.Windows.Forms.SplitContainer();
        this.lvMessages = new System.Windows.Forms.ListView();
        this.chAttachment = new System.Windows.Forms.ColumnHeader();
        this.chFrom = new System.Windows.Forms.ColumnHeader();
        this.chSubject = new System.Windows.Forms.ColumnHeader();
        this.chDate = new System.Windows.Forms.ColumnHeader();
        this.chFolder = new System.Windows.Forms.ColumnHeader();
        this.cmsMessage = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miArchive = new System.Windows.Forms.ToolStripMenuItem();
        this.miTrash = new System.Windows.Forms.ToolStripMenuItem();
        this.miNotSpam = new System.Windows.Forms.ToolStripMenuItem();
        this.miBlacklist = new System.Windows.Forms.ToolStripMenuItem();
        this.miUnblacklist = new System.Windows.Forms.ToolStripMenuItem();
        this.miSepCtx = new System.Windows.Forms.ToolStripSeparator();
        this.miDelete = new System.Windows.Forms.ToolStripMenuItem();
        this.tabBody = new DarkTabControl();
        this.tabText = new System.Windows.Forms.TabPage();
        this.txtBody = new System.Windows.Forms.TextBox();
        this.tabHtml = new System.Windows.Forms.TabPage();
        this.webBody = new Microsoft.Web.WebView2.WinForms.WebView2();
        this.flpAttachments = new System.Windows.Forms.FlowLayoutPanel();
        this.tsDetail = new System.Windows.Forms.ToolStrip();
        this.tsbReply = new System.Windows.Forms.ToolStripButton();
        this.tsbReplyAll = new System.Windows.Forms.ToolStripButton();
        this.tsbForward = new System.Windows.Forms.ToolStripButton();
        this.tsSepReply = new System.Windows.Forms.ToolStripSeparator();
        this.tsbOpenHtml = new System.Windows.Forms.ToolStripButton();
        this.tsbAllHeaders = new System.Windows.Forms.ToolStripButton();
        this.tsbSaveAttachments = new System.Windows.Forms.ToolStripButton();
        this.tsSepDetail = new System.Windows.Forms.ToolStripSeparator();
        this.tsbDetailArchive = new System.Windows.Forms.ToolStripButton();
        this.tsbDetailTrash = new System.Windows.Forms.ToolStripButton();
        this.tsbDetailBlacklist = new System.Windows.Forms.ToolStripButton();
        this.tsbDetailDelete = new System.Windows.Forms.ToolStripButton();
        this.pnlHeader = new System.Windows.Forms.Panel();
        this.txtHeaders = new System.Windows.Forms.RichTextBox();
        this.pnlAdRight = new System.Windows.Forms.Panel();
        this.webAdRight = new Microsoft.Web.WebView2.WinForms.WebView2();
        this.tsBulk = new System.Windows.Forms.ToolStrip();
        this.tsbSelectAll = new System.Windows.Forms.ToolStripButton();
        this.tsSepBulk = new System.Windows.Forms.ToolStripSeparator();
        this.tsbBulkMarkRead = new System.Windows.Forms.ToolStripButton();
        this.tsbBulkArchive = new System.Windows.Forms.ToolStripButton();
        this.tsbBulkTrash = new System.Windows.Forms.ToolStripButton();
        this.tsbBulkBlacklist = new System.Windows.Forms.ToolStripButton();
        this.tsSepBulk2 = new System.Windows.Forms.ToolStripSeparator();
        this.tsbBulkDelete = new System.Windows.Forms.ToolStripButton();
        this.lblFolderTitle = new System.Windows.Forms.Label();
        this.statusStrip = new System.Windows.Forms.StatusStrip();
        this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();

        this.toolStrip.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.splitMain)).BeginInit();
        this.splitMain.Panel1.SuspendLayout();
        this.splitMain.Panel2.SuspendLayout();
        this.splitMain.SuspendLayout();
        this.cmsAccount.SuspendLayout();
        this.pnlAdLeft.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.webAdLeft)).BeginInit();
        this.pnlRight.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.splitRight)).BeginInit();
        this.splitRight.Panel1.SuspendLayout();
        this.splitRight.Panel2.SuspendLayout();
        this.splitRight.SuspendLayout();
        this.cmsMessage.SuspendLayout();
        this.tabBody.SuspendLayout();
        this.tabText.SuspendLayout();
        this.tabHtml.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.webBody)).BeginInit();
        this.tsDetail.SuspendLayout();
        this.pnlHeader.SuspendLayout();
        this.pnlAdRight.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.webAdRight)).BeginInit();
        this.tsBulk.SuspendLayout();
        this.statusStrip.SuspendLayout();
        this.SuspendLayout();

        // toolStrip (top)
        this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAddAccount, this.tsbRemoveAccount, this.tsSep1,
            this.tsbRefresh, this.tsSep2,
            this.tsbBlacklist, this.tsSep3,
            this.tsbCompose, this.tsSep4,
            this.tsbSearch});
        this.toolStrip.Location = new System.Drawing.Point(0, 0);
        this.toolStrip.Name = "toolStrip";
        this.toolStrip.Size = new System.Drawing.Size(1120, 25);
        this.toolStrip.TabIndex = 3;

        this.tsbAddAccount.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbAddAccount.Name = "tsbAddAccount";
        this.tsbAddAccount.Size = new System.Drawing.Size(68, 22);
        this.tsbAddAccount.Text = "Hesap Ekle";
        this.tsbAddAccount.Click += new System.EventHandler(this.tsbAddAccount_Click);

        this.tsbRemoveAccount.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbRemoveAccount.Enabled = false;
        this.tsbRemoveAccount.Name = "tsbRemoveAccount";
        this.tsbRemoveAccount.Size = new System.Drawing.Size(62, 22);
        this.tsbRemoveAccount.Text = "Hesabı Sil";
        this.tsbRemoveAccount.Click += new System.EventHandler(this.tsbRemoveAccount_Click);

        this.tsSep1.Name = "tsSep1";
        this.tsSep1.Size = new System.Drawing.Size(6, 25);

        this.tsbRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbRefresh.Name = "tsbRefresh";
        this.tsbRefresh.Size = new System.Drawing.Size(42, 22);
        this.tsbRefresh.Text = "Yenile";
        this.tsbRefresh.Click += new System.EventHandler(this.tsbRefresh_Click);

        this.tsSep2.Name = "tsSep2";
        this.tsSep2.Size = new System.Drawing.Size(6, 25);

        this.tsbBlacklist.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbBlacklist.Enabled = false;
        this.tsbBlacklist.Name = "tsbBlacklist";
        this.tsbBlacklist.Size = new System.Drawing.Size(61, 22);
        this.tsbBlacklist.Text = "Kara Liste";
        this.tsbBlacklist.Click += new System.EventHandler(this.tsbBlacklist_Click);

        this.tsSep3.Name = "tsSep3";
        this.tsSep3.Size = new System.Drawing.Size(6, 25);

        this.tsbCompose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbCompose.Enabled = false;
        this.tsbCompose.Name = "tsbCompose";
        this.tsbCompose.Size = new System.Drawing.Size(76, 22);
        this.tsbCompose.Text = "Yeni E-posta";
        this.tsbCompose.Click += new System.EventHandler(this.tsbCompose_Click);

        this.tsSep4.Name = "tsSep4";
        this.tsSep4.Size = new System.Drawing.Size(6, 25);

        this.tsbSearch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbSearch.Name = "tsbSearch";
        this.tsbSearch.Size = new System.Drawing.Size(29, 22);
        this.tsbSearch.Text = "Ara";
        this.tsbSearch.Click += new System.EventHandler(this.tsbSearch_Click);

        // splitMain
        this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.splitMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
        this.splitMain.IsSplitterFixed = true;
        this.splitMain.Location = new System.Drawing.Point(0, 25);
        this.splitMain.Name = "splitMain";
        this.splitMain.Panel1.Controls.Add(this.treeAccounts);
        this.splitMain.Panel1.Controls.Add(this.pnlAdLeft);
        this.splitMain.Panel1MinSize = 300;
        this.splitMain.Panel2.Controls.Add(this.pnlRight);
        this.splitMain.Panel2MinSize = 728;
        this.splitMain.Size = new System.Drawing.Size(1120, 613);
        this.splitMain.SplitterDistance = 300;
        this.splitMain.TabIndex = 1;

        // treeAccounts
        this.treeAccounts.ContextMenuStrip = this.cmsAccount;
        this.treeAccounts.Dock = System.Windows.Forms.DockStyle.Fill;
        this.treeAccounts.HideSelection = false;
        this.treeAccounts.Location = new System.Drawing.Point(0, 0);
        this.treeAccounts.Name = "treeAccounts";
        this.treeAccounts.Size = new System.Drawing.Size(300, 363);
        this.treeAccounts.TabIndex = 0;
        this.treeAccounts.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeAccounts_AfterSelect);
        this.treeAccounts.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeAccounts_NodeMouseClick);

        // cmsAccount
        this.cmsAccount.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miEditAccount, this.miRemoveAccount});
        this.cmsAccount.Name = "cmsAccount";
        this.cmsAccount.Size = new System.Drawing.Size(156, 48);
        this.cmsAccount.Opening += new System.ComponentModel.CancelEventHandler(this.cmsAccount_Opening);

        this.miEditAccount.Name = "miEditAccount";
        this.miEditAccount.Size = new System.Drawing.Size(155, 22);
        this.miEditAccount.Text = "Hesabı Düzenle";
        this.miEditAccount.Click += new System.EventHandler(this.miEditAccount_Click);

        this.miRemoveAccount.Name = "miRemoveAccount";
        this.miRemoveAccount.Size = new System.Drawing.Size(155, 22);
        this.miRemoveAccount.Text = "Hesabı Sil";
        this.miRemoveAccount.Click += new System.EventHandler(this.tsbRemoveAccount_Click);

        // pnlAdLeft (ad slot below the account list)
        this.pnlAdLeft.Controls.Add(this.webAdLeft);
        this.pnlAdLeft.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.pnlAdLeft.Location = new System.Drawing.Point(0, 363);
        this.pnlAdLeft.Name = "pnlAdLeft";
        this.pnlAdLeft.Size = new System.Drawing.Size(300, 250);
        this.pnlAdLeft.TabIndex = 1;

        this.webAdLeft.AllowExternalDrop = true;
        this.webAdLeft.CreationProperties = null;
        this.webAdLeft.DefaultBackgroundColor = System.Drawing.Color.FromArgb(30, 30, 30);
        this.webAdLeft.Dock = System.Windows.Forms.DockStyle.Fill;
        this.webAdLeft.Location = new System.Drawing.Point(0, 0);
        this.webAdLeft.Name = "webAdLeft";
        this.webAdLeft.Size = new System.Drawing.Size(300, 250);
        this.webAdLeft.TabIndex = 0;
        this.webAdLeft.ZoomFactor = 1D;

        // pnlRight / splitRight
        this.pnlRight.Controls.Add(this.splitRight);
        this.pnlRight.Controls.Add(this.pnlAdRight);
        this.pnlRight.Controls.Add(this.tsBulk);
        this.pnlRight.Controls.Add(this.lblFolderTitle);
        this.pnlRight.Dock = System.Windows.Forms.DockStyle.Fill;
        this.pnlRight.Location = new System.Drawing.Point(0, 0);
        this.pnlRight.Name = "pnlRight";
        this.pnlRight.Size = new System.Drawing.Size(816, 613);
        this.pnlRight.TabIndex = 0;

        this.splitRight.Dock = System.Windows.Forms.DockStyle.Fill;
        this.splitRight.Location = new System.Drawing.Point(0, 149);
        this.splitRight.Name = "splitRight";
        this.splitRight.Orientation = System.Windows.Forms.Orientation.Horizontal;
        this.splitRight.SplitterWidth = 6;
        this.splitRight.Panel1.Controls.Add(this.lvMessages);
        this.splitRight.Panel1MinSize = 120;
        this.splitRight.Panel2.Controls.Add(this.tabBody);
        this.splitRight.Panel2.Controls.Add(this.flpAttachments);
        this.splitRight.Panel2.Controls.Add(this.tsDetail);
        this.splitRight.Panel2.Controls.Add(this.pnlHeader);
        this.splitRight.Panel2MinSize = 320;
        this.splitRight.Size = new System.Drawing.Size(816, 464);
        this.splitRight.SplitterDistance = 138;
        this.splitRight.TabIndex = 0;

        // lvMessages
        this.lvMessages.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chAttachment, this.chFrom, this.chSubject, this.chDate, this.chFolder});
        this.lvMessages.ContextMenuStrip = this.cmsMessage;
        this.lvMessages.Dock = System.Windows.Forms.DockStyle.Fill;
        this.lvMessages.FullRowSelect = true;
        this.lvMessages.GridLines = true;
        this.lvMessages.Location = new System.Drawing.Point(0, 0);
        this.lvMessages.MultiSelect = false;
        this.lvMessages.Name = "lvMessages";
        this.lvMessages.Size = new System.Drawing.Size(816, 220);
        this.lvMessages.TabIndex = 0;
        this.lvMessages.UseCompatibleStateImageBehavior = false;
        this.lvMessages.View = System.Windows.Forms.View.Details;
        this.lvMessages.VirtualMode = true;
        this.lvMessages.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.lvMessages_RetrieveVirtualItem);
        this.lvMessages.SelectedIndexChanged += new System.EventHandler(this.lvMessages_SelectedIndexChanged);
        this.lvMessages.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvMessages_KeyDown);
        this.lvMessages.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvMessages_MouseDown);
        this.lvMessages.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lvMessages_MouseUp);
        this.chAttachment.Text = "";
        this.chAttachment.Width = 48;
        this.chFrom.Text = "Kimden";
        this.chFrom.Width = 220;
        this.chSubject.Text = "Konu";
        this.chSubject.Width = 380;
        this.chDate.Text = "Tarih";
        this.chDate.Width = 140;
        this.chFolder.Text = "Klasör";
        this.chFolder.Width = 150;

        // cmsMessage (tsSepReply/tsSepDetail live on the split's button bar)
        this.cmsMessage.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miArchive, this.miTrash, this.miNotSpam, this.miBlacklist,
            this.miUnblacklist, this.miSepCtx, this.miDelete});
        this.cmsMessage.Name = "cmsMessage";
        this.cmsMessage.Size = new System.Drawing.Size(175, 142);
        this.cmsMessage.Opening += new System.ComponentModel.CancelEventHandler(this.cmsMessage_Opening);

        this.miArchive.Name = "miArchive";
        this.miArchive.Size = new System.Drawing.Size(174, 22);
        this.miArchive.Text = "Arşivle";
        this.miArchive.Click += new System.EventHandler(this.miArchive_Click);

        this.miTrash.Name = "miTrash";
        this.miTrash.Size = new System.Drawing.Size(174, 22);
        this.miTrash.Text = "Çöpe gönder";
        this.miTrash.Click += new System.EventHandler(this.miTrash_Click);

        this.miNotSpam.Name = "miNotSpam";
        this.miNotSpam.Size = new System.Drawing.Size(174, 22);
        this.miNotSpam.Text = "Spam Değil";
        this.miNotSpam.Click += new System.EventHandler(this.miNotSpam_Click);

        this.miBlacklist.Name = "miBlacklist";
        this.miBlacklist.Size = new System.Drawing.Size(174, 22);
        this.miBlacklist.Text = "Kara Liste";
        this.miBlacklist.Click += new System.EventHandler(this.miBlacklist_Click);

        this.miUnblacklist.Name = "miUnblacklist";
        this.miUnblacklist.Size = new System.Drawing.Size(174, 22);
        this.miUnblacklist.Text = "Kara Listeden Çıkar";
        this.miUnblacklist.Visible = false;
        this.miUnblacklist.Click += new System.EventHandler(this.miUnblacklist_Click);

        this.miSepCtx.Name = "miSepCtx";
        this.miSepCtx.Size = new System.Drawing.Size(171, 6);

        this.miDelete.ForeColor = System.Drawing.Color.Firebrick;
        this.miDelete.Name = "miDelete";
        this.miDelete.Size = new System.Drawing.Size(174, 22);
        this.miDelete.Text = "Sil";
        this.miDelete.Click += new System.EventHandler(this.miDelete_Click);

        // tabBody
        this.tabBody.Controls.Add(this.tabText);
        this.tabBody.Controls.Add(this.tabHtml);
        this.tabBody.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tabBody.Location = new System.Drawing.Point(0, 95);
        this.tabBody.Name = "tabBody";
        this.tabBody.SelectedIndex = 0;
        this.tabBody.Size = new System.Drawing.Size(816, 57);
        this.tabBody.TabIndex = 0;

        this.tabText.Controls.Add(this.txtBody);
        this.tabText.Location = new System.Drawing.Point(4, 25);
        this.tabText.Name = "tabText";
        this.tabText.Padding = new System.Windows.Forms.Padding(3);
        this.tabText.Size = new System.Drawing.Size(808, 28);
        this.tabText.TabIndex = 0;
        this.tabText.Text = "Metin";
        this.tabText.UseVisualStyleBackColor = true;

        this.txtBody.BackColor = System.Drawing.SystemColors.Window;
        this.txtBody.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.txtBody.Dock = System.Windows.Forms.DockStyle.Fill;
        this.txtBody.Location = new System.Drawing.Point(3, 3);
        this.txtBody.Multiline = true;
        this.txtBody.Name = "txtBody";
        this.txtBody.ReadOnly = true;
        this.txtBody.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        this.txtBody.Size = new System.Drawing.Size(802, 22);
        this.txtBody.TabIndex = 0;

        this.tabHtml.Controls.Add(this.webBody);
        this.tabHtml.Location = new System.Drawing.Point(4, 25);
        this.tabHtml.Name = "tabHtml";
        this.tabHtml.Padding = new System.Windows.Forms.Padding(3);
        this.tabHtml.Size = new System.Drawing.Size(808, 28);
        this.tabHtml.TabIndex = 1;
        this.tabHtml.Text = "HTML";
        this.tabHtml.UseVisualStyleBackColor = true;

        this.webBody.AllowExternalDrop = false;
        this.webBody.CreationProperties = null;
        this.webBody.DefaultBackgroundColor = System.Drawing.Color.White;
        this.webBody.Dock = System.Windows.Forms.DockStyle.Fill;
        this.webBody.Location = new System.Drawing.Point(3, 3);
        this.webBody.Name = "webBody";
        this.webBody.Size = new System.Drawing.Size(802, 22);
        this.webBody.TabIndex = 0;
        this.webBody.ZoomFactor = 1D;

        // flpAttachments
        this.flpAttachments.AutoScroll = true;
        this.flpAttachments.BackColor = System.Drawing.SystemColors.ControlLightLight;
        this.flpAttachments.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.flpAttachments.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.flpAttachments.Location = new System.Drawing.Point(0, 152);
        this.flpAttachments.Name = "flpAttachments";
        this.flpAttachments.Padding = new System.Windows.Forms.Padding(6, 4, 6, 4);
        this.flpAttachments.Size = new System.Drawing.Size(816, 88);
        this.flpAttachments.TabIndex = 3;
        this.flpAttachments.Visible = false;
        this.flpAttachments.WrapContents = false;

        // tsDetail (buttons of the selected message — under headers / above the body)
        this.tsDetail.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.tsDetail.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbReply, this.tsbReplyAll, this.tsbForward, this.tsSepReply,
            this.tsbOpenHtml, this.tsbAllHeaders, this.tsbSaveAttachments, this.tsSepDetail,
            this.tsbDetailArchive, this.tsbDetailTrash, this.tsbDetailBlacklist,
            this.tsbDetailDelete});
        this.tsDetail.Location = new System.Drawing.Point(0, 70);
        this.tsDetail.Name = "tsDetail";
        this.tsDetail.Size = new System.Drawing.Size(816, 25);
        this.tsDetail.TabIndex = 1;

        this.tsbReply.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbReply.Enabled = false;
        this.tsbReply.Name = "tsbReply";
        this.tsbReply.Size = new System.Drawing.Size(46, 22);
        this.tsbReply.Text = "Yanıtla";
        this.tsbReply.Click += new System.EventHandler(this.tsbReply_Click);

        this.tsbReplyAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbReplyAll.Enabled = false;
        this.tsbReplyAll.Name = "tsbReplyAll";
        this.tsbReplyAll.Size = new System.Drawing.Size(95, 22);
        this.tsbReplyAll.Text = "Tümünü Yanıtla";
        this.tsbReplyAll.Click += new System.EventHandler(this.tsbReplyAll_Click);

        this.tsbForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbForward.Enabled = false;
        this.tsbForward.Name = "tsbForward";
        this.tsbForward.Size = new System.Drawing.Size(27, 22);
        this.tsbForward.Text = "İlet";
        this.tsbForward.Click += new System.EventHandler(this.tsbForward_Click);

        this.tsSepReply.Name = "tsSepReply";
        this.tsSepReply.Size = new System.Drawing.Size(6, 25);

        this.tsbOpenHtml.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbOpenHtml.Enabled = false;
        this.tsbOpenHtml.Name = "tsbOpenHtml";
        this.tsbOpenHtml.Size = new System.Drawing.Size(123, 22);
        this.tsbOpenHtml.Text = "HTML'i Tarayıcıda Aç";
        this.tsbOpenHtml.Click += new System.EventHandler(this.tsbOpenHtml_Click);

        this.tsbAllHeaders.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbAllHeaders.Enabled = false;
        this.tsbAllHeaders.Name = "tsbAllHeaders";
        this.tsbAllHeaders.Size = new System.Drawing.Size(82, 22);
        this.tsbAllHeaders.Text = "Tüm Başlıklar";
        this.tsbAllHeaders.Click += new System.EventHandler(this.tsbAllHeaders_Click);

        this.tsbSaveAttachments.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbSaveAttachments.Enabled = false;
        this.tsbSaveAttachments.Name = "tsbSaveAttachments";
        this.tsbSaveAttachments.Size = new System.Drawing.Size(87, 22);
        this.tsbSaveAttachments.Text = "Ekleri Kaydet…";
        this.tsbSaveAttachments.Click += new System.EventHandler(this.tsbSaveAttachments_Click);

        this.tsSepDetail.Name = "tsSepDetail";
        this.tsSepDetail.Size = new System.Drawing.Size(6, 25);

        this.tsbDetailArchive.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbDetailArchive.Enabled = false;
        this.tsbDetailArchive.Name = "tsbDetailArchive";
        this.tsbDetailArchive.Size = new System.Drawing.Size(46, 22);
        this.tsbDetailArchive.Text = "Arşivle";
        this.tsbDetailArchive.Click += new System.EventHandler(this.tsbDetailArchive_Click);

        this.tsbDetailTrash.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbDetailTrash.Enabled = false;
        this.tsbDetailTrash.Name = "tsbDetailTrash";
        this.tsbDetailTrash.Size = new System.Drawing.Size(81, 22);
        this.tsbDetailTrash.Text = "Çöpe Gönder";
        this.tsbDetailTrash.Click += new System.EventHandler(this.tsbDetailTrash_Click);

        this.tsbDetailBlacklist.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbDetailBlacklist.Enabled = false;
        this.tsbDetailBlacklist.Name = "tsbDetailBlacklist";
        this.tsbDetailBlacklist.Size = new System.Drawing.Size(61, 22);
        this.tsbDetailBlacklist.Text = "Kara Liste";
        this.tsbDetailBlacklist.Click += new System.EventHandler(this.tsbDetailBlacklist_Click);

        this.tsbDetailDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbDetailDelete.Enabled = false;
        this.tsbDetailDelete.ForeColor = System.Drawing.Color.Firebrick;
        this.tsbDetailDelete.Name = "tsbDetailDelete";
        this.tsbDetailDelete.Size = new System.Drawing.Size(23, 22);
        this.tsbDetailDelete.Text = "Sil";
        this.tsbDetailDelete.Click += new System.EventHandler(this.tsbDetailDelete_Click);

        // pnlHeader (raw header text, Ctrl+C friendly)
        this.pnlHeader.BackColor = System.Drawing.SystemColors.Window;
        this.pnlHeader.Controls.Add(this.txtHeaders);
        this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
        this.pnlHeader.Location = new System.Drawing.Point(0, 0);
        this.pnlHeader.Name = "pnlHeader";
        this.pnlHeader.Padding = new System.Windows.Forms.Padding(14, 7, 14, 3);
        this.pnlHeader.Size = new System.Drawing.Size(816, 70);
        this.pnlHeader.TabIndex = 2;

        this.txtHeaders.BackColor = System.Drawing.SystemColors.Window;
        this.txtHeaders.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.txtHeaders.Dock = System.Windows.Forms.DockStyle.Fill;
        this.txtHeaders.Location = new System.Drawing.Point(14, 7);
        this.txtHeaders.Name = "txtHeaders";
        this.txtHeaders.ReadOnly = true;
        this.txtHeaders.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Horizontal;
        this.txtHeaders.Size = new System.Drawing.Size(788, 60);
        this.txtHeaders.TabIndex = 0;
        this.txtHeaders.Text = "";
        this.txtHeaders.WordWrap = false;

        // pnlAdRight (ad slot under the folder title, above the list)
        this.pnlAdRight.Controls.Add(this.webAdRight);
        this.pnlAdRight.Dock = System.Windows.Forms.DockStyle.Top;
        this.pnlAdRight.Location = new System.Drawing.Point(0, 59);
        this.pnlAdRight.Name = "pnlAdRight";
        this.pnlAdRight.Size = new System.Drawing.Size(816, 90);
        this.pnlAdRight.TabIndex = 3;

        this.webAdRight.AllowExternalDrop = true;
        this.webAdRight.Anchor = System.Windows.Forms.AnchorStyles.Top;
        this.webAdRight.CreationProperties = null;
        this.webAdRight.DefaultBackgroundColor = System.Drawing.Color.FromArgb(30, 30, 30);
        this.webAdRight.Location = new System.Drawing.Point(44, 0);
        this.webAdRight.Name = "webAdRight";
        this.webAdRight.Size = new System.Drawing.Size(728, 90);
        this.webAdRight.TabIndex = 0;
        this.webAdRight.ZoomFactor = 1D;

        // tsBulk (selection actions above the list)
        this.tsBulk.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.tsBulk.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbSelectAll, this.tsSepBulk, this.tsbBulkMarkRead,
            this.tsbBulkArchive, this.tsbBulkTrash, this.tsbBulkBlacklist,
            this.tsSepBulk2, this.tsbBulkDelete});
        this.tsBulk.Location = new System.Drawing.Point(0, 34);
        this.tsBulk.Name = "tsBulk";
        this.tsBulk.Size = new System.Drawing.Size(816, 25);
        this.tsBulk.TabIndex = 1;

        this.tsbSelectAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbSelectAll.Name = "tsbSelectAll";
        this.tsbSelectAll.Size = new System.Drawing.Size(78, 22);
        this.tsbSelectAll.Text = "Tümünü Seç";
        this.tsbSelectAll.Click += new System.EventHandler(this.tsbSelectAll_Click);

        this.tsSepBulk.Name = "tsSepBulk";
        this.tsSepBulk.Size = new System.Drawing.Size(6, 25);

        this.tsbBulkMarkRead.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbBulkMarkRead.Enabled = false;
        this.tsbBulkMarkRead.Name = "tsbBulkMarkRead";
        this.tsbBulkMarkRead.Size = new System.Drawing.Size(76, 22);
        this.tsbBulkMarkRead.Text = "Okundu Yap";
        this.tsbBulkMarkRead.Click += new System.EventHandler(this.tsbBulkMarkRead_Click);

        this.tsbBulkArchive.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbBulkArchive.Enabled = false;
        this.tsbBulkArchive.Name = "tsbBulkArchive";
        this.tsbBulkArchive.Size = new System.Drawing.Size(46, 22);
        this.tsbBulkArchive.Text = "Arşivle";
        this.tsbBulkArchive.Click += new System.EventHandler(this.tsbBulkArchive_Click);

        this.tsbBulkTrash.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbBulkTrash.Enabled = false;
        this.tsbBulkTrash.Name = "tsbBulkTrash";
        this.tsbBulkTrash.Size = new System.Drawing.Size(81, 22);
        this.tsbBulkTrash.Text = "Çöpe Gönder";
        this.tsbBulkTrash.Click += new System.EventHandler(this.tsbBulkTrash_Click);

        this.tsbBulkBlacklist.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbBulkBlacklist.Enabled = false;
        this.tsbBulkBlacklist.Name = "tsbBulkBlacklist";
        this.tsbBulkBlacklist.Size = new System.Drawing.Size(97, 22);
        this.tsbBulkBlacklist.Text = "Kara Listeye Ekle";
        this.tsbBulkBlacklist.Click += new System.EventHandler(this.tsbBulkBlacklist_Click);

        this.tsSepBulk2.Name = "tsSepBulk2";
        this.tsSepBulk2.Size = new System.Drawing.Size(6, 25);

        this.tsbBulkDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbBulkDelete.Enabled = false;
        this.tsbBulkDelete.ForeColor = System.Drawing.Color.Firebrick;
        this.tsbBulkDelete.Name = "tsbBulkDelete";
        this.tsbBulkDelete.Size = new System.Drawing.Size(23, 22);
        this.tsbBulkDelete.Text = "Sil";
        this.tsbBulkDelete.Click += new System.EventHandler(this.tsbBulkDelete_Click);

        // lblFolderTitle
        this.lblFolderTitle.Dock = System.Windows.Forms.DockStyle.Top;
        this.lblFolderTitle.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold);
        this.lblFolderTitle.Location = new System.Drawing.Point(0, 0);
        this.lblFolderTitle.Name = "lblFolderTitle";
        this.lblFolderTitle.Padding = new System.Windows.Forms.Padding(8);
        this.lblFolderTitle.Size = new System.Drawing.Size(816, 34);
        this.lblFolderTitle.TabIndex = 2;
        this.lblFolderTitle.Text = "Soldan bir klasör seçin";

        // statusStrip
        this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.lblStatus });
        this.statusStrip.Location = new System.Drawing.Point(0, 638);
        this.statusStrip.Name = "statusStrip";
        this.statusStrip.Size = new System.Drawing.Size(1120, 22);
        this.statusStrip.TabIndex = 2;

        this.lblStatus.Name = "lblStatus";
        this.lblStatus.Size = new System.Drawing.Size(34, 17);
        this.lblStatus.Text = "Hazır";

        // Form1
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(1120, 660);
        this.Controls.Add(this.splitMain);
        this.Controls.Add(this.statusStrip);
        this.Controls.Add(this.toolStrip);
        this.MinimumSize = new System.Drawing.Size(1060, 540);
        this.Name = "Form1";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "PelneVel";
        this.Load += new System.EventHandler(this.Form1_Load);

        this.toolStrip.ResumeLayout(false);
        this.toolStrip.PerformLayout();
        this.splitMain.Panel1.ResumeLayout(false);
        this.splitMain.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.splitMain)).EndInit();
        this.splitMain.ResumeLayout(false);
        this.cmsAccount.ResumeLayout(false);
        this.pnlAdLeft.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.webAdLeft)).EndInit();
        this.pnlRight.ResumeLayout(false);
        this.pnlRight.PerformLayout();
        this.splitRight.Panel1.ResumeLayout(false);
        this.splitRight.Panel2.ResumeLayout(false);
        this.splitRight.Panel2.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.splitRight)).EndInit();
        this.splitRight.ResumeLayout(false);
        this.cmsMessage.ResumeLayout(false);
        this.tabBody.ResumeLayout(false);
        this.tabText.ResumeLayout(false);
        this.tabText.PerformLayout();
        this.tabHtml.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.webBody)).EndInit();
        this.tsDetail.ResumeLayout(false);
        this.tsDetail.PerformLayout();
        this.pnlHeader.ResumeLayout(false);
        this.pnlAdRight.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.webAdRight)).EndInit();
        this.tsBulk.ResumeLayout(false);
        this.tsBulk.PerformLayout();
        this.statusStrip.ResumeLayout(false);
        this.statusStrip.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
