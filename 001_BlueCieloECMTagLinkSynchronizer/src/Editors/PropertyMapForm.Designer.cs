namespace BlueCieloECM.TagLinkSynchronizer.Editors
{
	partial class PropertyMapForm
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
			this.grdMappings = new System.Windows.Forms.DataGridView();
			this.colSource = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colDestination = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.pnlButtons = new System.Windows.Forms.FlowLayoutPanel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			// 
			// grdMappings
			// 
			this.grdMappings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.colSource, this.colDestination });
			this.grdMappings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdMappings.Name = "grdMappings";
			// 
			// colSource
			// 
			this.colSource.HeaderText = "Source";
			this.colSource.Width = 200;
			// 
			// colDestination
			// 
			this.colDestination.HeaderText = "Destination";
			this.colDestination.Width = 250;
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.btnCancel);
			this.pnlButtons.Controls.Add(this.btnOK);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.pnlButtons.Height = 36;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// PropertyMapForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(520, 320);
			this.Controls.Add(this.grdMappings);
			this.Controls.Add(this.pnlButtons);
			this.Name = "PropertyMapForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Property Mappings";
		}

		private System.Windows.Forms.DataGridView grdMappings;
		private System.Windows.Forms.DataGridViewTextBoxColumn colSource;
		private System.Windows.Forms.DataGridViewTextBoxColumn colDestination;
		private System.Windows.Forms.FlowLayoutPanel pnlButtons;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
	}
}
