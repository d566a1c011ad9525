using BlueCieloECM.InnoCielo.Meridian.Client;
using System;
using System.IO;
using System.Windows.Forms;
using BlueCieloECM.TagLinkSynchronizer;

namespace BlueCieloECM.TagSynchronizer
{
	static class Program
	{
		/// <summary>
		/// Creating a vault link throws FileNotFoundException when the client libraries are absent,
		/// which Main turns into a dependency message.
		/// </summary>
		private static void CheckAppDependencies()
		{
			BCVaultLink vaultLink = new BCVaultLink();
			vaultLink.Dispose();
		}

		/// <summary>
		/// With one argument naming an existing config file the import runs unattended; with none
		/// the settings window opens.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				CheckAppDependencies();

				if (args.Length == 1)
				{
					if (File.Exists(args[0]))
					{
						var tagSynchronizer = new TagSynchronizer();
						tagSynchronizer.CurrentConfigFile = args[0];
						tagSynchronizer.StartProcessing();
					}
					else
					{
						MessageBox.Show("Specified configuration file not found", Application.ProductName,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
				else
				{
					Application.Run(new SettingsForm());
				}
			}
			catch (FileNotFoundException)
			{
				MessageBox.Show("This application requires the BlueCielo Meridian Client and .NET Interrop libraries",
					"Tag Synchronizer", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Application.Exit();
			}
			catch (Exception e)
			{
				// Unattended runs show no dialog; StartProcessing has already logged and mailed the error.
				if (args.Length == 0)
					MessageBox.Show("Fatal Error: " + e.Message, "Tag Synchronizer", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
