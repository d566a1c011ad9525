/*
 * Entry point of a Windows Forms tool that links documents to tag objects in a Meridian vault.
 * With exactly one argument naming an existing config file, it runs the import without a window
 * through TagLinkSynchronizer. With any other argument count, it opens SettingsForm. A missing
 * Meridian client library surfaces as FileNotFoundException and is reported in a message box.
 */
using BlueCieloECM.InnoCielo.Meridian;
using BlueCieloECM.InnoCielo.Meridian.Client;
using BlueCieloECM.InnoCielo.Meridian.Server;
using System;
using System.IO;

namespace BlueCieloECM.TagLinkSynchronizer
{
    static class Program
    {

        #region Private Methods

        private static void CheckAppDependencies()
        {
            // Constructing and disposing a BCVaultLink makes the runtime load the Meridian
            // assemblies. A missing library therefore throws FileNotFoundException here, before
            // any other work.
            BCVaultLink l_VaultLink = new BCVaultLink();
            l_VaultLink.Dispose();
        }

        #endregion
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            try
            {


                // Initialize windows xp configuration
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                // Check for dependencies
                CheckAppDependencies();


                // Check for command line file
                if (args.Length == 1)
                {
                    // Verify config file exists
                    if (File.Exists(args[0]))
                    {
                        var tagLinkSynchronizer = new TagLinkSynchronizer();
                        // Setting the path loads the config and records it in the recent-files
                        // list; StartProcessing relies on it being set.
                        tagLinkSynchronizer.CurrentConfigFile = args[0];
                        tagLinkSynchronizer.StartProcessing();
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Specified configuration file not found",
                            System.Windows.Forms.Application.ProductName,
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
                else
                {
                    System.Windows.Forms.Application.Run(new SettingsForm());
                }
            }
            catch (FileNotFoundException)
            {
                System.Windows.Forms.MessageBox.Show(
                    "This application requires the BlueCielo Meridian Client and .NET Interrop libraries",
                    "Tag Synchronizer",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

                System.Windows.Forms.Application.Exit();
            }
            catch (Exception e)
            {
                // Other errors show a message only when there are no arguments, so a run with a
                // config file ends silently. Errors raised inside the import have already been
                // traced and mailed by StartProcessing.
                if (args.Length == 0)
                    System.Windows.Forms.MessageBox.Show(
                        "Fatal Error: " + e.Message,
                        "Tag Synchronizer",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }
}
