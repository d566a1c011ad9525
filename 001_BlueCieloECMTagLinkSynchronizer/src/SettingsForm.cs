using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
#if TAGSYNCHRONIZER
using Synchronizer = BlueCieloECM.TagSynchronizer.TagSynchronizer;
#else
using Synchronizer = BlueCieloECM.TagLinkSynchronizer.TagLinkSynchronizer;
#endif

namespace BlueCieloECM.TagLinkSynchronizer
{
	/// <summary>
	/// Settings window of both programs: opens a config file (recent list), edits it in the
	/// property grid and the Meridian Cloud tab, saves it, and runs the import with progress and
	/// cancel. Compiled into each program with its own synchronizer. The grid lists the properties
	/// alphabetically: Mono's categorized view loses a category named like one of its properties
	/// (Vault).
	/// </summary>
	public partial class SettingsForm : Form
	{
		private readonly Synchronizer _synchronizer = new Synchronizer();

		public SettingsForm()
		{
			InitializeComponent();
			_synchronizer.StatusChanged += synchronizer_StatusChanged;

			string recent = _synchronizer.RecentConfigFiles.FirstOrDefault(File.Exists);
			if (recent != null) OpenConfig(recent);
			else ShowConfig();
		}

		private void OpenConfig(string fileName)
		{
			try
			{
				_synchronizer.CurrentConfigFile = fileName;
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
			ShowConfig();
		}

		private void ShowConfig()
		{
			bool loaded = !String.IsNullOrEmpty(_synchronizer.CurrentConfigFile);
			Text = Application.ProductName + (loaded ? " - " + _synchronizer.CurrentConfigFile : "");
			propertyGrid.SelectedObject = loaded ? _synchronizer.CurrentConfig : null;
			txtSubscriptionKey.Text = loaded ? _synchronizer.CurrentConfig.MeridianCloudApiSubscriptionKey : "";
			txtSubscriptionKey.Enabled = btnSave.Enabled = btnSaveAs.Enabled = btnRun.Enabled = loaded;
			cboRecent.Items.Clear();
			cboRecent.Items.AddRange(_synchronizer.RecentConfigFiles.ToArray());
			if (loaded) cboRecent.SelectedIndex = 0;
		}

		private void ShowError(Exception ex)
		{
			MessageBox.Show(this, ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void btnOpen_Click(object sender, EventArgs e)
		{
			if (openConfigDialog.ShowDialog(this) == DialogResult.OK) OpenConfig(openConfigDialog.FileName);
		}

		private void cboRecent_SelectedIndexChanged(object sender, EventArgs e)
		{
			string fileName = cboRecent.SelectedItem as string;
			if (fileName != null && fileName != _synchronizer.CurrentConfigFile) OpenConfig(fileName);
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			try
			{
				_synchronizer.CurrentConfig.Save();
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
		}

		private void btnSaveAs_Click(object sender, EventArgs e)
		{
			if (saveConfigDialog.ShowDialog(this) != DialogResult.OK) return;
			try
			{
				_synchronizer.CurrentConfig.Save(saveConfigDialog.FileName);
				OpenConfig(saveConfigDialog.FileName);
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
		}

		private void txtSubscriptionKey_TextChanged(object sender, EventArgs e)
		{
			if (propertyGrid.SelectedObject == null) return;
			_synchronizer.CurrentConfig.MeridianCloudApiSubscriptionKey = txtSubscriptionKey.Text;
			propertyGrid.Refresh();
		}

		private void btnRun_Click(object sender, EventArgs e)
		{
#if TAGSYNCHRONIZER
			// A "%1" in the import connection string stands for the intermediate database file.
			if (("" + _synchronizer.CurrentConfig.ImportDBConnectionString).Contains("%1"))
			{
				if (openDatabaseDialog.ShowDialog(this) != DialogResult.OK) return;
				_synchronizer.DatabaseFilePathOverride = openDatabaseDialog.FileName;
				_synchronizer.CurrentConfig.DatabaseFilePathOverride = openDatabaseDialog.FileName;
			}
#endif
			progressBar.Value = 0;
			lblStatus.Text = "Running...";
			SetRunning(true);
			importWorker.RunWorkerAsync();
		}

		private void SetRunning(bool running)
		{
			btnRun.Enabled = btnOpen.Enabled = cboRecent.Enabled = propertyGrid.Enabled = !running;
			btnCancel.Enabled = running;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			_synchronizer.CancelProcessing();
		}

		private void importWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			_synchronizer.StartProcessing();
		}

		private void importWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			SetRunning(false);
			lblStatus.Text = e.Error == null ? "Import finished" : "Import failed";
			if (e.Error != null) ShowError(e.Error);
		}

		private void synchronizer_StatusChanged(object sender, StatusEventArgs e)
		{
			BeginInvoke((MethodInvoker)delegate
			{
				progressBar.Maximum = (int)e.TotalRecords;
				progressBar.Value = (int)e.CurrentRecord;
				lblStatus.Text = String.Format("Record {0} of {1}", e.CurrentRecord, e.TotalRecords);
			});
		}
	}
}
