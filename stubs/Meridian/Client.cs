// Stand-in for the vault server's client API, which these machines lack (see README): the vault link,
// the open-vault window and the document content loader.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BlueCieloECM.InnoCielo.Meridian.Server;

namespace BlueCieloECM.InnoCielo.Meridian.Client
{
	public class BCVaultLink : IDisposable
	{
		public string MachineName { get; set; }
		public string DataStoreName { get; set; }
		public string VaultName { get; set; }

		/// <summary>Opens the vault file whose machine, datastore and vault names match.</summary>
		public BCRepository CreateVault()
		{
			var vault = VaultFile.All().FirstOrDefault(v => Same(v.Machine, MachineName) && Same(v.DataStore, DataStoreName) && Same(v.Name, VaultName));
			if (vault == null)
				throw new InvalidOperationException(string.Format("No vault '{0}' in datastore '{1}' on machine '{2}'", VaultName, DataStoreName, MachineName));
			return new BCRepository(vault);
		}

		public void Dispose() { }

		private static bool Same(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>Lists the vault files; ShowDialog is true when one was chosen with OK.</summary>
	public class BCOpenVaultDialog : Form
	{
		private readonly ListBox _vaults = new ListBox { Dock = DockStyle.Fill };

		public bool ShowDateTime { get; set; }
		public bool ShowWorkPackages { get; set; }
		public string MachineName { get; set; }
		public string DataStoreName { get; set; }
		public string VaultName { get; set; }
		public BCRepository Repository
		{
			get { return new BCVaultLink { MachineName = MachineName, DataStoreName = DataStoreName, VaultName = VaultName }.CreateVault(); }
		}

		public BCOpenVaultDialog()
		{
			Text = "Open Vault";
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			buttons.Controls.AddRange(new Control[] { cancel, ok });
			Controls.Add(_vaults);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
			_vaults.DisplayMember = "Text";
		}

		public new bool ShowDialog()
		{
			foreach (var vault in VaultFile.All())
			{
				var index = _vaults.Items.Add(new VaultEntry { File = vault, Text = string.Format("{0} on {1} ({2})", vault.Name, vault.Machine, vault.DataStore) });
				if (vault.Name == VaultName && vault.Machine == MachineName && vault.DataStore == DataStoreName) _vaults.SelectedIndex = index;
			}
			var chosen = base.ShowDialog() == DialogResult.OK ? _vaults.SelectedItem as VaultEntry : null;
			if (chosen == null) return false;
			MachineName = chosen.File.Machine;
			DataStoreName = chosen.File.DataStore;
			VaultName = chosen.File.Name;
			return true;
		}

		private class VaultEntry
		{
			public VaultFile File;
			public string Text { get; set; }
		}
	}

	public class BCDocumentUI : IDisposable
	{
		private readonly BCDocument _document;

		public BCDocumentUI(BCDocument document) { _document = document; }

		/// <summary>Copies the file beside the vault file, as "vault.vault.xml.content/ID.ext".</summary>
		public void LoadFromFile(string fileName)
		{
			var record = _document.Record;
			var folder = _document.Repository.Data.FileName + ".content";
			Directory.CreateDirectory(folder);
			record.Content = record.ID + Path.GetExtension(fileName);
			File.Copy(fileName, Path.Combine(folder, record.Content), true);
		}

		public void Dispose() { }
	}
}
