namespace BlueCieloECM.TagLinkSynchronizer
{
	partial class SettingsForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.btnOpen = new System.Windows.Forms.ToolStripButton();
			this.cboRecent = new System.Windows.Forms.ToolStripComboBox();
			this.btnSave = new System.Windows.Forms.ToolStripButton();
			this.btnSaveAs = new System.Windows.Forms.ToolStripButton();
			this.btnRun = new System.Windows.Forms.ToolStripButton();
			this.btnCancel = new System.Windows.Forms.ToolStripButton();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabConfig = new System.Windows.Forms.TabPage();
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.tabCloud = new System.Windows.Forms.TabPage();
			this.lblSubscriptionKey = new System.Windows.Forms.Label();
			this.txtSubscriptionKey = new System.Windows.Forms.TextBox();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.openConfigDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveConfigDialog = new System.Windows.Forms.SaveFileDialog();
			this.openDatabaseDialog = new System.Windows.Forms.OpenFileDialog();
			this.importWorker = new System.ComponentModel.BackgroundWorker();
			// 
			// toolStrip
			// 
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.btnOpen, this.cboRecent, this.btnSave, this.btnSaveAs, this.btnRun, this.btnCancel });
			this.toolStrip.Name = "toolStrip";
			// 
			// btnOpen
			// 
			this.btnOpen.Name = "btnOpen";
			this.btnOpen.Text = "Open...";
			this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
			// 
			// cboRecent
			// 
			this.cboRecent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboRecent.Name = "cboRecent";
			this.cboRecent.Size = new System.Drawing.Size(320, 25);
			this.cboRecent.ToolTipText = "Recent configuration files";
			this.cboRecent.SelectedIndexChanged += new System.EventHandler(this.cboRecent_SelectedIndexChanged);
			// 
			// btnSave
			// 
			this.btnSave.Name = "btnSave";
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnSaveAs
			// 
			this.btnSaveAs.Name = "btnSaveAs";
			this.btnSaveAs.Text = "Save As...";
			this.btnSaveAs.Click += new System.EventHandler(this.btnSaveAs_Click);
			// 
			// btnRun
			// 
			this.btnRun.Name = "btnRun";
			this.btnRun.Text = "Run";
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Enabled = false;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabConfig);
			this.tabControl.Controls.Add(this.tabCloud);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Name = "tabControl";
			// 
			// tabConfig
			// 
			this.tabConfig.Controls.Add(this.propertyGrid);
			this.tabConfig.Name = "tabConfig";
			this.tabConfig.Text = "Edit Configuration";
			// 
			// propertyGrid
			// 
			this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
			// 
			// tabCloud
			// 
			this.tabCloud.Controls.Add(this.lblSubscriptionKey);
			this.tabCloud.Controls.Add(this.txtSubscriptionKey);
			this.tabCloud.Name = "tabCloud";
			this.tabCloud.Text = "Meridian Cloud";
			// 
			// lblSubscriptionKey
			// 
			this.lblSubscriptionKey.AutoSize = true;
			this.lblSubscriptionKey.Location = new System.Drawing.Point(12, 16);
			this.lblSubscriptionKey.Name = "lblSubscriptionKey";
			this.lblSubscriptionKey.Text = "API subscription key (cloud import when set):";
			// 
			// txtSubscriptionKey
			// 
			this.txtSubscriptionKey.Location = new System.Drawing.Point(12, 40);
			this.txtSubscriptionKey.Name = "txtSubscriptionKey";
			this.txtSubscriptionKey.Size = new System.Drawing.Size(400, 20);
			this.txtSubscriptionKey.UseSystemPasswordChar = true;
			this.txtSubscriptionKey.TextChanged += new System.EventHandler(this.txtSubscriptionKey_TextChanged);
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.progressBar, this.lblStatus });
			this.statusStrip.Name = "statusStrip";
			// 
			// progressBar
			// 
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(200, 16);
			// 
			// lblStatus
			// 
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Text = "Ready";
			// 
			// openConfigDialog
			// 
			this.openConfigDialog.Filter = "Configuration files (*.ini)|*.ini|All files (*.*)|*.*";
			// 
			// saveConfigDialog
			// 
			this.saveConfigDialog.Filter = "Configuration files (*.ini)|*.ini|All files (*.*)|*.*";
			// 
			// openDatabaseDialog
			// 
			this.openDatabaseDialog.Title = "Intermediate database file";
			// 
			// importWorker
			// 
			this.importWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.importWorker_DoWork);
			this.importWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.importWorker_RunWorkerCompleted);
			// 
			// SettingsForm
			// 
			this.ClientSize = new System.Drawing.Size(720, 560);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.toolStrip);
			this.Controls.Add(this.statusStrip);
			this.Name = "SettingsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		}

		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripButton btnOpen;
		private System.Windows.Forms.ToolStripComboBox cboRecent;
		private System.Windows.Forms.ToolStripButton btnSave;
		private System.Windows.Forms.ToolStripButton btnSaveAs;
		private System.Windows.Forms.ToolStripButton btnRun;
		private System.Windows.Forms.ToolStripButton btnCancel;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabConfig;
		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.TabPage tabCloud;
		private System.Windows.Forms.Label lblSubscriptionKey;
		private System.Windows.Forms.TextBox txtSubscriptionKey;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripProgressBar progressBar;
		private System.Windows.Forms.ToolStripStatusLabel lblStatus;
		private System.Windows.Forms.OpenFileDialog openConfigDialog;
		private System.Windows.Forms.SaveFileDialog saveConfigDialog;
		private System.Windows.Forms.OpenFileDialog openDatabaseDialog;
		private System.ComponentModel.BackgroundWorker importWorker;
	}
}
